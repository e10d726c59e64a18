using UnityEngine;
using System;
using System.Collections.Generic;
using static Enums;

/// <summary>
/// This class represents an hero skill
/// </summary>
[System.Serializable]
public class HeroSkill
{
    #region Properties
    //data from static json //
    /// <summary>
    /// ID for the skill
    /// </summary>
    public int ID;

    /// <summary>
    /// ID of the hero the skill belongs to
    /// </summary>
    public int HeroID;

    /// <summary>
    /// Sprite name of the skill
    /// </summary>
    public string IconName;

    /// <summary>
    /// Name of Skill
    /// </summary>
    public string NameKey;

    /// <summary>
    /// Description of skill
    /// </summary>
    public string DescriptionKey;

    /// <summary>
    /// Type of skill
    /// </summary>
    public SkillType SkillType;

    /// <summary>
    /// true if new unlocked else false
    /// </summary>
    public bool IsNew;

    /// <summary>
    /// Cleared together with IsNew being set when a skill unlocks through a level-up; saved and
    /// loaded alongside IsNew.
    /// </summary>
    public bool HasSeenUnlock;

    public bool IsActiveFullUpgrade;

    /// <summary>
    /// Level required for the skill to get unlocked 
    /// </summary>
    public int UnlockLevel;

    /// <summary>
    /// costs for time
    /// </summary>
    public int UnlockPrice;

    /// <summary>
    /// time in seconds
    /// </summary>
    public int UnlockTime;

    /// <summary>
    /// costs the skip of the unlocktime
    /// </summary>
    public int UnlockSkipPrice;

    /// <summary>
    /// Derived in ParseSkill as the gold unlock price converted to rubies plus UnlockSkipPrice; any
    /// value in the json is overwritten.
    /// </summary>
    public int InstantBuyAndUnlockPrice;

    /// <summary>
    /// energy cost the skill requires to be casted
    /// </summary>
    public int CastEnergyCost;

    /// <summary>
    /// casting time of skill
    /// </summary>
    public float CastTime;

    /// <summary>
    /// cooldown of skill
    /// </summary>
    public float CooldownTime;

    /// <summary>
    /// Requirements to upgrade
    /// </summary>
    public List<UpgradeCondition> UpgradeConditions;

    /// <summary>
    /// Effect of skill
    /// </summary>
    public List<SkillEffect> SkillEffects;

    /// <summary>
    /// Current lockstate of skill
    /// </summary>
    public LockState LockState;

    /// <summary>
    /// current state of the skill
    /// </summary>
    public SkillState SkillState;
    #endregion

    #region Events
    /// <summary>
    /// Raised with the whole skill whenever its lock or upgrade state changes, so listeners can
    /// refresh from it.
    /// </summary>
    public delegate void OnHeroValuesChangedHandler(HeroSkill skill);

    public static event OnHeroValuesChangedHandler OnHeroSkillChanged;

    /// <summary>
    /// Receives the skill ID, not a hero ID, despite the parameter name.
    /// </summary>
    public delegate void OnHeroSkillUnlockedHandler(int upgradeID);

    public static event OnHeroSkillUnlockedHandler OnHeroSkillUnlocked;
    #endregion

    #region UpgradeFunctions
    private void UpdateSkillInfo()
    {
        if (OnHeroSkillChanged != null)
            OnHeroSkillChanged(this);
    }

    /// <summary>
    /// Check if skill can be upgraded
    /// </summary>
    public bool CanUpgrade(Nation nation = null, Hero hero = null)
    {
        // Starts true, so a skill with an empty condition list can always be upgraded.
        var canUpgrade = true;
        foreach (UpgradeCondition condition in UpgradeConditions)
        {
            // Uses & rather than short-circuiting, so every condition is checked even after one
            // fails.
            canUpgrade &= condition.CheckCondition(nation, hero);
        }

        return canUpgrade;
    }

    /// <summary>
    /// Returns only the first failing condition in list order, or null when all are met.
    /// </summary>
    public UpgradeCondition GetMissingUpgradeConditions(Nation nation = null, Hero hero = null)
    {
        foreach (UpgradeCondition condition in UpgradeConditions)
        {
            if (!condition.CheckCondition(nation, hero))
                return condition;
        }
        return null;
    }
    #endregion

