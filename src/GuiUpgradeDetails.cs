/*
 * Drives the forge menu's upgrade detail panel: icon, name, description, prices, duration, effect
 * icons and the buy, skip and timer buttons for one selected upgrade. While enabled it listens to
 * the menu's selection event and to UpgradeController progress and finish events, and it
 * unsubscribes on disable. InitUpgradeDetails stores the selection and fills the static content.
 * UpdateUiForUpgradeState then decides which groups and buttons show for the upgrade's current
 * state. Progress ticks refresh the timer, bar and skip price, and the finish event re-runs the
 * state layout.
 */
#region

using System;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

#endregion

public class GuiUpgradeDetails : MonoBehaviour
{
    // Upgrade Details
    [SerializeField]
    private GameObject ProgressBar;

    [SerializeField]
    private Image ProgressBarImage;

    [SerializeField]
    private Image ImageUpgrade;

    [SerializeField]
    private Text TextUpgradeName;

    [SerializeField]
    private Text TextUpgradeDescription;

    [SerializeField]
    private GameObject UpgradeProgress; // Contains the Progess elements

    [SerializeField]
    private GameObject UpgradeAvailable; // Contains the Start Upgrade elements

    [SerializeField]
    private Text TextUpgradeDuration;

    [SerializeField]
    private Text TextUpgradeAvailable;

    [SerializeField]
    private Button ButtonBuyUpgrade; // Purchases and immediately starts the upgrade
    /// <summary>
    /// Present in both the Open and Upgrading layouts; its price is shown in
    /// TextSkipUpgradeForRubiesLabel.
    /// </summary>
    [SerializeField]
    private Button buttonBuyAndSkipUpgrade;
    [SerializeField]
    private Button buttonUpgradeTimer; // only used for aesthetics when Upgrade is in progress

    [SerializeField]
    private Text TextUpgradeForGoldLabel;

    /// <summary>
    /// Written in three places: by InitUpgradeDetails for Open or Upgrading upgrades, and again on
    /// every progress tick from the remaining seconds.
    /// </summary>
    [SerializeField]
    private Text TextSkipUpgradeForRubiesLabel;

    [SerializeField]
    private Image ImageUpgradeEffect1;

    [SerializeField]
    private GameObject UpgradeEffect2Frame; //contains Image2 and Value2

    [SerializeField]
    private Image ImageUpgradeEffect2;

    [SerializeField]
    private Text TextUpgradeEffectValue1;

    [SerializeField]
    private Text TextUpgradeEffectValue2;

    [SerializeField]
    private Text TextUpgradeTimer; // Remaining time of the upgrade

    [SerializeField]
    private Text TextUpgradeTimeNeeded;

    /// <summary>
    /// Set only by InitUpgradeDetails. While it is null, the progress handler returns before
    /// touching any UI.
    /// </summary>
    private Upgrade selectedUpgrade;

    /// <summary>
    /// Subscribes before the initial fill, so a selection or tick that arrives afterwards updates
    /// the same panel. If no Combat upgrade is available, the panel keeps its previous content
    /// until the menu selects one.
    /// </summary>
    private void OnEnable()
    {
        GuiForgeMenu.OnSelectUpgrade += InitUpgradeDetails;
        UpgradeController.OnUpgrade += HandleOnUpgrade;
        UpgradeController.OnUpgradeFinished += HandleOnUpgradeFinished;
        ArmyUpgrade upgrade = UpgradeController.Instance.GetNextAvailableUpgrade(ArmyUpgradeCategory.Combat);
        if (upgrade != null)
        {
            InitUpgradeDetails(upgrade);
        }
    }

    /// <summary>
    /// Mirrors OnEnable. The events are static, so without this a disabled or destroyed panel would
    /// still receive callbacks.
    /// </summary>
    private void OnDisable()
    {
        GuiForgeMenu.OnSelectUpgrade -= InitUpgradeDetails;
        UpgradeController.OnUpgrade -= HandleOnUpgrade;
        UpgradeController.OnUpgradeFinished -= HandleOnUpgradeFinished;
    }

