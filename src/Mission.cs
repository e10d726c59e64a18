using UnityEngine;
using System;

/// <summary>
/// Represents a mission that the players can fulfil to gain rewards.
/// </summary>
[Serializable]
public class Mission {
	public string MissionID;
	public string DescriptionKey;
	public MissionType MissionType;
	public MissionTarget MissionTarget;
	public int TargetValue;
	public int CurrentValue;
	private bool isDone;
	public bool IsDailyMission;
	public bool IsRewardGiven;
	public int RewardValue;
	public MissionMode MissionMode;

	/// <summary>
	/// Checks the mission.
	/// </summary>
	/// <returns><c>true</c>, if mission was checked, <c>false</c> otherwise.</returns>
	public bool CheckMission(MissionType type, MissionTarget target, int value) {
		// Only progress for the matching type and target counts.
		if(MissionType != type || MissionTarget != target) {
			return false;
		}

		// Progress is capped at the target, and negative values cannot drop below zero.
		CurrentValue = Mathf.Clamp(CurrentValue + value, 0, TargetValue);

		// Once done, isDone stays true until ResetProgress.
		if(CurrentValue >= TargetValue) {
			isDone = true;
			return true;
		}

		return false;
	}

	public bool IsDone() {
		return isDone;
	}

	/// <summary>
	/// Gets the reward value. Daily missions give a tenth of the reward value.
	/// </summary>
	/// <returns>The reward value.</returns>
	public int GetRewardValue() {
		if(IsDailyMission) {
			// Integer division truncates, e.g. a reward of 25 gives 2 rubies, and anything under
			// 10 gives 0.
			return RewardValue / 10;
		}
		return RewardValue;
	}

	/// <summary>
	/// Gets the reward type. Daily missions use rubies instead of gold.
	/// </summary>
	/// <returns>The reward type.</returns>
	public RewardType GetRewardType() {
		if(IsDailyMission) {
			return RewardType.Rubies;
		}
		return RewardType.Gold;
	}

	/// <summary>
	/// Gives the reward to player.
	/// </summary>
	public void GiveRewardToPlayer() {
		Player.Instance.AddReward(new Reward(GetRewardType(), GetRewardValue()));
	}



	#region Save
	/// <summary>
	/// Save this instance to JSON object.
	/// </summary>
	public JSONObject Save() {
		// Only the id, progress and reward state are saved; the definition is looked up again on
		// load by id.
		JSONObject missionJson = new JSONObject(JSONObject.Type.OBJECT);

		missionJson.AddField("id", MissionID);
		missionJson.AddField("done", isDone);
		missionJson.AddField("rewarded", IsRewardGiven);
		missionJson.AddField("daily", IsDailyMission);
		missionJson.AddField("value", CurrentValue);

		return missionJson;
	}

	/// <summary>
	/// Load from the specified JSON object.
	/// </summary>
	/// <param name="jsonMission">JSON mission.</param>
	public void Load(JSONObject jsonMission) {
		jsonMission.GetField(out IsDailyMission, "daily", false);
		jsonMission.GetField(out isDone, "done", false);
		jsonMission.GetField(out IsRewardGiven, "rewarded", false);
		jsonMission.GetField(out CurrentValue, "value", 0);
	}
	#endregion

	/// <summary>
	/// Parses the mission.
	/// </summary>
	/// <returns>The mission.</returns>
	/// <param name="jsonMission">JSON mission.</param>
	public static Mission ParseMission(JSONObject jsonMission) {
		Mission mission = new Mission();

		string id;
		jsonMission.GetField(out id, "id", string.Empty);
		// Each required field that is missing makes the whole mission invalid, so it is skipped
		// instead of partly filled.
		if(string.IsNullOrEmpty(id)) {
			return null;
		}
		mission.MissionID = id;

		string desc;
		jsonMission.GetField(out desc, "desc", string.Empty);
		if(string.IsNullOrEmpty(desc)) {
			return null;
		}
		mission.DescriptionKey = desc;

		int type;
		// -1 is the missing-field marker, so it cannot be used as a valid type, target, value,
		// reward or mode.
		jsonMission.GetField(out type, "type", -1);
		if(type == -1) {
			return null;
		}
		mission.MissionType = (MissionType)type;

		int target;
		jsonMission.GetField(out target, "target", -1);
		if(target == -1) {
			return null;
		}
		mission.MissionTarget = (MissionTarget)target;

		int value;
		jsonMission.GetField(out value, "value", -1);
		if(value == -1) {
			return null;
		}
		mission.TargetValue = value;

		int reward;
		jsonMission.GetField(out reward, "reward", -1);
		if(reward == -1) {
			return null;
		}
		mission.RewardValue = reward;

		int mode;
		jsonMission.GetField(out mode, "mode", -1);
		if(mode == -1) {
			return null;
		}
		mission.MissionMode = (MissionMode)mode;

		mission.IsRewardGiven = false;

		return mission;
	}

	/// <summary>
	/// Mission objects are shared dictionary entries, so reuse must clear progress and reward
	/// state.
	/// </summary>
	public void ResetProgress() {
		CurrentValue = 0;
		isDone = false;
		IsRewardGiven = false;
	}
}
