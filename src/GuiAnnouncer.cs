/*
 * Plays announcer animations: leaderboard announcements fill localized player and score templates
 * and then play the show trigger, and enabling a treasure plays the chest trigger.
 */
using UnityEngine;
using UnityEngine.UI;

public class GuiAnnouncer : MonoBehaviour
{
    [SerializeField]
    private Animator animator;

    [SerializeField]
    private Text TextPlayerName;

    [SerializeField]
    private Text TextScore;

    void OnEnable()
    {
        Treasure.OnTreasureEnabled += HandleOnTreasureEnabled;
        LeaderboardController.OnAnnouncement += HandleOnAnnouncement;
        // Every enable sends the animator back to idle.
        animator.SetTrigger("StartIdle");
    }

    void OnDisable()
    {
        Treasure.OnTreasureEnabled -= HandleOnTreasureEnabled;
        LeaderboardController.OnAnnouncement -= HandleOnAnnouncement;
    }

    void HandleOnAnnouncement(string playerName, int score)
    {
        // The localized strings carry [Player] and [Score] placeholders that are replaced here.
        TextPlayerName.text = I2.Loc.ScriptLocalization.Get("Annoucer.Player").Replace("[Player]", playerName);
        TextScore.text = I2.Loc.ScriptLocalization.Get("Annoucer.Score").Replace("[Score]", score.ToString());

        if (animator != null)
        {
            animator.SetTrigger("StartShow");
        }
    }

    void HandleOnTreasureEnabled(bool isEnabled)
    {
        if (isEnabled)
        {
            animator.SetTrigger("StartShowChest");
        }
    }
}
