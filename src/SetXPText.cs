/*
 * Updates the XP label whenever the player collects XP, showing current over required XP or a
 * localized max-level message.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// set and show exp points
/// </summary>
public class SetXPText : MonoBehaviour
{
    [SerializeField]
    private Text xpText;

    private void OnEnable()
    {
        // The text is built once before subscribing; the amount argument is ignored because the
        // label reads the nation's current state.
        HandleOnPlayerCollectXp(0);
        Player.OnPlayerCollectXp += new Player.OnPlayerCollectXpHandler(HandleOnPlayerCollectXp);
    }

    private void OnDisable()
    {
        // Removing a newly created delegate works because delegates compare equal by target and
        // method.
        Player.OnPlayerCollectXp -= new Player.OnPlayerCollectXpHandler(HandleOnPlayerCollectXp);
    }

    private void HandleOnPlayerCollectXp(int amount)
    {
        if (Player.Instance.CurrentNation.HasMaxLevel())
        {
            xpText.text = I2.Loc.ScriptLocalization.Get("XP.MaxLevelReached");
        }
        else
        {
            xpText.text = "XP " + Player.Instance.CurrentNation.GetCurrentXp() + " / " + Player.Instance.CurrentNation.GetRequiredXp();
        }
    }
}
