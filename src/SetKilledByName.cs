/*
 * Shows the kill banner. InitKilledPlayer names the player you killed, plays the win animation and
 * hides the object 2.2 s later, while InitKilledBy names your killer and plays the lose animation.
 * The Animator is optional and is taken from the same GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetKilledByName : MonoBehaviour {

    [SerializeField] private Text textKilledPlayerName;
    [SerializeField] private Text textKilledByName;
    private Animator animator;
    private string killedByName;

    private void Awake()
    {
        animator = GetComponent<Animator>();
    }

    public void InitKilledBy(string killedBy)
    {
        killedByName = killedBy;
        PlayKilledByAnimation();
    }

    public void InitKilledPlayer(string playerName)
    {
        // Cancelling first restarts the 2.2 s window when kills come in quick succession.
        CancelInvoke("Deaktivate");
        textKilledPlayerName.text = playerName;

        if (animator != null)
        {
            animator.SetTrigger("StartWin");
        }

        Invoke("Deaktivate", 2.2f);
    }

    private void PlayKilledByAnimation()
    {
        if (animator != null)
        {
            animator.SetTrigger("StartLose");
        }

        DebugController.Log("### killedByName: " + killedByName);
        textKilledByName.text = killedByName;
    }

    private void Deaktivate()
    {
        gameObject.SetActive(false);
    }
}
