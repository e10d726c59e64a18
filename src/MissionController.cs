using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Controller to manage the player´s missions and track whether they fulfil certain objectives.
/// </summary>
public class MissionController : MonoBehaviour {
	#region events
	/// <summary>
	/// Signaturefor event that is triggered when a mission is completed.
	/// </summary>
	public delegate void OnMissionCompleteHandler(bool wasDailyMission, Mission mission);
	/// <summary>
	/// Event that is triggered when a mission is completed.
	/// </summary>
	public static event OnMissionCompleteHandler OnMissionComplete;

	/// <summary>
	/// Signaturefor event that is triggered when a mission is updated.
	/// </summary>
	public delegate void OnMissionUpdateHandler(Mission mission);
	/// <summary>
	/// Event that is triggered when a mission is updated.
	/// </summary>
	public static event OnMissionUpdateHandler OnMissionUpdate;

	/// <summary>
	/// Signaturefor event that is triggered when a mission is Created.
	/// </summary>
	public delegate void OnMissionCreatedHandler(Mission mission);
	/// <summary>
	/// Event that is triggered when a mission is Created.
	/// </summary>
	public static event OnMissionCreatedHandler OnMissionCreated;

	#endregion

	#region property

	/// <summary>
	/// Singleton instance of this class.
	/// </summary>
	public static MissionController Instance;

	/// <summary>
	/// The missions textfile.
	/// </summary>
	[SerializeField] TextAsset MissionTextAsset;

	/// <summary>
	/// The tutorial missions textfile.
	/// </summary>
	[SerializeField] TextAsset TutorialMissionTextAsset;

	/// <summary>
	/// The daily mission generation time.
	/// </summary>
	DateTime dailyMissionGenerationTime;

	/// <summary>
	/// Serialized so the active mission can be inspected in the editor.
	/// </summary>
	[SerializeField]
	Mission currentMission;

	/// <summary>
	/// Keyed by MissionID; a duplicate id in a text asset makes Add throw during parsing.
	/// </summary>
	Dictionary<string, Mission> possibleMissions = new Dictionary<string, Mission>();
	Dictionary<string, Mission> possibleTutorialMissions = new Dictionary<string, Mission>();
	#endregion

	#region public

	#region count missions
	/// <summary>
	/// Listeners are notified after every matching or non-matching check while a mission exists.
	/// </summary>
	public bool CheckMission(MissionType missionType, MissionTarget missionTarget, int value) {
		if(currentMission != null) {
			bool completed = currentMission.CheckMission(missionType, missionTarget, value);
			if(OnMissionUpdate != null) {
				OnMissionUpdate(currentMission);
			}
			return completed;
		}
		return false;
	}

	public Mission GetCurrentMission() {
		return currentMission;
	}
	#endregion

	#region check and create missions
	public void CheckFinishMission() {
		// The reward flag prevents the same mission paying out twice.
		if(currentMission.IsDone() && !currentMission.IsRewardGiven) {
			Player.Instance.AddReward(new Reward(currentMission.GetRewardType(), currentMission.GetRewardValue()));
			currentMission.IsRewardGiven = true;
			if(OnMissionComplete != null) {
				OnMissionComplete(currentMission.IsDailyMission, currentMission);
			}

			// A new mission is not generated during a non-tutorial battle; it waits for a later
			// check.
			if(!TutorialController.Instance.IsInTutorial && MainUIController.Instance.CurrentGameScreen == GameScreen.Battle) {
				return;
			}
					
			if(currentMission.MissionMode == MissionMode.Generic) {
				GenerateMission();
			}
    }
  }

	/// <summary>
	/// Assumes a current mission exists, as does CheckFinishMission.
	/// </summary>
	public void CheckCurrentMission() {
		if(currentMission.MissionMode == MissionMode.Generic) {
			if(currentMission.IsDone()  ) {
				GenerateMission();
			}
		}
	}
	public void GenerateTutorialMission(int tutorialMissionStep = 1) {
		if(possibleTutorialMissions.Count > 0) {
			List<Mission> missions = possibleTutorialMissions.Values.ToList();
			for(int i = 0; i < missions.Count; i++) {
				// Tutorial missions are found by their id matching the step number as text.
				if(missions[i].MissionID == tutorialMissionStep.ToString()) {
					currentMission = missions[i];
					if(GUIController.Instance != null) {
						GUIController.Instance.ShowMission(true);
					}
					if(OnMissionCreated != null) {
						OnMissionCreated(currentMission);
					}
				}
			}
		}
	}

	/// <summary>
	/// Creates the first mission after tutorial.
	/// </summary>
	public void CreateFirstMissionAfterTutorial() {
		GenerateMission();
	}
	#endregion
	#endregion

	#region MonoBehaviour

	#region awake
	private void Awake() {
		Instance = this;

		// Missions are parsed in Awake so they exist before any saved progress is loaded.
		ParseMissions();
	}
	#endregion