    /// <summary>
    /// Called on each upgrade progress tick with the remaining time. Only ticks for the selected
    /// upgrade in the player's current nation move the bar and change the layout.
    /// </summary>
    private void HandleOnUpgrade(int nationid, int upgradeid, float progress, TimeSpan timeleft)
    {
        if (selectedUpgrade == null)
        {
            return;
        }

        if (TextUpgradeTimer != null)
        {
            // Runs before the ID check, so the timer text follows any upgrade that ticks.
            // TimeSpan.Hours excludes whole days: 1 day, 2 h, 3 min, 4 s displays as 02:03:04.
            TextUpgradeTimer.text = timeleft.Hours.ToString("D2") + ":" + timeleft.Minutes.ToString("D2") + ":" +
                                    timeleft.Seconds.ToString("D2");
        }

        // Also leaves early when the Player instance or its nation is missing, so early ticks
        // before a player exists are ignored.
        if (selectedUpgrade.ID != upgradeid || Player.Instance == null || Player.Instance.CurrentNation == null ||
            Player.Instance.NationId != nationid)
        {
            return;
        }


        if (ProgressBar != null)
        {
            ProgressBar.gameObject.SetActive(true);
        }

        if (ProgressBarImage != null)
        {
            ProgressBarImage.fillAmount = progress;
        }

        UpdateUiForUpgradeState(selectedUpgrade.GetState());
        // The skip price is recalculated from the total remaining seconds, so it falls as the
        // upgrade runs.
        TextSkipUpgradeForRubiesLabel.text = Balancing.Instance.CalcSkipPrice((float)timeleft.TotalSeconds).ToString("D");
    }

    /// <summary>
    /// Only the selected upgrade matters here. The bar is hidden and the layout redone, which
    /// usually moves the panel into the Done or Finished layout.
    /// </summary>
    private void HandleOnUpgradeFinished(int nationid, int upgradeid)
    {
        if (selectedUpgrade != null && selectedUpgrade.ID == upgradeid)
        {
            if (ProgressBar)
            {
                ProgressBar.gameObject.SetActive(false);
            }
            UpdateUiForUpgradeState(selectedUpgrade.GetState());
        }
    }

