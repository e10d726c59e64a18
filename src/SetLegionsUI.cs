/*
 * Keeps the legion counter, fill bar and next-recruit countdown in step with the legion
 * controller. It redraws the count when enabled, when a save game loads and when legion strength
 * changes, and it updates the countdown from the recruit timer event. Any of the three UI
 * references may be unassigned, and its update is then skipped.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SetLegionsUI : MonoBehaviour {

    [SerializeField]
    private Text LegionCountLabel;
    [SerializeField]
    private Image LegionFillSprite;
    [SerializeField]
    private Text NextLegionAvailableLabel;

    private void OnEnable()
    {
        SaveController.OnSaveGameLoaded += HandleOnSaveGameLoaded;
        LegionController.OnPlayerLegionStrengthChanged += SetLegionCountLabel;
        LegionController.OnNextLegionRecrutedTimerChanged += SetNextLegionAvailableLabel;

        if (LegionController.Instance != null)
        {
            // The enable-time refresh runs only when the controller exists, but
            // SetLegionCountLabel itself reads LegionController.Instance without a check.
            SetLegionCountLabel(LegionController.Instance.Legions, LegionController.Instance.LegionLimit);
        }
    }

    private void OnDisable()
    {
        SaveController.OnSaveGameLoaded -= HandleOnSaveGameLoaded;
        LegionController.OnPlayerLegionStrengthChanged -= SetLegionCountLabel;
        LegionController.OnNextLegionRecrutedTimerChanged -= SetNextLegionAvailableLabel;
    }

    private void HandleOnSaveGameLoaded()
    {
        if (LegionController.Instance != null)
        {
            SetLegionCountLabel(LegionController.Instance.Legions, LegionController.Instance.LegionLimit);
        }
    }

    private void SetLegionCountLabel(int legions, int legionLimit)
    {
        if (LegionCountLabel != null)
        {
            if (LegionController.Instance.InfiniteLegionsActive())
            {
                // With infinite legions active, the count shows ∞ over the limit and the bar is
                // full, while the red colour still follows the real legion count.
                LegionCountLabel.text = '∞' + "/" + legionLimit;
            }
            else
            {
                LegionCountLabel.text = legions + "/" + legionLimit;
            }
            // Zero or fewer legions colour the label red.
            LegionCountLabel.color = (legions < 1) ? Color.red : Color.white;
        }

        if (LegionFillSprite != null)
        {
            // A full count goes straight to 1, which also covers a limit of zero with zero
            // legions; otherwise 3 of 5 gives 0.6.
            if (LegionController.Instance.InfiniteLegionsActive() || legions == legionLimit)
            {
                LegionFillSprite.fillAmount = 1;
            }
            else
            {
                LegionFillSprite.fillAmount = (float)legions / (float)legionLimit;
            }
        }
    }

    private void SetNextLegionAvailableLabel(TimeSpan timeToNextLegion)
    {
        if (NextLegionAvailableLabel == null)
        {
            return;
        }

        // A zero or negative time clears the label, so it is blank once the timer has run out.
        if (timeToNextLegion.TotalSeconds > 0)
        {
            NextLegionAvailableLabel.text = "+1 in " + Helpers.GetShortTimeStringFromSeconds((int)timeToNextLegion.TotalSeconds, true);
        }
        else
        {
            NextLegionAvailableLabel.text = String.Empty;
        }
    }
}
