/*
 * Toggles the hero upgrade indicator. A running skill upgrade shows the upgrade marker; otherwise
 * the new marker depends on whether all unlocked hero skills were seen. It rechecks on save load,
 * skill unlocks, skill selection and finished upgrades.
 */
using UnityEngine;
using Valkyrie;

public class GuiHeroUpgradeIndicator : GuiUpgradeIndicator
{
    /// <summary>
    /// Guards against attaching handlers twice when the object is enabled again.
    /// </summary>
    private bool subscribed = false;

    private void OnEnable()
    {
        // Handlers are removed only in OnDestroy, so the indicator keeps reacting while disabled.
        if (!subscribed) {
            Subscribe();
        }
    }

    private void OnDestroy()
    {
        UnSubscribe();
    }

    private void OnSaveGameLoaded()
    {
        CheckIndicatorVisibility();
    }

    private void Subscribe()
    {
        HeroSkillController.OnHeroSkillUpgradeStarted += OnHeroSkillUpgradeStarted;
        HeroSkillController.OnHeroSkillUpgradeFinished += OnHeroSkillUpgradeFinished;
        SaveController.OnSaveGameLoaded += OnSaveGameLoaded;
        HeroSkill.OnHeroSkillUnlocked += OnHeroSkillUnlocked;
        GuiHeroMenu.OnSelectHeroSkill += OnSelectHeroSkill;

        subscribed = true;
    }

    private void UnSubscribe()
    {
        HeroSkillController.OnHeroSkillUpgradeStarted -= OnHeroSkillUpgradeStarted;
        HeroSkillController.OnHeroSkillUpgradeFinished -= OnHeroSkillUpgradeFinished;
        SaveController.OnSaveGameLoaded -= OnSaveGameLoaded;
        HeroSkill.OnHeroSkillUnlocked -= OnHeroSkillUnlocked;
        GuiHeroMenu.OnSelectHeroSkill -= OnSelectHeroSkill;

        subscribed = false;
    }

    private void OnHeroSkillUpgradeStarted(int heroID, int skillID)
    {
        EnableOnUpgradeIndicator();
    }

    private void OnHeroSkillUpgradeFinished(int heroID, int skillID)
    {
        // The upgrade marker is turned off before recomputing, since the recheck only enables
        // markers.
        DisableOnUpgradeIndicator();
        CheckIndicatorVisibility();
    }

    private void OnSelectHeroSkill(HeroSkill skill)
    {
        CheckIndicatorVisibility();
    }

    private void CheckIndicatorVisibility()
    {
        // Without a controller the current markers stay as they are.
        if (HeroSkillController.Instance == null) {
            return;
        }

        if (HeroSkillController.Instance.IsUpgradingSkill()) {
            EnableOnUpgradeIndicator();
        } else {
            if (HeroSkillController.Instance.AreAllUnlockedHeroSkillsSeen()) {
                DisableNewUpgradeInidcator();
            } else {
                EnableNewUpgradeIndicator();
            }
        }
    }

    private void OnHeroSkillUnlocked(int upgradeID)
    {
        CheckIndicatorVisibility();
    }
}