    /// <summary>
    /// Lays out the panel for one state. It reads selectedUpgrade, so InitUpgradeDetails must have
    /// set it first.
    /// </summary>
    private void UpdateUiForUpgradeState(UpgradeState state)
    {
        // All three buttons start hidden, and each case re-enables only the ones it needs. Any
        // state that shows no button therefore leaves none visible.
        buttonUpgradeTimer.gameObject.SetActive(false);
        ButtonBuyUpgrade.gameObject.SetActive(false);
        buttonBuyAndSkipUpgrade.gameObject.SetActive(false);
        switch (state)
        {
            // Shows the required level in the warning colour. The buy buttons stay hidden from the
            // reset above and are also made non-interactable.
            case UpgradeState.Locked:
                TextUpgradeAvailable.text = "Level " + selectedUpgrade.UnlockLevel + "!";
                TextUpgradeAvailable.color = new Color32(247, 52, 3, 255);
                UpgradeAvailable.SetActive(true);
                UpgradeProgress.SetActive(false);
                ButtonBuyUpgrade.interactable = false;
                buttonBuyAndSkipUpgrade.interactable = false;
                break;

            // Texts are cleared. The start group stays visible only while further sub-upgrades
            // remain, and the progress group hides.
            case UpgradeState.Done:
            case UpgradeState.Finished:
                TextUpgradeAvailable.text = string.Empty;
                TextUpgradeDuration.text = string.Empty;
                ButtonBuyUpgrade.gameObject.SetActive(false);
                buttonBuyAndSkipUpgrade.gameObject.SetActive(false);

                UpgradeAvailable.SetActive(!selectedUpgrade.AllSubUpgradesDone());
                UpgradeProgress.SetActive(false);

                break;

            // Message priority: another upgrade already running wins over missing prerequisites,
            // and the orange "available" text appears only when neither applies.
            case UpgradeState.Open:
                ButtonBuyUpgrade.gameObject.SetActive(true);
                buttonBuyAndSkipUpgrade.gameObject.SetActive(true);

                TextUpgradeDuration.text = Helpers.GetTimeStringFromSeconds(selectedUpgrade.GetUpgradeDuration(), true);

                if (UpgradeController.Instance.IsUpgrading)
                {
                    TextUpgradeAvailable.text = ScriptLocalization.Get("Upgrade.WaitFor");
                    TextUpgradeAvailable.color = new Color32(247, 52, 3, 255);
                }
                else if (!UpgradeController.Instance.AreAllPreviousUpgradesAtLastOnceDone(selectedUpgrade.ID))
                {
                    TextUpgradeAvailable.text = ScriptLocalization.Get("UpgradeConditionType.Skill.Missing");
                    TextUpgradeAvailable.color = new Color32(247, 52, 3, 255);
                }
                else
                {
                    TextUpgradeAvailable.text = ScriptLocalization.Get("Upgrade.Available");
                    TextUpgradeAvailable.color = new Color32(255, 141, 0, 255);
                }

                UpgradeAvailable.SetActive(true);
                UpgradeProgress.SetActive(false);
                ButtonBuyUpgrade.interactable = true;
                buttonBuyAndSkipUpgrade.interactable = true;

                //Hide Buy Button when another Upgrade is in Progess
                if (!UpgradeController.Instance.AreAllPreviousUpgradesAtLastOnceDone(selectedUpgrade.ID) ||
                    UpgradeController.Instance.IsUpgrading)
                {
                    ButtonBuyUpgrade.gameObject.SetActive(false);
                    buttonBuyAndSkipUpgrade.gameObject.SetActive(false);
                }

                // While another upgrade runs, the timer button appears disabled in place of the
                // hidden buy buttons.
                if (UpgradeController.Instance.IsUpgrading)
                {
                    buttonUpgradeTimer.gameObject.SetActive(true);
                    buttonUpgradeTimer.interactable = false;
                }
                break;

            // Only skip-and-finish stays usable. The progress group replaces the start group, and
            // the timer button appears as a non-interactive display.
            case UpgradeState.Upgrading:
                ButtonBuyUpgrade.gameObject.SetActive(false);
                buttonBuyAndSkipUpgrade.gameObject.SetActive(true);
                buttonBuyAndSkipUpgrade.interactable = true;
                UpgradeAvailable.SetActive(false);
                UpgradeProgress.SetActive(true);
                buttonUpgradeTimer.gameObject.SetActive(true);
                buttonUpgradeTimer.interactable = false;
                break;

            // Any UpgradeState not listed above throws, so a new state needs its own case here.
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Fills every static part of the panel for the upgrade, lays it out through
    /// UpdateUiForUpgradeState, then sets the effect icons.
    /// </summary>
    private void InitUpgradeDetails(Upgrade upgrade)
    {
        // The argument must be an ArmyUpgrade. Otherwise armyUpgrade is null and the first member
        // access on it throws, after selectedUpgrade and the icon have already changed.
        ArmyUpgrade armyUpgrade = upgrade as ArmyUpgrade;
        selectedUpgrade = upgrade;

        ImageUpgrade.sprite = Resources.Load<Sprite>("UpgradeIcons/" + upgrade.Icon);
        // The icon is drawn in full colour only when Done; every other state, including Finished,
        // greys it.
        if (upgrade.GetState() == UpgradeState.Done)
        {
            ImageUpgrade.color = Color.white;
        }
        else
        {
            ImageUpgrade.color = Color.gray;
        }

        ProgressBar.SetActive(armyUpgrade.GetState() == UpgradeState.Upgrading);

        TextUpgradeName.text = ScriptLocalization.Get(armyUpgrade.Title);
        TextUpgradeForGoldLabel.text = armyUpgrade.GetUpgradePrice().ToString();

        // Open shows the instant-skip price and Upgrading shows the running skip price. Other
        // states leave the label as it was.
        if (armyUpgrade.GetState() == UpgradeState.Open)
        {
            TextSkipUpgradeForRubiesLabel.text = armyUpgrade.GetInstantUpgradeSkipPrice().ToString();
        }

        if (armyUpgrade.GetState() == UpgradeState.Upgrading)
        {
            TextSkipUpgradeForRubiesLabel.text = armyUpgrade.GetUpgradeSkipPrice().ToString();
        }

        TextUpgradeDescription.text = ScriptLocalization.Get(armyUpgrade.Description);
        TextUpgradeTimeNeeded.text = Helpers.GetTimeStringFromSeconds(armyUpgrade.GetUpgradeDuration(), false);
        UpdateUiForUpgradeState(armyUpgrade.GetState());

        // Effect icons show the current sub-upgrade's own values, not accumulated totals.
        SubUpgrade subUpgrade = armyUpgrade.GetCurrentSubUpgrade();
        SetUpgradeEffectIconsAndText(subUpgrade);
    }

    /// <summary>
    /// Builds one line of text per effect type of the sub-upgrade, reading the matching total from
    /// the accumulated effects and showing it as a whole percent.
    /// </summary>
    private string GetListOfSubUpgradeEffects(SubUpgrade subUpgrade, ArmyUpgradeEffect accumulatedUpgradeEffects)
    {
        string upgradeEffectList = string.Empty;
        // Not reset inside the loop. An unknown type therefore prints the previous iteration's
        // value, or 0 on the first.
        float upgradeEffectValue = 0;
        List<UpgradeEffectType> upgradeEffects = subUpgrade.GetListOfUpgradeEffectTypes();

        foreach (UpgradeEffectType upgradeEffectType in upgradeEffects)
        {
            switch (upgradeEffectType)
            {
                case UpgradeEffectType.AttackPower:
                    // For example, an accumulated Attack of 1.25 prints as 125.
                    upgradeEffectValue = GetFormatedPercent(accumulatedUpgradeEffects.Attack);
                    break;

                case UpgradeEffectType.Defense:
                    upgradeEffectValue = GetFormatedPercent(accumulatedUpgradeEffects.Defense);
                    break;

                case UpgradeEffectType.Speed:
                    upgradeEffectValue = GetFormatedPercent(accumulatedUpgradeEffects.Speed);
                    break;

                case UpgradeEffectType.GoldRate:
                    upgradeEffectValue = GetFormatedPercent(accumulatedUpgradeEffects.Gold);
                    break;

                case UpgradeEffectType.XpRate:
                    upgradeEffectValue = GetFormatedPercent(accumulatedUpgradeEffects.Xp);
                    break;

                case UpgradeEffectType.EnergyMax:
                    upgradeEffectValue = GetFormatedPercent(accumulatedUpgradeEffects.EnergyMax);
                    break;

                case UpgradeEffectType.EnergyRegeneration:
                    upgradeEffectValue = GetFormatedPercent(accumulatedUpgradeEffects.EnergyRegeneration);
                    break;

                case UpgradeEffectType.RangeAttackPower:
                    upgradeEffectValue = GetFormatedPercent(accumulatedUpgradeEffects.RangeAttackPower);
                    break;

                default:
                    DebugController.LogWarning("Unknown UpgradeEffectType '" + upgradeEffectType +
                                               "', can not print Effect-Info List");
                    break;
            }

            // The line template is a fixed German string and is not run through
            // ScriptLocalization.
            upgradeEffectList += "Erhöht " + upgradeEffectType + " um " + upgradeEffectValue + "%\n";
        }

        return upgradeEffectList;
    }

    /// <summary>
    /// Fills at most two effect slots. Slot 2's frame is hidden first and shown again only when an
    /// effect past index 0 is drawn.
    /// </summary>
    private void SetUpgradeEffectIconsAndText(SubUpgrade subUpgrade)
    {
        UpgradeEffect2Frame.gameObject.SetActive(false);
        // Sub-upgrade 11001 shows only the Range icon with no number.
        if (subUpgrade.ID == 11001)
        {
            //special handling for range upgrade SubUpgrade (11001)
            TextUpgradeEffectValue1.text = string.Empty;
            ImageUpgradeEffect1.sprite = Resources.Load<Sprite>("UpgradeEffectIcons/Range");
        }
        else
        {
            // Index 0 writes slot 1 and every later index writes slot 2. With three effects, the
            // third overwrites the second.
            for (int i = 0; i < subUpgrade.UpgradeEffects.Count; i++)
            {
                // Reset each iteration, so the check only skips effects of -100 or lower. A
                // skipped first effect leaves slot 1 holding its previous text and icon.
                int upgradeValue = -100;
                UpgradeEffect upgradeEffect = subUpgrade.UpgradeEffects[i];
                if (upgradeEffect.EffectValue > upgradeValue)
                {
                    string iconName = string.Empty;
                    // Types without a case leave iconName empty, and the load then asks for the
                    // bare "UpgradeEffectIcons/" path.
                    switch (upgradeEffect.UpgradeEffectType)
                    {
                        case UpgradeEffectType.AttackPower:
                            iconName = "Attack";
                            break;
                        case UpgradeEffectType.Defense:
                            iconName = "Defense";
                            break;
                        case UpgradeEffectType.EnergyMax:
                        case UpgradeEffectType.EnergyRegeneration:
                            iconName = "Energy";
                            break;
                        case UpgradeEffectType.GoldRate:
                            iconName = "Gold";
                            break;
                        case UpgradeEffectType.RangeAttackPower:
                        case UpgradeEffectType.RangeAttackSpeed:
                        case UpgradeEffectType.RangeAttackDelay:
                            iconName = "Range";
                            break;
                        case UpgradeEffectType.Speed:
                            iconName = "Speed";
                            break;
                        case UpgradeEffectType.SplitTime:
                        case UpgradeEffectType.SplitCoolDown:
                        case UpgradeEffectType.SplitSpeedUp:
                            iconName = "Split";
                            break;
                        case UpgradeEffectType.XpRate:
                            iconName = "Xp";
                            break;
                    }

                    upgradeValue = upgradeEffect.EffectValue;
                    string prefix = string.Empty;
                    // Only positive values get a plus sign. A value of 15 shows as "+15%", 0 shows
                    // as "0%", and negatives keep their own minus sign.
                    if (upgradeValue > 0)
                    {
                        prefix = "+";
                    }

                    if (i == 0)
                    {
                        TextUpgradeEffectValue1.text = prefix + upgradeValue + "%";
                        ImageUpgradeEffect1.sprite = Resources.Load<Sprite>("UpgradeEffectIcons/" + iconName);
                    }
                    else
                    {
                        UpgradeEffect2Frame.gameObject.SetActive(true);
                        TextUpgradeEffectValue2.text = prefix + upgradeValue + "%";
                        ImageUpgradeEffect2.sprite = Resources.Load<Sprite>("UpgradeEffectIcons/" + iconName);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Scales a fraction to a rounded whole percent, returned as a float: 1.1 becomes 110 and 0.057
    /// becomes 6.
    /// </summary>
    private float GetFormatedPercent(float val)
    {
        return Mathf.RoundToInt(val * 100f);
    }
}
