/*
 * Pause dialog that lets the player resume or abandon the match, showing their current rank and
 * points when enabled.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class GuiLeaveGame : MonoBehaviour
{
    [SerializeField]
    private Text TextTitle;

    [SerializeField]
    private Text TextPoints;

    public void ActionContinueGame()
    {
        GameController.Instance.GameCanceled = false;
        InputController.Instance.IsInMatch = true;
        GUIController.Instance.ActionContinueGame();
    }

    public void ActionLeaveGame()
    {
        // GameCanceled set here is what the result screen checks when it decides to offer only the
        // OK button.
        GameController.Instance.GameCanceled = true;
        InputController.Instance.IsInMatch = false;
        GUIController.Instance.ActionCancelGame();
        TimeController.Instance.StopBattleTimer();
        AnalyticsController.Instance.LogEvent("CancelBattleAction");
    }

    private void OnEnable()
    {
        InitScreen();
    }

    private void InitScreen()
    {
        int Rank = LeaderboardController.Instance.CalcCurrentPlayerRank(PhotonNetwork.player.ID);
        TextTitle.text = "Rank".Get().Replace("[value]", Rank.ToString("D"));

        // Points show as earned over needed, so 120 earned of 300 gives 120/300.
        var pointsValue = GameController.Instance.GamePoints + "/" + Balancing.Instance.PointsNeededToWinRound;
        TextPoints.text = "Points".Get().Replace("[value]", pointsValue);
    }
}