	#region onEnable/Onisable
	void OnEnable() {
		SwarmGroupController.OnNewSwarmGroupMoveOrder += OnNewSwarmGroupMoveOrder;
		SwarmGroupController.OnPlayerKilled += OnPlayerKilled;
		SwarmGroupController.OnGroupSplitStarted += OnGroupSplitStarted;
		SwarmGroupController.OnShowHideGroup += OnShowHideGroup;

		SwarmGroupController.OnRangeAttackFired += OnRangeAttackFired;
		SwarmGroupController.OnRangeAttackInitialized += OnRangeAttackInitialized;


		GUIController.OnGamePanelOpenClose += OnGamePanelOpenClose;
	}

	void OnDisable() {
		SwarmGroupController.OnNewSwarmGroupMoveOrder -= OnNewSwarmGroupMoveOrder;
		SwarmGroupController.OnPlayerKilled -= OnPlayerKilled;
		SwarmGroupController.OnGroupSplitStarted -= OnGroupSplitStarted;
		SwarmGroupController.OnShowHideGroup -= OnShowHideGroup;

		SwarmGroupController.OnRangeAttackFired -= OnRangeAttackFired;
		SwarmGroupController.OnRangeAttackInitialized -= OnRangeAttackInitialized;
		GUIController.OnGamePanelOpenClose -= OnGamePanelOpenClose;
	}
	#endregion

	private void OnGamePanelOpenClose(bool isAnyGamepanelOpen) {
		if(isAnyGamepanelOpen) {
			GUIController.Instance.ShowMission(false);
		}
		else {
			// Only an unfinished mission is shown again once all panels close.
			if(currentMission != null && !currentMission.IsDone()) {
				GUIController.Instance.ShowMission(true);
				if(OnMissionCreated != null) {
					OnMissionCreated(currentMission);
				}
			}
		}
	}
	#endregion

	#region MissionTracking events
	private void OnRangeAttackInitialized(int swarmID, bool isMine, bool isPlayerGroup) {
		if(isMine && isPlayerGroup) {
			CheckMission(MissionType.Controls, MissionTarget.RangeInit, 1);
		}
	}
	private void OnRangeAttackFired(Vector3 origin, int grouID, bool isMine, bool isPlayerGroup) {
		if(isMine && isPlayerGroup) {
			CheckMission(MissionType.Controls, MissionTarget.RangeFire, 1);
		}
	}

	private void OnGroupSplitStarted(int groupId) {
		// The split group id is compared with the local Photon player id.
		if(groupId == PhotonNetwork.player.ID) {
			CheckMission(MissionType.Controls, MissionTarget.Split, 1);
		}
	}

	private void OnShowHideGroup(int groupID, bool isMine, bool isPlayerGroup, bool isHidden) {
		if(isMine && isPlayerGroup && isHidden) {
			CheckMission(MissionType.Hide, MissionTarget.Tree, 1);
		}
	}

	private void OnPlayerKilled(int victimId, int killerId, bool victimWasPlayer) {
		// Only a death caused by the local player, other than his own, counts as a kill.
		if(killerId == PhotonNetwork.player.ID && victimId != PhotonNetwork.player.ID) {
			CheckMission(MissionType.Kill, MissionTarget.Army, 1);
		}
	}

	private void OnNewSwarmGroupMoveOrder(int ownerId, Vector3 targetPoint) {
		if(ownerId == PhotonNetwork.player.ID) {
			// Only move missions are finished here; other mission types are paid out elsewhere.
			if(CheckMission(MissionType.Controls, MissionTarget.Move, 1)) {
				CheckFinishMission();
			}
		}
	}
	#endregion

	#region private

	/// <summary>
	/// Gets the number of hours since the last daily mission start. Is negative, if last saved time is in the future.
	/// </summary>
	/// <returns>The hours since the last daily mission start.</returns>
	private double GetHoursSinceLastDailyMissionStart() {
		// An unset time counts as infinitely long ago, so the first mission is always daily.
		if(dailyMissionGenerationTime.Equals(default(DateTime))) {
			return Double.PositiveInfinity;
		}

		DateTime currentTime;
		// Server time is preferred so changing the device clock does not unlock daily missions.
		if(TimeController.Instance != null && TimeController.Instance.ServerTimeIsAvailable) {
			currentTime = TimeController.Instance.CurrentServerUTCTime;
		}
		else {
			currentTime = DateTime.UtcNow;
		}
		return (currentTime - dailyMissionGenerationTime).TotalHours;
	}

	/// <summary>
	/// Generates the mission.
	/// </summary>
	private void GenerateMission() {
		if(TutorialController.Instance != null && TutorialController.Instance.IsInTutorial) {
			return;
		}

		if(possibleMissions.Count > 0) {
			List<Mission> missions = possibleMissions.Values.ToList();
			int missionIndex = UnityEngine.Random.Range(0, missions.Count);
			Mission newMission = missions[missionIndex];
			// At most one step avoids repeating the previous mission; with one mission it repeats
			// anyway.
			if(currentMission != null && currentMission.MissionID == newMission.MissionID) {
				missionIndex = (missionIndex + 1) % missions.Count;
				newMission = missions[missionIndex];
			}

			currentMission = newMission;
			// Clears progress left on the shared instance from an earlier use.
			currentMission.ResetProgress();


			// The daily timestamp is only moved forward when a daily mission is granted.
			bool isDailyMission = dailyMissionGenerationTime.Equals(default(DateTime)) || CanCreateNewDailyMission();
			if(isDailyMission) {
				if(TimeController.Instance != null && TimeController.Instance.ServerTimeIsAvailable) {
					dailyMissionGenerationTime = TimeController.Instance.CurrentServerUTCTime;
				}
				else {
					dailyMissionGenerationTime = DateTime.UtcNow;
				}
			}
			currentMission.IsDailyMission = isDailyMission;
		}
	}

