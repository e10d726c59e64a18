/*
 * Holds the catalogue of hero skills parsed from a serialized JSON asset and runs at most one
 * timed skill upgrade at a time. StartUpgradeSkillForHero records the skill, hero and start time
 * and raises the started event. Update then checks about once a second, reports progress and calls
 * FinishHeroSkillUpgrade once the end time passes; paying rubies through the instant or skip paths
 * reaches the same finish early. The running upgrade is saved as hero id, skill id and a Unix
 * start time, and LoadValues restarts it from that time, so time spent away counts toward
 * completion.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Controller for currently upgrading skills of heroes
/// </summary>
public class HeroSkillController : MonoBehaviour
{
    #region Public Properties
    /// <summary>
    /// Set in Awake, so the instance whose Awake ran last is the one other code reaches.
    /// </summary>
    public static HeroSkillController Instance;

    [SerializeField]
    private TextAsset jsonHeroSkills;
    #endregion

    #region Upgrade Events
    public delegate void OnSkillUpgradeHandler(int heroID, int skillID, float progress, TimeSpan timeLeft);

    public static event OnSkillUpgradeHandler OnSkillUpgrade;

    public delegate void OnHeroSkillUpgradeStartedHandler(int heroID, int skillID);

    public static event OnHeroSkillUpgradeStartedHandler OnHeroSkillUpgradeStarted;

    public delegate void OnHeroSkillUpgradeEndedHandler(int heroID, int skillID);

    public static event OnHeroSkillUpgradeEndedHandler OnHeroSkillUpgradeFinished;

    #endregion

    #region Private Properties
    /// <summary>
    /// This is the template skill from heroSkills, not the hero's own copy, and its UnlockTime sets
    /// the duration. It is not cleared when an upgrade finishes, so SaveValues still writes its ID
    /// afterwards.
    /// </summary>
    private HeroSkill currentSkillUpgrade;
    private int currentHeroID;
    private DateTime upgradeStartTime;

    private bool isUpgradingSkill;

    /// <summary>
    /// Stays -1 until a notification is scheduled. Each new schedule deletes the previous one
    /// first, so at most one notification from this controller is pending.
    /// </summary>
    int lastNotificationID = -1;

    // all skills that can be upgraded
    private Dictionary<int, HeroSkill> heroSkills = new Dictionary<int, HeroSkill>();
    /// <summary>
    /// Holds the remaining time as of the last once-per-second check. Both
    /// GetTimeLeftForCurrentUpgrade and the skip price read it, so both can lag real time by up to
    /// a second.
    /// </summary>
    private TimeSpan timeLeft;
    private float lastCheck;
    #endregion

    #region UnityFunctions
    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Until this runs the dictionary is empty, so lookups return null and StartUpgradeSkillForHero
    /// returns without starting anything.
    /// </summary>
    private void Start()
    {
        //load static skills
        ParseHeroSkills();
    }

    private void Update()
    {
        if (!isUpgradingSkill)
            return;

        if (Time.time < lastCheck + 1.0f)
            return;

        lastCheck = Time.time;

        // The end time is recomputed from the stored start each tick. With UnlockTime 120 and 30
        // seconds elapsed, progress is 0.25 and timeLeft is 90 seconds.
        var finishedTime = upgradeStartTime.AddSeconds(currentSkillUpgrade.UnlockTime);
        timeLeft = finishedTime.Subtract(DateTime.Now);

        if (OnSkillUpgrade != null)
        {
            var upgradeTime = finishedTime.Subtract(upgradeStartTime);
            var timeElapsed = DateTime.Now.Subtract(upgradeStartTime);
            var progress = (float)(timeElapsed.TotalSeconds / upgradeTime.TotalSeconds);

            OnSkillUpgrade(currentHeroID, currentSkillUpgrade.ID, progress, timeLeft);

        }

        // Completion happens only on a throttled tick after the end time, so it can trail that
        // time by up to a second. On that tick the reported progress is slightly above 1 and
        // timeLeft is negative.
        if (DateTime.Now > finishedTime)
        {
            FinishHeroSkillUpgrade(currentSkillUpgrade.ID, currentHeroID);
        }
    }
    #endregion

    #region HeroSkillFunctions
    public bool IsUpgradingSkill()
    {
        return isUpgradingSkill;
    }

    public HeroSkill GetCurrentUpgradingSkill()
    {
        return currentSkillUpgrade;
    }

    public HeroSkill GetSkillByID(int id)
    {
        if (heroSkills.ContainsKey(id))
            return heroSkills[id];

        return null;
    }

    /// <summary>
    /// The copy gets its own scalar values but shares the UpgradeConditions and SkillEffects lists
    /// with the template. HeroID, IsNew, HasSeenUnlock and IsActiveFullUpgrade keep their defaults.
    /// </summary>
    public HeroSkill GetClonedSkillByID(int id)
    {
        if (heroSkills.ContainsKey(id))
            return heroSkills[id].CloneSkill();

        return null;
    }

    #endregion

    #region UpgradeFunctions
    public int GetTimeLeftForCurrentUpgrade()
    {
        if (!isUpgradingSkill || currentSkillUpgrade == null)
            return 0;
        return (int)timeLeft.TotalSeconds;
    }

    public bool CanDoSkillUpgrade()
    {
        return !isUpgradingSkill;
    }


        /// <summary>
        /// An unknown skill ID returns before any state changes. When the hero is found, the hero's
        /// own skill is marked Upgrading. The startTime may lie in the past when the upgrade is
        /// restored from a save.
        /// </summary>
        public void StartUpgradeSkillForHero(int skillID, int heroID, DateTime startTime)
    {
        currentSkillUpgrade = GetSkillByID(skillID);
        if (currentSkillUpgrade == null)
            return;

        //Set current state of skill to upgrading
        var upgradingHero = Player.Instance.GetNationHeroByID(heroID);
        if (upgradingHero != null)
        {
            var upgradingSkill = upgradingHero.GetHeroSkillByID(skillID);
            upgradingSkill.SkillState = SkillState.Upgrading;
        }

        currentHeroID = heroID;
        upgradeStartTime = startTime;
        isUpgradingSkill = true;

        if (OnHeroSkillUpgradeStarted != null)
            OnHeroSkillUpgradeStarted(heroID, skillID);


        //Set upgrade done notification
        DateTime dtEndTime = upgradeStartTime.AddSeconds(currentSkillUpgrade.UnlockTime);
        int iSecDiff = (int)dtEndTime.Subtract(DateTime.Now).TotalSeconds;
        // A notification is scheduled only when more than 60 seconds remain, notifications are
        // enabled and the tutorial is not running. A restored upgrade with 300 of 600 seconds left
        // schedules it 300 seconds from now.
        if (OptionController.Instance.IsNotificationActivate && !TutorialController.Instance.IsInTutorial && iSecDiff > 60)
        {
            // $TID(Push.Hero.Upgrade.Title)
            string sTitleKey = I2.Loc.ScriptLocalization.Get("Push.Hero.Upgrade.Title");

            // $TID(Push.Hero.Upgrade.Description,[hero],[upgrade])
            string sTextKey = I2.Loc.ScriptLocalization.Get("Push.Hero.Upgrade.Description");
            // The [hero] placeholder takes the current nation's current hero, not the heroID
            // argument, and it stays unreplaced when there is no current hero.
            if (Player.Instance.CurrentNation.GetCurrentHero() != null)
                sTextKey = sTextKey.Replace("[hero]", I2.Loc.ScriptLocalization.Get(Player.Instance.CurrentNation.GetCurrentHero().NameKey));

            sTextKey = sTextKey.Replace("[upgrade]", I2.Loc.ScriptLocalization.Get(currentSkillUpgrade.NameKey));

            if (lastNotificationID != -1)
                LocalNotificationController.Instance.DeleteNotificationByID(lastNotificationID);
            lastNotificationID = LocalNotificationController.Instance.SetLocalNotification(sTitleKey, sTextKey, iSecDiff);
        }

    }

    /// <summary>
    /// When rubies suffice, the price is charged and the given skill is finished directly.
    /// Otherwise only the feedback screen opens and no state changes.
    /// </summary>
    public void InstantUpgradeSkill(int skillID, int heroID, int instantUpgradePrice)
    {
        if (Player.Instance.HasEnoughRubies(instantUpgradePrice))
        {
            Player.Instance.RemoveRubies(instantUpgradePrice);

            FinishHeroSkillUpgrade(skillID, heroID);
        }
        else
        {
            UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.NotEnoughCurrency,
                new Reward(RewardType.Rubies, instantUpgradePrice));
        }
    }

    public void SkipUpgradeSkill(int skillID, int heroID)
    {
        // The price comes from the remaining time as of the last Update check, so it shrinks as
        // the upgrade runs.
        var skipPrice = Balancing.Instance.CalcSkipPrice((float) timeLeft.TotalSeconds);

        if (Player.Instance.HasEnoughRubies(skipPrice))
        {
            Player.Instance.RemoveRubies(skipPrice);
            FinishHeroSkillUpgrade(skillID, heroID);
        }
        else
        {
            UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.NotEnoughCurrency,
                new Reward(RewardType.Rubies, skipPrice));
        }
    }

    /// <summary>
    /// The running flag is cleared even when the hero is not found, which frees the controller for
    /// the next upgrade. The hero's own skill changes through the hero's FinishSkillUpgrade.
    /// </summary>
    private void FinishHeroSkillUpgrade(int skillID, int heroID)
    {
        var upgradingHero = Player.Instance.GetNationHeroByID(heroID);
        if (upgradingHero != null)
        {
            upgradingHero.FinishSkillUpgrade(skillID);
        }

        isUpgradingSkill = false;

        if (OnHeroSkillUpgradeFinished != null)
            OnHeroSkillUpgradeFinished(heroID, skillID);
    }
    #endregion

    #region HeroSkillNotification
    /// <summary>
    /// Returns false only when the current hero has an unlocked skill still flagged new. No current
    /// hero, or any exception during the check, counts as all seen.
    /// </summary>
    public bool AreAllUnlockedHeroSkillsSeen()
    {
        try
        {
            Hero currentHero = Player.Instance.CurrentNation.GetCurrentHero();
            if (currentHero == null)
                return true;

            foreach (var skill in currentHero.GetHeroSkills())
            {
                if (skill.IsNew && skill.LockState == LockState.Unlocked)
                    return false;
            }
        }
        catch (Exception ex)
        {
            DebugController.LogWarning("Error while checking for not seen skills on current hero: " + ex);
        }

        return true;
    }
    #endregion

    #region SaveAndLoad
    /// <summary>
    /// Saves the values of hero skill upgrade to a json format
    /// </summary>
    public JSONObject SaveValues()
    {
        // StartTime is -1 whenever no upgrade runs, and LoadValues treats that as nothing to
        // restore even though the last skill ID is still written. The same JSON is stored in
        // PlayerPrefs as well as returned.
        var jsonData = new JSONObject(JSONObject.Type.OBJECT);

        jsonData.AddField("HeroId", currentHeroID);

        var iSkillId = (currentSkillUpgrade != null) ? currentSkillUpgrade.ID : -1;
        jsonData.AddField("SkillId", iSkillId);

        var iUpgradeTimeStamp = (isUpgradingSkill) ? Helpers.UnixTimestampFromDateTime(upgradeStartTime) : -1;
        jsonData.AddField("StartTime", iUpgradeTimeStamp);

        PlayerPrefs.SetString("HeroSkillUpgrade", jsonData.ToString());

        return jsonData;
    }

    public void LoadValues(JSONObject jsonHero = null)
    {
        int iHeroId;
        int iSkillId;

        JSONObject jsonHeroSkillsRoot = null;

        if (jsonHero == null)
        {
            var jsonString = PlayerPrefs.GetString("HeroSkillUpgrade", string.Empty);

            if (string.IsNullOrEmpty(jsonString))
            {
                DebugController.LogWarning("Unable to load HeroSkillUpgrade, no JSON found in Save!");
                return;
            }

            jsonHeroSkillsRoot = new JSONObject(jsonString);
        }
        else
        {
            jsonHeroSkillsRoot = jsonHero;
        }

        jsonHeroSkillsRoot.GetField(out iHeroId, "HeroId", -1);
        jsonHeroSkillsRoot.GetField(out iSkillId, "SkillId", -1);

        // IDs of zero or below, including the -1 defaults for missing fields, mean there is
        // nothing to restore.
        if ((iSkillId <= 0) || (iHeroId <= 0))
            return;

        int iUpgradeTimeStamp;
        jsonHeroSkillsRoot.GetField(out iUpgradeTimeStamp, "StartTime", -1);

        // only load upgrade when valid (backwards-compatible)
        if (iUpgradeTimeStamp <= 0)
        {
            DebugController.LogWarning("Unable to start HeroSkillUpgrade because of invalid StartTime!");
            return;
        }

        var startTime = Helpers.TimeFromUnixTimestamp(iUpgradeTimeStamp);

        // Because the saved start time is reused, an upgrade whose end passed while away finishes
        // on the next Update check.
        StartUpgradeSkillForHero(iSkillId, iHeroId, startTime);
    }
    #endregion

    private void ParseHeroSkills()
    {
        var jsonFile = new JSONObject(jsonHeroSkills.text);

        var jsonSkills = jsonFile.GetField("HeroSkills");
        if (jsonSkills != null)
        {
            // Dictionary.Add throws on a repeated key, so skill IDs in the asset must be unique.
            for (int numSkills = 0; numSkills < jsonSkills.list.Count; numSkills++)
            {
                var skill = HeroSkill.ParseSkill(jsonSkills.list[numSkills]);
                if (skill != null)
                    heroSkills.Add(skill.ID, skill);
            }
        }

    }

    /// <summary>
    /// Merges, via ArmyUpgradeEffect.Add, the effects of each skill of the given type that is both
    /// unlocked and done upgrading. Effect values are divided by 100, so a value of 15 contributes
    /// 0.15. A null hero yields the empty effect.
    /// </summary>
    public static ArmyUpgradeEffect GetAvailableHeroUpgradeEffects(Hero hero, Enums.SkillType type)
    {
        var armyUpgradeEffect = new ArmyUpgradeEffect(false);
        if (hero != null)
        {
            foreach (var skill in hero.GetHeroSkills())
            {
                if (skill.SkillType != type)
                    continue;
                if (skill.LockState == LockState.Unlocked && skill.SkillState == SkillState.Done)
                {
                    //Only active upgrades contributes to speed, attack values ...
                    armyUpgradeEffect.Add(skill.GetHeroSkillEffects());
                }
            }
        }
        return armyUpgradeEffect;
    }
}