    #region UnlockFunctions
    /// <summary>
    /// Does nothing when the skill is already unlocked, so the changed and unlocked events fire at
    /// most once per lock-to-unlock change.
    /// </summary>
    public void UnlockSkill(bool fromLevelup)
    {
        if (LockState == LockState.Unlocked)
            return;
        LockState = LockState.Unlocked;
        //Unlocking a skill/upgrade changes the state, at least inform GUI
        UpdateSkillInfo();

        // Only level-up unlocks mark the skill as new; other unlocks leave IsNew and HasSeenUnlock
        // as they were.
        if (fromLevelup)
        {
            IsNew = true;
            HasSeenUnlock = false;
        }

        if (OnHeroSkillUnlocked != null)
            OnHeroSkillUnlocked(ID);
    }
    #endregion

    #region UpgradeFunctions
    /// <summary>
    /// Upgrades the skill of an hero, the skill can be unlocked
    /// </summary>
    public void FinishUpgrade()
    {
        // Also forces the skill unlocked, so finishing an upgrade never needs a separate
        // UnlockSkill call.
        SkillState = SkillState.Done;
        LockState = LockState.Unlocked;
        //After upgrade a skill changes a lot, at least inform GUI
        UpdateSkillInfo();
    }

    #endregion

    public void Cast()
    { 
    
    }
    #region SaveAndLoad
    /// <summary>
    /// Clones a skill for a copy of another skill
    /// </summary>
    public HeroSkill CloneSkill()
    {
        // HeroID, IsNew, HasSeenUnlock and IsActiveFullUpgrade are not copied and start at their
        // defaults. The condition and effect lists are shared with the source skill, not
        // duplicated.
        var cloneSkill = new HeroSkill
        {
            ID = ID,
            IconName = IconName,
            NameKey = NameKey,
            DescriptionKey = DescriptionKey,
            SkillType = SkillType,
            UnlockLevel = UnlockLevel,
            UnlockPrice = UnlockPrice,
            UnlockTime = UnlockTime,
            UnlockSkipPrice = UnlockSkipPrice,
            CastEnergyCost = CastEnergyCost,
            CastTime = CastTime,
            UpgradeConditions = UpgradeConditions,
            SkillEffects = SkillEffects,
            LockState = LockState,
            SkillState = SkillState,
            CooldownTime = CooldownTime,
            InstantBuyAndUnlockPrice = InstantBuyAndUnlockPrice
        };
        return cloneSkill;
    }

    /// <summary>
    /// Only per-player state is saved; the static values come from ParseSkill again.
    /// </summary>
    public JSONObject SaveSkill()
    {
        var jsonData = new JSONObject(JSONObject.Type.OBJECT);

        jsonData.AddField("ID", ID);

        jsonData.AddField("LockState", (int)LockState);

        jsonData.AddField("SkillState", (int)SkillState);

        jsonData.AddField("IsNew", IsNew);
        jsonData.AddField("HasSeenUnlock", HasSeenUnlock);

        return jsonData;
    }

    public void LoadSkill(JSONObject jsonSkill)
    {
        int iLockState;
        // A missing LockState or SkillState field loads as the enum value 0.
        jsonSkill.GetField(out iLockState, "LockState", 0);

        int iSkillState;
        jsonSkill.GetField(out iSkillState, "SkillState", 0);

        jsonSkill.GetField(out IsNew, "IsNew", false);
        jsonSkill.GetField(out HasSeenUnlock, "HasSeenUnlock", false);

        LockState = (LockState)iLockState;

        SkillState = (SkillState)iSkillState;
    }
    #endregion

