/*
 * Defines the abstract upgrade model: the UpgradeState values, unlock conditions parsed from JSON,
 * and an Upgrade base class. Concrete subclasses supply pricing, state changes and save/load,
 * while the base holds shared identity data and the sub-upgrade list. UpgradeCondition is checked
 * against a nation and hero, falling back to the current player's when none are passed.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public enum UpgradeState
{
    Locked,
    Upgrading,
    Open,
    Done,
    Finished
}

#region UpgradeConditionClasses

[System.Serializable]
public class UpgradeCondition
{
    public int ConditionValue;
    public UpgradeConditonType ConditionType;

    /// <summary>
    /// Defaults the nation to the player's current nation and the hero to that nation's current
    /// hero, so callers may pass neither. HeroLevel and NationLevel pass when the level is at least
    /// ConditionValue, so level 4 against 5 fails. Skill asks whether any of the nation's heroes
    /// unlocked that skill ID. Upgrade and any unlisted type return false.
    /// </summary>
    public bool CheckCondition(Nation nation = null, Hero hero = null)
    {
        if (nation == null)
        {
            nation = Player.Instance.CurrentNation;

        }

        if (hero == null)
        {
            hero = nation.GetCurrentHero();
        }

        switch (ConditionType)
        {
            case UpgradeConditonType.HeroLevel:
                return hero.Level >= ConditionValue;
            case UpgradeConditonType.NationLevel:
                return nation.Level >= ConditionValue;
            case UpgradeConditonType.Upgrade:
                break;
            case UpgradeConditonType.Skill:
                return nation.HasAnyHeroUnlockedSkill(ConditionValue);
        }
        return false;
    }

    public static UpgradeCondition ParseCondition(JSONObject jsonCondition)
    {
        UpgradeCondition condition = new UpgradeCondition();
        string type;
        // A missing Type falls back to the name "None" and a missing Value defaults to 0;
        // Enum.Parse throws for any name not in UpgradeConditonType.
        jsonCondition.GetField(out type, "Type", "None");
        condition.ConditionType = (UpgradeConditonType)System.Enum.Parse(typeof(UpgradeConditonType), type);
        jsonCondition.GetField(out condition.ConditionValue, "Value", 0);
    
        return condition;

    }
}

#endregion 


public abstract class Upgrade
{
    #region Member-Variables
        
       protected int id;
       protected int unlockLevel;

       protected bool isNew;
       protected bool hasSeenUnlock;

       protected string icon;
       protected string title;
       protected string description;
           
       /// <summary>
       /// This field has the same name as the enum type, which is why GetSubUpgradesDoneCount
       /// writes global::UpgradeState to reach the enum.
       /// </summary>
       protected UpgradeState UpgradeState;

       protected List<UpgradeCondition> UpgradeConditions = new List<UpgradeCondition>();
       protected List<SubUpgrade> subUpgrades = new List<SubUpgrade>();
           

    #endregion Member-Variables
       
    #region Properties
       public int ID
       {
           get { return id; }
           protected set { id = value; }
       }
   
       public int UnlockLevel
       {
           get { return unlockLevel; }
           protected set { unlockLevel = value; }
       }
   
       /// <summary>
       /// IsNew and HasSeenUnlock have public setters, and GuiUpgradeSelector sets HasSeenUnlock
       /// once the unlock has been shown.
       /// </summary>
       public bool IsNew
       {
           get { return isNew; }
           set { isNew = value; }
       }
   
       public bool HasSeenUnlock
       {
           get { return hasSeenUnlock; }
           set { hasSeenUnlock = value; }
       }
   
       public string Icon
       {
           get { return icon; }
           protected set { icon = value; }
       }
   
       public string Title
       {
           get { return title; }
           protected set { title = value; }
       }
   
       public string Description
       {
           get { return description; }
           protected set { description = value; }
       }
  
    #endregion

    #region Methods
           
    public abstract int GetID();
    public abstract int GetUpgradeDuration();
    public abstract int GetUpgradePrice();
    public abstract int GetUpgradeSkipPrice();
    public abstract int GetInstantUpgradeSkipPrice();
    public abstract SubUpgrade GetNextSubUpgrade(int offset = 0);

    public abstract UpgradeState GetState();
    public abstract bool AllSubUpgradesDone();

    public abstract bool CanUpgrade();
    public abstract void StartUpgrade();
    public abstract void FinishUpgrade();

    public abstract void LoadUpgrade(JSONObject jsonObject);
    public abstract JSONObject SaveUpgrade();

    protected abstract void SetUpgradeState(UpgradeState newUpgradeState);
    public abstract string GetFormatedUpgradeDuration();

    /// <summary>
    /// Counts only sub-upgrades in state Done, not Finished. Any exception is logged with the
    /// upgrade ID and reported as 0, so callers still get a number.
    /// </summary>
    public int GetSubUpgradesDoneCount()
    {
        try
        {
            return subUpgrades.Count(upgrade => upgrade.UpgradeState == global::UpgradeState.Done);
        }
        catch (System.Exception e)
        {
            Debug.LogWarning("Error while getting SubUpgradeDoneCount for Upgrade " + ID + ": " + e);
            return 0;
        }
    }

    /// <summary>
    /// Counts all sub-upgrades, done or not, and forms the total in the "done / total" caption.
    /// </summary>
    public int GetSubUpgradeCount()
    {
        return subUpgrades.Count;
    }

    #endregion

}