	/// <summary>
	/// Parses the missions json textfile.
	/// </summary>
	private void ParseMissions() {
		// Parsing replaces the shared mission objects, which also resets all progress.
		JSONObject parsedMissionsJson = new JSONObject(MissionTextAsset.text, -2, false, false);

		possibleMissions.Clear();
		for(int i = 0; i < parsedMissionsJson.list.Count; i++) {
			Mission mission = Mission.ParseMission(parsedMissionsJson.list[i]);

			if(mission != null) {
				possibleMissions.Add(mission.MissionID, mission);
			}
		}

		JSONObject parsedTutorialMissionsJson = new JSONObject(TutorialMissionTextAsset.text, -2, false, false);
		possibleTutorialMissions.Clear();
		for(int i = 0; i < parsedTutorialMissionsJson.list.Count; i++) {
			Mission mission = Mission.ParseMission(parsedTutorialMissionsJson.list[i]);

			if(mission != null) {
				possibleTutorialMissions.Add(mission.MissionID, mission);
			}
		}
	}

	/// <summary>
	/// Determines whether a new daily mission may be created. (Is the case when 24 hours or more passed since last generation. Is also true, if the server time moves more than two days into the past, when a mission was generated, to stop the player cheating invalid rewards by turning back his system time).
	/// </summary>
	/// <returns><c>true</c> if this instance can create new daily mission; otherwise, <c>false</c>.</returns>
	private bool CanCreateNewDailyMission() {
		double hoursSinceLastDailyMissionStart = GetHoursSinceLastDailyMissionStart();
		// e.g. 24 hours later allows a new daily mission; a stored time more than 48 hours in the
		// future also allows it.
		return  hoursSinceLastDailyMissionStart >= 24 || hoursSinceLastDailyMissionStart <= -48;  
	}
	#endregion

	#region Save & Load
	/// <summary>
	/// Loads the selected missions from saved data.
	/// </summary>
	/// <param name="jsonMissionData">JSON mission data.</param>
	public void LoadValues(JSONObject jsonMissionData) {
		JSONObject savedMissions = jsonMissionData;
		// Without JSON the mission is read from PlayerPrefs; an empty entry produces a new
		// mission.
		if(jsonMissionData == null) {
			string missionString = PlayerPrefs.GetString("Mission", string.Empty);
			if(string.IsNullOrEmpty(missionString)) {
				GenerateMission();
				return;
			}
			savedMissions = new JSONObject(missionString, -2, false, false);
		}

		int timeStampSerialized;
		savedMissions.GetField(out timeStampSerialized, "time", -1);
		// A missing time field means nothing was saved yet.
		bool hasMissions = timeStampSerialized > -1;

		if(hasMissions) {
			dailyMissionGenerationTime = Helpers.TimeFromUnixTimestamp(timeStampSerialized);
		}

		// A due daily mission replaces any saved one.
		if(!hasMissions || CanCreateNewDailyMission()) {
			GenerateMission();
		}
		else {
			JSONObject mission = savedMissions.GetField("mission");
			if(mission != null) {
				string id;
				mission.GetField(out id, "id", string.Empty);

				// A saved id no longer in the mission list is replaced by a new mission.
				if(possibleMissions.ContainsKey(id)) {
					currentMission = possibleMissions[id];
					currentMission.Load(mission);
				}
				else {
					GenerateMission();
				}
			}
			else {
				GenerateMission();
			}
		}
	}

	/// <summary>
	/// Saves the selected missions in prefs.
	/// </summary>
	public JSONObject SaveValues() {
		JSONObject missionJson = new JSONObject(JSONObject.Type.OBJECT);
		// An unset time is also written as a timestamp, so a later load treats it as saved.
		missionJson.AddField("time", Helpers.UnixTimestampFromDateTime(dailyMissionGenerationTime));
		if(currentMission == null) {
			// No mission is stored as an empty string rather than an object.
			missionJson.AddField("mission", string.Empty);
		}
		else {
			missionJson.AddField("mission", currentMission.Save());
		}

		string missions = missionJson.ToString();
		PlayerPrefs.SetString("Mission", missions);

		return missionJson;
	}

	/// <summary>
	/// Aborts the current mission.
	/// </summary>
	public void AbortCurrentMission() {
		currentMission = null;
		// Reparsing drops all progress held in the mission objects.
		ParseMissions();
		if(GUIController.Instance != null) {
			GUIController.Instance.ShowMission(false);
		}
	}
	#endregion
}
