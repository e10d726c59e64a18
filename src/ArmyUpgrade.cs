/*
 * Tracks one army upgrade as an ordered list of sub-upgrades that are worked through in list
 * order, each going Open, then Upgrading, then Done. The price, skip-price and duration getters
 * all read from whichever sub-upgrade is current. StartUpgrade and FinishUpgrade move that
 * sub-upgrade forward, and UpdateUnlockState opens the upgrade once the player level is high
 * enough. ParseArmyUpgrade builds the upgrade from definition data, while SaveUpgrade and
 * LoadUpgrade store and restore only the states and flags. Two static events tell any listener
 * when an upgrade finishes a step or unlocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ArmyUpgrade : Upgrade {

	public delegate void OnArmyUpgradeChangedHandler(ArmyUpgrade upgrade);
	/// <summary>
	/// Static, so one subscription receives changes from every ArmyUpgrade instance; raised at the
	/// end of FinishUpgrade.
	/// </summary>
	public static event OnArmyUpgradeChangedHandler OnArmyUpgradeValueChanged;

	public delegate void OnArmyUpgradeUnlockedHandler(int upgradeID);
	public static event OnArmyUpgradeUnlockedHandler OnArmyUpgradeUnlocked;

	private ArmyUpgradeCategory upgradeCategory;
	public ArmyUpgradeCategory UpgradeCategory {
		get { return upgradeCategory; }
		private set { upgradeCategory = value; }
	}

	public override int GetID() {
		return ID;
	}

	/// <summary>
	/// Returns the first sub-upgrade in list order that is Open or Upgrading. When none is, it
	/// returns the last one, so once every step is Done the price and duration getters report the
	/// final step's values rather than zero.
	/// </summary>
	public SubUpgrade GetCurrentSubUpgrade() {
		foreach(SubUpgrade su in subUpgrades) {
			if (su.UpgradeState == UpgradeState.Open || su.UpgradeState == UpgradeState.Upgrading) {
				return su;
			}
		}
		return subUpgrades.Last();
	}

	public List<SubUpgrade> GetSubUpgradeList() {
		return subUpgrades;
	}

	public override int GetUpgradePrice() {
		SubUpgrade currentSubUpgrade = GetCurrentSubUpgrade();
		if (currentSubUpgrade != null) {
			return currentSubUpgrade.Price;
		}
		return 0;
	}

    public override int GetInstantUpgradeSkipPrice()
    {
        SubUpgrade currentSubUpgrade = GetCurrentSubUpgrade();
        if (currentSubUpgrade != null)
        {
            return currentSubUpgrade.InstantSkipPrice;
        }
        return 0;
    }

    public override int GetUpgradeSkipPrice() {
		SubUpgrade currentSubUpgrade = GetCurrentSubUpgrade();
		if (currentSubUpgrade != null) {
			return currentSubUpgrade.SkipPrice;
		}
		return 0;
	}

	public override int GetUpgradeDuration() {
		SubUpgrade currentSubUpgrade = GetCurrentSubUpgrade();
		if (currentSubUpgrade != null) {
			return currentSubUpgrade.UpgradeTime;
		}
		return 0;
	}

	/// <summary>
	/// The offset counts only Open entries, so Upgrading and Done ones are skipped. With states
	/// [Done, Open, Upgrading, Open], offset 0 gives index 1 and offset 1 gives index 3; an offset
	/// past the last Open entry gives null.
	/// </summary>
	public override SubUpgrade GetNextSubUpgrade(int offset = 0) {
		int skipOffset = 0;
		foreach (SubUpgrade su in subUpgrades)
		{
			if (su.UpgradeState == UpgradeState.Open)
			{
				if (offset == skipOffset)
				{
					return su;
				}
				skipOffset++;
			}
		}

		return null;
	}

	/// <summary>
	/// Returns the Done entry that comes last in list order, or null when no sub-upgrade is Done
	/// yet.
	/// </summary>
	public SubUpgrade GetLastDoneSubUpgrade() {
		SubUpgrade lastSubUpgrade = null;
		foreach(SubUpgrade su in subUpgrades) {
            if (su.UpgradeState == UpgradeState.Done) {
				lastSubUpgrade = su;
			}
        }
		return lastSubUpgrade;
	}

	public override UpgradeState GetState() {
		return UpgradeState;
	}

	/// <summary>
	/// The conditions are combined with a non-short-circuit AND, so every condition is checked even
	/// after one fails. An empty condition list yields true.
	/// </summary>
	public override bool CanUpgrade() {
		bool canUpgrade = true;
		foreach(UpgradeCondition condition in UpgradeConditions) {
			canUpgrade &= condition.CheckCondition(null, null);
		}
		return canUpgrade;
	}

	public override void StartUpgrade() {
		UpgradeState = UpgradeState.Upgrading;
		SubUpgrade currentSubUpgrade = GetCurrentSubUpgrade();
		if(currentSubUpgrade != null) {
			currentSubUpgrade.UpgradeState = UpgradeState.Upgrading;
			DebugController.Log("Starting SubUpgrade(" + currentSubUpgrade.ID + ") of Upgrade(" + ID + ")");
		} else {
			DebugController.LogError("Unable to start Upgrade(" + ID + "), no SubUpgrade available!");
		}
	}

	/// <summary>
	/// Marks the current step Done, then sets the whole upgrade back to Open so the next step can
	/// start, or to Done when no step remains.
	/// </summary>
	public override void FinishUpgrade() {
		SubUpgrade currentSubUpgrade = GetCurrentSubUpgrade();
		currentSubUpgrade.UpgradeState = UpgradeState.Done;
        
        if(AllSubUpgradesDone())
			UpgradeState = UpgradeState.Done;
		else
			UpgradeState = UpgradeState.Open;
		
		if (OnArmyUpgradeValueChanged != null)
			OnArmyUpgradeValueChanged(this);
	}

	public override bool AllSubUpgradesDone() {
		return subUpgrades.All(subUpgrade => subUpgrade.UpgradeState == UpgradeState.Done);
	}

	/// <summary>
	/// Runs only while the upgrade is Locked. For example, with UnlockLevel 5, level 4 does nothing
	/// and level 5 opens it.
	/// </summary>
	public void UpdateUnlockState(int level) {
		if (UpgradeState == UpgradeState.Locked && level >= UnlockLevel) {
			UpgradeState = UpgradeState.Open;
			IsNew = true;
			hasSeenUnlock = false;

			// The event fires before the loop below, so listeners still see the sub-upgrades as
			// Locked.
			if (OnArmyUpgradeUnlocked != null) {
				OnArmyUpgradeUnlocked(id);
			}

			foreach (SubUpgrade su in subUpgrades) {
				if (su.UpgradeState == UpgradeState.Locked) {
					su.UpgradeState = UpgradeState.Open;
				}
			}
		}
	}

	/// <summary>
	/// Locks everything and then rechecks the unlock against the current nation level, so an
	/// upgrade whose level is already reached comes back Open in the same call.
	/// </summary>
	public void Reset() {
		UpgradeState = UpgradeState.Locked;
		foreach(SubUpgrade su in subUpgrades) {
			su.UpgradeState = UpgradeState.Locked;
		}

		if (Player.Instance != null && Player.Instance.CurrentNation != null) {
			UpdateUnlockState(Player.Instance.CurrentNation.Level);
		}
	}

	/// <summary>
	/// Sums the effects of Done sub-upgrades only, and returns the empty effect while the upgrade
	/// is Locked.
	/// </summary>
	public ArmyUpgradeEffect GetActiveUpgradeEffects() {
		ArmyUpgradeEffect aue = new ArmyUpgradeEffect(false);
		if (GetState() == UpgradeState.Locked)
			return aue;
		
		foreach (SubUpgrade su in subUpgrades) {
			if(su.UpgradeState == UpgradeState.Done) {
				aue.Add(su.GetUpgradeEffects());
			}
		}

		return aue;
	}

	/// <summary>
	/// Subtracting two Now readings leaves a span of the duration. For example, 3725 seconds is
	/// formatted as "01:02:05".
	/// </summary>
	public override string GetFormatedUpgradeDuration() {
		System.TimeSpan t = System.DateTime.Now.AddSeconds(GetUpgradeDuration()) - System.DateTime.Now;
		return t.Hours.ToString("D2") + ":" + t.Minutes.ToString("D2") + ":" + t.Seconds.ToString("D2");
	}

	public override void LoadUpgrade(JSONObject jsonUpgrade) {
		JSONObject upgradeState = jsonUpgrade.GetField("UpgradeState");
		if(upgradeState != null) {
			UpgradeState = (UpgradeState) Enum.Parse(typeof(UpgradeState), upgradeState.str);
		} else {
			DebugController.LogWarning("Unable to set UpgradeState, no Field 'UpgradeState' found!");
		}
		JSONObject subUpgradeList = jsonUpgrade.GetField("SubUpgrades");
		if (subUpgradeList != null) {

			// IsNew and HasSeenUnlock are read only when a SubUpgrades field exists, while
			// UpgradeState above is applied either way.
			jsonUpgrade.GetField(out isNew, "IsNew", false);
			jsonUpgrade.GetField(out hasSeenUnlock, "HasSeenUnlock", false);

			foreach (JSONObject subUpgradeData in subUpgradeList.list) {
				int subUpgradeID;
				subUpgradeData.GetField(out subUpgradeID, "Id", -1);
				// Entries without an Id or an UpgradeState are skipped, leaving that sub-upgrade
				// in its current state. Enum.Parse throws when the stored name is not an
				// UpgradeState member.
				if (subUpgradeID == -1) {
					DebugController.LogWarning("Unable get Id of SubUpgrade, no Field 'Id'");
					continue;
				}

				if (!subUpgradeData.HasField("UpgradeState")) {
					DebugController.LogWarning("Unable get UpgradeState of SubUpgrade, no Field 'UpgradeState'");
					continue;
				}

				UpgradeState subUpgradeState = (UpgradeState)Enum.Parse(typeof(UpgradeState), subUpgradeData.GetField("UpgradeState").str);
				UpdateSubUpgradeState(subUpgradeID, subUpgradeState);
			}
		} else {
			DebugController.LogWarning("Unable to LoadUpgrade, no Field 'SubUpgrades' found!");
			return;
		}
	}

	/// <summary>
	/// Matches by ID, so IDs that are not in the list are ignored.
	/// </summary>
	private void UpdateSubUpgradeState(int subUpgradeId, UpgradeState newUpgradeState) {
		foreach (SubUpgrade su in subUpgrades) {
			if(su.ID == subUpgradeId) {
				su.UpgradeState = newUpgradeState;
			}
		}
	}

	/// <summary>
	/// Writes the keys that LoadUpgrade reads: Id, IsNew, HasSeenUnlock, UpgradeState, and
	/// SubUpgrades as Id and state pairs.
	/// </summary>
	public override JSONObject SaveUpgrade() {
		JSONObject armyUpgradeJsonObject = new JSONObject(JSONObject.Type.OBJECT);
		armyUpgradeJsonObject.AddField("Id", ID);
		armyUpgradeJsonObject.AddField("IsNew", IsNew);
		armyUpgradeJsonObject.AddField("HasSeenUnlock", HasSeenUnlock);
		armyUpgradeJsonObject.AddField("UpgradeState", UpgradeState.ToString());
		JSONObject subUpgradeList = new JSONObject(JSONObject.Type.ARRAY);
		foreach (SubUpgrade su in subUpgrades) {
			JSONObject su_jo = new JSONObject(JSONObject.Type.OBJECT);
			su_jo.AddField("Id", su.ID);
			su_jo.AddField("UpgradeState", su.UpgradeState.ToString());
			subUpgradeList.Add(su_jo);
		}
		armyUpgradeJsonObject.AddField("SubUpgrades", subUpgradeList);
		return armyUpgradeJsonObject;
	}

	#region AddOnUpgradeAction methods

	protected override void SetUpgradeState(UpgradeState newUpgradeState) {
		UpgradeState = newUpgradeState;
	}

	#endregion

	/// <summary>
	/// Reads the definition format (ID, Type, State, UnlockLevel, Conditions, SubUpgrades), which
	/// differs from the save format. A missing Type or State leaves an empty string, and Enum.Parse
	/// throws an ArgumentException on it.
	/// </summary>
	public static ArmyUpgrade ParseArmyUpgrade(JSONObject jsonUpgrade) {
		ArmyUpgrade au = new ArmyUpgrade();
		jsonUpgrade.GetField(out au.id, "ID", 0);
		jsonUpgrade.GetField(out au.title, "Title", string.Empty);
		jsonUpgrade.GetField(out au.description, "Description", string.Empty);
		jsonUpgrade.GetField(out au.icon, "Icon", string.Empty);
		string upgradeType;
		jsonUpgrade.GetField(out upgradeType, "Type", string.Empty);
		au.upgradeCategory = (ArmyUpgradeCategory)Enum.Parse(typeof(ArmyUpgradeCategory), upgradeType);
		string upgradeState;
		jsonUpgrade.GetField(out upgradeState, "State", string.Empty);
		au.UpgradeState = (UpgradeState)Enum.Parse(typeof(UpgradeState), upgradeState);
		jsonUpgrade.GetField(out au.unlockLevel, "UnlockLevel", 0);
		JSONObject conditions = jsonUpgrade.GetField("Conditions");
		if (conditions != null) {
			for (int cCount = 0; cCount < conditions.list.Count; cCount++) {
				// Conditions that ParseCondition returns as null are dropped.
				UpgradeCondition uc = UpgradeCondition.ParseCondition(conditions.list[cCount]);
				if (uc != null)
					au.UpgradeConditions.Add(uc);
			}
		}
		JSONObject subUpgrades = jsonUpgrade.GetField("SubUpgrades");
		if (subUpgrades != null) {
			for (int cCount = 0; cCount < subUpgrades.list.Count; cCount++) {
				// Sub-upgrades are listed as bare numeric IDs and resolved through
				// UpgradeController. The list order is kept, and GetCurrentSubUpgrade relies on
				// that order to decide which step comes next.
				int subUpgradeID = (int)subUpgrades.list[cCount].n;
				au.subUpgrades.Add(UpgradeController.Instance.GetSubUpgradeByID(subUpgradeID));
			}
		}
		return au;
	}
}
