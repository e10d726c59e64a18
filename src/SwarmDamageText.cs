using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a swarm's latest gain ("+5") or loss ("-3") of soldiers for a moment.
/// </summary>
public class SwarmDamageText : MonoBehaviour
{
    [SerializeField]
    private Text textDamage;

    [SerializeField]
    private Color colorGain = Color.green;

    [SerializeField]
    private Color colorLoss = Color.red;

    [SerializeField]
    private float showTime = 1f;

    public void SetDamageText(int boidCountChange)
    {
        if (boidCountChange == 0)
        {
            return;
        }

        textDamage.text = (boidCountChange > 0 ? "+" : string.Empty) + boidCountChange;
        textDamage.color = boidCountChange > 0 ? colorGain : colorLoss;
        textDamage.enabled = true;

        // A new change restarts the display time.
        CancelInvoke("HideDamageText");
        Invoke("HideDamageText", showTime);
    }

    private void HideDamageText()
    {
        textDamage.enabled = false;
    }
}
