/*
 * Shows a tutorial hint panel. On enable it asks TutorialController for the current hint; with
 * HintType.None it closes at once, otherwise it shows the matching content and plays the show
 * animation. CloseHint plays the idle trigger, and one second later Close resets energy for the
 * energy hint, unfreezes the swarms and tells GUIController the hint is closed.
 */
using UnityEngine;

using static Enums;
using UnityEngine.UI;

public class GUIHintPanel : MonoBehaviour {   

    [SerializeField] private Animator animator;

    [SerializeField] private Text textHint;
    [SerializeField] private GameObject contentHintAttack;
    [SerializeField] private GameObject contentHintEnergy;

    private Enums.HintType currentHint;

    public void CloseHint()
    {
        if (animator != null)
        {
            animator.SetTrigger("StartIdle");
        }
        // Invoke finds Close by name after one second, which gives the StartIdle animation time to
        // play.
        Invoke("Close", 1);     
    }


    void OnEnable()
    {
        currentHint = TutorialController.Instance.GetCurrentHint();
        if (currentHint == HintType.None)
        {
            Close();
            return;
        }

        ShowHint();        
    }

    void Close()
    {
        // After the energy hint, both the current and target swarm energy are set to 0.
        if (currentHint == HintType.Energy && SwarmGroupController.Instance != null)
        {
            SwarmGroupController.Instance.CurrentSwarmEnergy.CurrentEnergy = 0;
            SwarmGroupController.Instance.TargetSwarmEnergy = 0;
        }

        SwarmsController.Instance.FrezzeSwarms(false);
        GUIController.Instance.CloseHint();
    }

    private void ShowHint()
    {
        // Both contents are hidden first, so only the matching one shows. Other hint types leave
        // both hidden and the text unchanged.
        contentHintAttack.SetActive(false);
        contentHintEnergy.SetActive(false);
        switch (currentHint)
        {
            case Enums.HintType.Attack:
                textHint.text = I2.Loc.ScriptLocalization.Get("Tutorial.Hint.Strength.Header");
                contentHintAttack.SetActive(true);
                break;
            case Enums.HintType.Energy:
                textHint.text = I2.Loc.ScriptLocalization.Get("Tutorial.Hint.Energy.Header");
                contentHintEnergy.SetActive(true);
                break;
        }

        if (animator != null) { animator.SetTrigger("StartShow"); }
    }

}
