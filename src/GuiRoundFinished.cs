/*
 * Writes the name passed to Init into a single text label.
 */
using UnityEngine;
using UnityEngine.UI;

public class GuiRoundFinished : MonoBehaviour
{
    [SerializeField]
    private Text playerWhoWonText;

    public void Init(string winnerName)
    {
        playerWhoWonText.text = winnerName;
    }

}
