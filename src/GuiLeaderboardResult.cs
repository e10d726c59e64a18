/*
 * Shows the end-of-round result. When the match was not canceled and the player still has legions,
 * it also offers a continue option with a countdown that opens legion selection by itself when
 * time runs out.
 */
using I2.Loc;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class GuiLeaderboardResult : MonoBehaviour
{
    [SerializeField]
    private Text RemainingTimeText;

    [SerializeField]
    private GameObject ContinueButton;

    [SerializeField]
    private GameObject OkButton;

    public void ActionContinueGame()
    {
        // Stopping the countdown first keeps it from opening legion selection a second time later.
        StopAllCoroutines();
        GUIController.Instance.ShowChooseLegionToContinue();
    }

    public void ActionClose()
    {
        StopAllCoroutines();
        GUIController.Instance.ActionLeaveBattle();
        AnalyticsController.Instance.LogEvent("LeaveBattleAction");
    }

    private void OnEnable()
    {
        // The countdown is reset each time the screen is shown, and the coroutine reads and
        // decrements this shared value.
        NetworkController.Instance.JoinThisRoomIn = 30;

        if (GameController.Instance.GameCanceled)
        {
            ContinueButton.SetActive(false);
            OkButton.SetActive(true);
        }
        else
        {
            if (LegionController.Instance.Legions > 0)
            {
                ContinueButton.SetActive(true);
                OkButton.SetActive(false);

                StartCoroutine(StartCountDown());
            }
            else
            {
                ContinueButton.SetActive(false);
                OkButton.SetActive(true);
            }
        }
    }

    private IEnumerator StartCountDown()
    {
        // Each tick shows the value and then decrements it. Starting at 30, the text runs from 30
        // down to 1; the decrement to 0 opens legion selection, and the loop ends after the last
        // one-second wait.
        while (NetworkController.Instance.JoinThisRoomIn > 0)
        {
            RemainingTimeText.text = "Button.NextMatchIn".Get().Replace("[time]", NetworkController.Instance.JoinThisRoomIn.ToString());

            NetworkController.Instance.JoinThisRoomIn--;

            if (NetworkController.Instance.JoinThisRoomIn <= 0)
            {
                GUIController.Instance.ShowChooseLegionToContinue();
            }

            yield return new WaitForSeconds(1f);
        }
    }
}
