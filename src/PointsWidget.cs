/*
 * Shows the local player's game points as a counter that counts up toward the round's win target,
 * together with their leaderboard rank and swarm colour. OnEnable subscribes to the leaderboard
 * and points events and fills the texts at once; OnDisable unsubscribes. Each points change
 * restarts a single DOTween counter tween. When the animator and the add-text are assigned, it
 * also plays a collect animation that switches itself off afterwards. lastPoints holds the last
 * number the tween wrote, and it is the base for both the next tween and the shown increase.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class PointsWidget : MonoBehaviour
{

    [SerializeField] private Animator animator;
    [SerializeField] private Text currentRang;
    [SerializeField] private Text TextPoints;
    [SerializeField] private Text TextPointsMax;
    [SerializeField] private Text TextPointsAdd;
    [SerializeField] private Image playerColorImage;

    /// <summary>
    /// oldOwnId caches the player ID whose colour was last applied, so the swarm-group scan runs
    /// only when that ID changes.
    /// </summary>
    private int oldLeaderId = 0;
    private int oldOwnId = 0;

    private int lastPoints = 0;

    [SerializeField] private float delay = 0.25f;
    [SerializeField] private float duration = 0.25f;

    private void OnEnable()
    {
        LeaderboardController.OnLeaderboardChanged += HandleOnLeaderboardChanged;
        GameController.OnGamePointsChanged += HandlerOnGamePointsChanged;

        // setup
        int gamePoints = GameController.Instance.GamePoints;
        if (gamePoints == 0)
        {
            // lastPoints is cleared only when the game points are zero; otherwise the next tween
            // starts from the last value this widget showed.
            lastPoints = 0;
        }
        TextPoints.text = gamePoints.ToString("D");
        TextPointsMax.text = "/ " + Balancing.Instance.PointsNeededToWinRound.ToString("D");
    }

    private void OnDisable()
    {
        LeaderboardController.OnLeaderboardChanged -= HandleOnLeaderboardChanged;
        GameController.OnGamePointsChanged -= HandlerOnGamePointsChanged;
    }

    private void HandleOnLeaderboardChanged(System.Collections.Generic.Dictionary<PhotonPlayer, PlayerScore> leaderboard)
    {
        int playerPoints = 0;

        foreach (var playerScore in leaderboard)
        {
            if (playerScore.Key.ID == PhotonNetwork.player.ID)
            {
                playerPoints = playerScore.Value.Score;
            }
        }

        currentRang.text = LeaderboardController.Instance.CalcCurrentPlayerRank(PhotonNetwork.player.ID).ToString();

        if (oldOwnId != PhotonNetwork.player.ID)
        {
            Color playerColor = Color.white;
            // When several swarm groups belong to the local player, the last one found sets the
            // colour; with no match the colour stays white.
            foreach (var swarmgroup in SwarmsController.Instance.GetAllSwarmGroups())
            {
                if (swarmgroup.photonView.ownerId == PhotonNetwork.player.ID)
                {
                    playerColor = swarmgroup.GroupColor;
                }
            }

            Color32 c = playerColor;
            playerColorImage.color = c;

            oldOwnId = PhotonNetwork.player.ID;
        }
    }

    private void HandlerOnGamePointsChanged(int points)
    {
        // lastPoints follows the running tween, so an increase that arrives mid-tween counts from
        // the shown number: shown 40, new total 55 gives +15.
        int pointsAdd = points - lastPoints;

        // Killing by the shared id stops any unfinished counter tween, so it no longer writes the
        // text alongside the new one.
        DOTween.Kill("AnimatePoints", false);
        DOTween.To(AnimateText, lastPoints, points, duration).SetId("AnimatePoints").SetEase(Ease.InOutSine).SetDelay(delay);

        if (animator == null || TextPointsAdd == null)
        {
            return;
        }

        TextPointsAdd.text = "+" + pointsAdd.ToString("D");

        if (animator.enabled == false)
        {
            animator.enabled = true; 
        }

        // CancelInvoke drops every pending Invoke on this component, including a scheduled
        // DisableAnimator, so quick successive changes keep the animator running.
        CancelInvoke();
        Invoke("DoStartCollect", 0.1f);
    }

    private void DisableAnimator()
    {
        animator.enabled = false;
    }

    private void DoStartCollect()
    {
        animator.SetTrigger("StartCollect");
        // The animator is switched off 2 s after each trigger unless a newer points change cancels
        // this first.
        Invoke("DisableAnimator", 2.0f);
    }

    private void AnimateText(float points)
    {
        this.TextPoints.text = ((int)points).ToString("D");
        this.lastPoints = (int)points;
    }
}