    /// <summary>
    /// Parse current skill out of the Json representation
    /// </summary>
    /// <param name="jsonSkill">Json representation of skill</param>
    /// <returns>Returns an instance of HeroSkill</returns>
    public static HeroSkill ParseSkill(JSONObject jsonSkill)
    {
        var skill = new HeroSkill();

        // Json keys differ from field names here, such as Name, Icon, Description and
        // CastEnergyCosts.
        jsonSkill.GetField(out skill.ID, "ID", 0);

        jsonSkill.GetField(out skill.NameKey, "Name", string.Empty);

        jsonSkill.GetField(out skill.IconName, "Icon", string.Empty);

        jsonSkill.GetField(out skill.DescriptionKey, "Description", string.Empty);

        string skillType;
        jsonSkill.GetField(out skillType, "SkillType", "None");
        // Enum.Parse throws when the text is not a defined SkillType name, so one bad entry stops
        // the whole file parse.
        skill.SkillType = (SkillType)Enum.Parse(typeof(SkillType), skillType);

        string lockState;
        jsonSkill.GetField(out lockState, "LockState", "Locked");
        skill.LockState = (LockState)Enum.Parse(typeof(LockState), lockState);

        jsonSkill.GetField(out skill.UnlockLevel, "UnlockLevel", 0);

        jsonSkill.GetField(out skill.UnlockPrice, "UnlockPrice", 0);

        jsonSkill.GetField(out skill.UnlockTime, "UnlockTime", 0);

        jsonSkill.GetField(out skill.UnlockSkipPrice, "UnlockSkipPrice", 0);

        jsonSkill.GetField(out skill.CastEnergyCost, "CastEnergyCosts", 0);

        jsonSkill.GetField(out skill.CastTime, "CastTime", 0f);

        jsonSkill.GetField(out skill.CooldownTime, "Cooldown", 0f);

        // Parsed from the json but not copied by CloneSkill and not saved.
        jsonSkill.GetField(out skill.IsActiveFullUpgrade, "FullUpgrade", false);

        skill.UpgradeConditions = new List<UpgradeCondition>();
        var fieldConditions = jsonSkill.GetField("Conditions");

        if (fieldConditions != null)
        {
            for (int iCondition = 0; iCondition < fieldConditions.list.Count; iCondition++)
            {
                var condition = UpgradeCondition.ParseCondition(fieldConditions.list[iCondition]);

                // Entries that parse to null are dropped instead of being kept as gaps in the
                // list.
                if (condition != null)
                    skill.UpgradeConditions.Add(condition);
            }
        }

        skill.SkillEffects = new List<SkillEffect>();
        var fieldEffects = jsonSkill.GetField("Effects");

        if (fieldEffects != null)
        {
            for (int iEffect = 0; iEffect < fieldEffects.list.Count; iEffect++)
            {
                var effect = SkillEffect.ParseSkillEffect(fieldEffects.list[iEffect]);

                if (effect != null)
                    skill.SkillEffects.Add(effect);
            }
        }

        //Influence balancing/upgrade view costs
        skill.UnlockTime = (int)Balancing.Instance.CalcTimeOnPrice(skill.UnlockPrice);
        // The order matters here. UnlockTime is recomputed from UnlockPrice, so the json
        // UnlockTime is ignored. The skip price is then based on the new time, and the instant
        // price on the skip price.
        skill.UnlockSkipPrice = Balancing.Instance.CalcSkipPrice(skill.UnlockTime);
        skill.InstantBuyAndUnlockPrice = Balancing.Instance.ConvertGoldToRubies(skill.UnlockPrice) + skill.UnlockSkipPrice;

        return skill;
    }

    /// <summary>
    /// Returns the first castable effect in list order. Passive-only skills return EffectType.None.
    /// </summary>
    public EffectType GetActiveSkillEffectType()
    {
        foreach (var effect in SkillEffects)
        {
            switch (effect.EffectType)
            {
                case EffectType.WildStrike:
                case EffectType.ProtectiveShield:
                case EffectType.LightningStrike:
                    return effect.EffectType;
            }
        }
        return EffectType.None;
    }

    public ArmyUpgradeEffect GetHeroSkillEffects()
    {
        var armyUpgradeEffect = new ArmyUpgradeEffect(false);
        foreach (SkillEffect effect in SkillEffects)
        {
            switch (effect.EffectType)
            {
                case EffectType.MovementBoost:
                    // EffectValue is a percentage, so 15 becomes 0.15. When the same type appears
                    // twice, the later entry overwrites the earlier one instead of adding to it.
                    armyUpgradeEffect.Speed = effect.EffectValue/100f;
                    break;
                case EffectType.DefenseBoost:
                    armyUpgradeEffect.Defense = effect.EffectValue/100f;
                    break;
                case EffectType.AttackBoost:
                    armyUpgradeEffect.Attack = effect.EffectValue/100f;
                    break;
                case EffectType.ArcheryAttackBoost:
                    armyUpgradeEffect.RangeAttackPower = effect.EffectValue/100f;
                    break;
                case EffectType.EnergyReduce:
                    armyUpgradeEffect.EnergyReduce = effect.EffectValue/100f;
                    break;
                case EffectType.WildStrike:
                case EffectType.ProtectiveShield:
                case EffectType.LightningStrike:
                // These types add nothing to army stats and only log a warning.
                case EffectType.ZoomBoost:
                    DebugController.LogWarning("HeroSkill-Effect '" + effect.EffectType + "' not yet implemented!");
                    break;
            }
        }
        return armyUpgradeEffect;
    }
}
