using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Controls the player's group size and will refill the player's legions.
/// </summary>
public class LegionController : MonoBehaviour {
	#region static values
	/// <summary>
	/// One legion is recruited per 30-minute interval; the notification delay and the debug helpers
	/// are derived from this value.
	/// </summary>
	private const int LegionRecrutingTimeInMinutes = 30;
	#endregion



	#region events
	/// <summary>
	/// Signature of event that is triggered when the amount legions, the player has, changes.
	/// </summary>
	public delegate void OnPlayerLegionStrengthChangedHandler(int legions, int legionLimit);
	/// <summary>
	/// This event is triggered when the player's legion strength changes.
	/// </summary>
	public static event OnPlayerLegionStrengthChangedHandler OnPlayerLegionStrengthChanged;

	/// <summary>
	/// Signature of event that is triggered when the timer that recover a next new Legion has changed.
	/// </summary>
	public delegate void OnNextLegionRecrutedTimerChangedHandler(TimeSpan timeLeft);
	/// <summary>
	/// This event is triggered when the timer that recover a next new Legion has changed.
	/// </summary>
	public static event OnNextLegionRecrutedTimerChangedHandler OnNextLegionRecrutedTimerChanged;
	#endregion



	#region singleton
	/// <summary>
	/// Static instance to get access to this class.
	/// </summary>
	public static LegionController Instance;

	/// <summary>
	/// Init this class.
	/// </summary>
	private void Awake() {
		// The last instance to wake wins; other classes reach this controller only through
		// Instance.
		Instance = this;
	}
	#endregion



	#region event subscription
	/// <summary>
	/// Subscriptions are paired with OnDisable so a disabled controller receives no save-load or
	/// purchase callbacks.
	/// </summary>
	private void OnEnable() {
		SaveController.OnSaveGameLoaded += OnSaveGameLoaded;
		IABController.OnInappItemPurchased += OnInappItemPurchased;
	}

	private void OnDisable() {
		SaveController.OnSaveGameLoaded -= OnSaveGameLoaded;
		IABController.OnInappItemPurchased -= OnInappItemPurchased;
	}
	#endregion



	#region variables
	[SerializeField]
	int rubiesToLegion = 5;

	[SerializeField]
	int goldToLegion = 50;

	#region LvlRequirements
	[SerializeField]
	int requiredLevelTwoLegion = 5;

	[SerializeField]
	int requiredLevelThreeLegion = 8;
	#endregion

	/// <summary>
	/// Timestamp until the player has the infinite legion LegionLimits. (if it is activated)
	/// </summary>
	private DateTime infiniteLegionEnd;

	/// <summary>
	/// The id of the last local notification.
	/// </summary>
	private int lastNotificationID = -1;

	/// <summary>
	/// The count of legions the player's SwarmGroup is made of.
	/// </summary>
	private int legions = 5;
	/// <summary>
	/// The count of legions the player's SwarmGroup is made of.
	/// </summary>
	public int Legions {
		get { return legions; }
		// While infinite legions are active the value can only grow, so a removal cannot lower the
		// stored count; outside that period any value is accepted, including ones above the limit.
		private set {
			if(!InfiniteLegionsActive()) {
				// if we are not a ShinobiPass user, we can set the value as it is, no other restrictions exist
				legions = value;
			}
			else if(value > legions) {
				// if we are a ShinobiPass user, we can only increase the value above the LegionLimit as long as we are ShinobiPass user
				legions = value;
			}

			// The event passes the requested value, not the stored one, so while infinite legions
			// are active a listener may be told of a decrease that was ignored.
			if(OnPlayerLegionStrengthChanged != null) {
				OnPlayerLegionStrengthChanged(value, legionLimit);
			}
		}
	}

	/// <summary>
	/// The highest size the SwarmGroup can have, without ShinobiPass.
	/// </summary>
	private int legionLimit = 5;

	/// <summary>
	/// The highest size the SwarmGroup can have, without ShinobiPass.
	/// </summary>
	public int LegionLimit {
		get { return legionLimit; }
		private set {
			// Changing the limit does not start or stop recruiting by itself; SetLegionLimit does
			// that.
			legionLimit = value;
			if(OnPlayerLegionStrengthChanged != null) {
				OnPlayerLegionStrengthChanged(Legions, value);
			}
		}
	}

	/// <summary>
	/// Increases the legion size limit by the given amount.
	/// </summary>
	/// <param name="increase">Increase.</param>
	public void IncreaseLegionLimit(int increase) {
		SetLegionLimit(LegionLimit + increase);
	}

	/// <summary>
	/// Sets the Legion size limit to the given value. Starts recruting if the player has fewer legions than the limit.
	/// </summary>
	/// <param name="maxLegions">Max legions.</param>
	public void SetLegionLimit(int maxLegions) {
		// A negative limit is ignored; zero is accepted.
		if(maxLegions < 0) { return; }

		LegionLimit = maxLegions;
		// StartRecruteNewLegions returns early if recruiting is already running, so an existing
		// timer keeps its start time.
		if(Legions < LegionLimit) {
			StartRecruteNewLegions(DateTime.Now);
		}
	}

	/// <summary>
	/// Adds legions to the player.
	/// </summary>
	/// <param name="amount">The amount of added Legions.</param>
	public void AddLegion(int amount) {
		// Negative amounts are ignored so this can never be used to remove legions.
		if(amount < 0) { return; }

		Legions += amount;
		// Adding up to or past the limit stops the timer, and a later removal starts a fresh
		// 30-minute interval from now.
		if(Legions >= LegionLimit) {
			StopRecrutingLegions();
		}
	}

	#region PreSelectedLegions
	/// <summary>
	/// The preSelectedLegions.
	/// </summary>
	int preSelectedLegions = 1;
	public void SetPreSelectedLegions(int legionSize) {
		// The pre-selection is kept between 1 and 3, matching the level requirements for two and
		// three legions.
		preSelectedLegions = Mathf.Clamp(legionSize, 1, 3);
	}

	/// <summary>
	/// Removes the player's legions as they are selected in the fight mode.
	/// </summary>
	public void RemovePreSelectedLegions() {
		RemoveLegion( preSelectedLegions );
	}

	public int GetPreSelectedLegions() {
		return preSelectedLegions;
	}
	#endregion


	int selectedLegionCount;
	public int SelectedLegionCount {
		get {
			return selectedLegionCount;
		}
		set {
			selectedLegionCount = value;
		}
	}

	/// <summary>
	/// Removes legions from the player's SwarmGroup. If the ShinobiPass is active, no legions are removed.
	/// </summary>
	/// <param name="amount">The amount of removed legions.</param>
	public void RemoveLegion(int amount) {
		// Legions are never spent during the tutorial, and SelectedLegionCount is left unchanged
		// then.
		if(TutorialController.Instance.IsInTutorial) {
			return;
		}

		// Recorded before the empty and negative checks, so it is set even when nothing is
		// removed.
		SelectedLegionCount = Mathf.Clamp( amount, 1, 3 );

		// With zero legions nothing is removed and no recruiting is started from here.
		if(amount < 0 || Legions == 0) {
			return;
		}

		if(InfiniteLegionsActive()) {
			amount = 0;
		}

		// The upper bound is never below the result, so this only floors at zero; e.g. 2 legions
		// minus 3 gives 0, and 8 above a limit of 5 minus 1 gives 7.
		Legions = Mathf.Clamp(Legions - amount, 0, Mathf.Max(LegionLimit, Legions - amount));

		// Recruiting starts from now, so the first refill after a battle arrives a full interval
		// later.
		if(Legions < LegionLimit) {
			StartRecruteNewLegions(DateTime.Now);
		}
	}

	/// <summary>
	/// Raised, once a item was purchased through the in-app-purchase system.
	/// </summary>
	/// <param name="productId">The itemId.</param>
	/// <param name="purchaseDate">Purchase date.</param>
	public void OnInappItemPurchased(string productId, DateTime purchaseDate) {
		int days;
		// The product id is compared in lower case; any other product leaves legions and the pass
		// untouched.
		switch(productId.ToLower()) {
			case "tinyarmy.legionlimit.infinite.24h":
				days = 1;
				break;
			case "tinyarmy.legionlimit.infinite.168h":
			case "tinyarmy.pack.bigbattle":
				days = 7;
				break;
			default:
				return;
		}

		// if the player has an active shinobiPass, his legion pass will end 24h (7 days) after the pass ends (this might be later than 24h / 7 days from now)
		if(infiniteLegionEnd < purchaseDate) {
			// if he does not have an active pass, set the validity 24 h / 7 days from the purchase date
			infiniteLegionEnd = purchaseDate.AddDays(days);
		}
		else {
			// An active pass is extended from its current end, so stacked purchases add up instead
			// of overlapping.
			infiniteLegionEnd = infiniteLegionEnd.AddDays(days);
		}
		// take the current legion value, it may be increased by using the ShinobiPass
		Legions = Mathf.Max(LegionLimit, Legions);

		// make sure we don't recrute additional legions and reset the timer
		StopRecrutingLegions();
	}

	/// <summary>
	/// Checks if the player has infinite legions without any cost.
	/// </summary>
	/// <returns><c>true</c> us infinite legions are activated, <c>false</c> otherwise.</returns>
	public bool InfiniteLegionsActive() {
		// Uses local device time, so changing the system clock moves the end of the pass.
		return DateTime.Now < infiniteLegionEnd;
	}

	/// <summary>
	/// Returns if the Controller is currently recruiting Legions for the player.
	/// </summary>
	/// <value><c>true</c> if recruting; otherwise, <c>false</c>.</value>
	public bool IsRecrutingLegions {
		get;
		private set;
	}
	#endregion



	#region legion recruting

	#region debugging
	[ContextMenu("StartRecruteNewLegions(30s left)")]
	private void Test30SLeft() {
		// Clears the flag so the guard in StartRecruteNewLegions does not skip the test start.
		IsRecrutingLegions = false;

		// 30 seconds plus 29 minutes back leaves about 30 seconds of the 30-minute interval.
		DateTime startTime = DateTime.Now.AddSeconds(-30);
		startTime = startTime.AddMinutes(-LegionRecrutingTimeInMinutes + 1);
		StartRecruteNewLegions(startTime);
	}

	[ContextMenu("StartRecruteNewLegions(1h15Ago)")]
	private void TestStart1H15MAgo() {
		IsRecrutingLegions = false;

		// Starting 75 minutes back puts two intervals in the past, so the coroutine adds two
		// legions in successive ticks before counting down the third.
		DateTime startTime = DateTime.Now.AddHours(-1);
		startTime = startTime.AddMinutes(-15);
		StartRecruteNewLegions(startTime);
	}
	#endregion debugging

	/// <summary>
	/// Starts recruting new legions.
	/// </summary>
	private void StartRecruteNewLegions(DateTime startTime) {
		// A running timer is never restarted, which keeps a loaded start time from being
		// overwritten by DateTime.Now.
		if(IsRecrutingLegions) {
			return;
		}

		timeRecruteLegionStarted = startTime;
		timeNextLegionRecruted = timeRecruteLegionStarted.AddMinutes(LegionRecrutingTimeInMinutes);

		// Stops any previous coroutine; this clears IsRecrutingLegions, so the flag must be set
		// again after it.
		StopRecrutingLegions();

		IsRecrutingLegions = true;
		recruteLegionTimerCoroutine = StartCoroutine(RecruteNewLegionTimer());


		// With a start time in the past this can be zero or negative, and then no notification is
		// scheduled.
		int seconds = (int)timeNextLegionRecruted.Subtract(DateTime.Now).TotalSeconds;
		// Reminders are skipped for waits of one minute or less and while infinite legions make
		// refilling pointless.
		if(OptionController.Instance.IsNotificationActivate && !TutorialController.Instance.IsInTutorial && seconds > 60 && !InfiniteLegionsActive()) {
			string title = I2.Loc.ScriptLocalization.Get("Push.Legion.Upgrade.Title");
			string message = I2.Loc.ScriptLocalization.Get("Push.Legion.Upgrade.Description");

			// Only one legion reminder is kept pending at a time; the earlier one is cancelled
			// before scheduling.
			if(lastNotificationID != -1) {
				LocalNotificationController.Instance.DeleteNotificationByID(lastNotificationID);
			}
			lastNotificationID = LocalNotificationController.Instance.SetLocalNotification(title, message, seconds);
			// The id is stored so a launch from this notification can be recognised for analytics.
			PlayerPrefs.SetInt("LastNotificationIDLegions", lastNotificationID);
			PlayerPrefs.Save();
		}
	}

	/// <summary>
	/// Stops recruting legions.
	/// </summary>
	private void StopRecrutingLegions() {
		IsRecrutingLegions = false;

		if(recruteLegionTimerCoroutine != null) {
			StopCoroutine(recruteLegionTimerCoroutine);
		}

		if(OnNextLegionRecrutedTimerChanged != null) {
			// A negative one-second span tells listeners no countdown is running.
			OnNextLegionRecrutedTimerChanged(new TimeSpan(0, 0, 0, -1));
		}
	}

	/// <summary>
	/// The coroutine too recrute new legions for the player.
	/// </summary>
	private Coroutine recruteLegionTimerCoroutine;

	/// <summary>
	/// Response if legions should be refilled.
	/// </summary>
	private IEnumerator RecruteNewLegionTimer() {
		TimeSpan timeLeft;
		do {
			// Each pass recomputes from the stored times, so time spent paused is caught up
			// instead of lost.
			timeLeft = timeNextLegionRecruted.Subtract(DateTime.Now);

			// No wait when overdue, so several missed legions are added in consecutive frames.
			if(timeLeft.TotalSeconds > 0) {
				yield return new WaitForSeconds(1);
			}

			#region trigger event for UI
			if(OnNextLegionRecrutedTimerChanged != null) {
				OnNextLegionRecrutedTimerChanged(timeLeft);
			}
			#endregion

			// AddLegion stops this coroutine once the limit is reached, so code after it may not
			// run in that case.
			if(timeLeft.TotalSeconds <= 0) {
				#region add new Leigon
				AddLegion(1);
				#endregion

				if(Legions < LegionLimit) {
					#region reset new timer
					// Steps from the previous start time rather than now, so overdue intervals are
					// not shortened or lost; e.g. started 75 minutes ago, the next two intervals
					// end 45 and 15 minutes ago.
					timeRecruteLegionStarted = timeRecruteLegionStarted.AddMinutes(LegionRecrutingTimeInMinutes);
					timeNextLegionRecruted = timeRecruteLegionStarted.AddMinutes(LegionRecrutingTimeInMinutes);
					#endregion
				}
			}
		} while(timeLeft.TotalSeconds > 0 || Legions < LegionLimit);

		// Reached only if the loop ends without AddLegion having stopped the coroutine.
		IsRecrutingLegions = false;
	}

	/// <summary>
	/// The time, when the last Legion was recruted. (Choose earlier time, if you want to spawn at the next update)
	/// </summary>
	private DateTime timeRecruteLegionStarted;

	/// <summary>
	/// The time, when the next Legion will be fully recruted.
	/// </summary>
	private DateTime timeNextLegionRecruted;

	/// <summary>
	/// Gets the required nation level for selected amount of legions.
	/// </summary>
	/// <returns>The required level for legions.</returns>
	/// <param name="selectedLegions">Amount of selected legions.</param>
	public int GetRequiredLevelForLegions(int selectedLegions) {
		// One legion (or fewer) has no level requirement; every count above two uses the
		// three-legion level.
		if(selectedLegions < 2) {
			return 0;
		}

		if(selectedLegions == 2) {
			return requiredLevelTwoLegion;
		}
		return requiredLevelThreeLegion;
	}

	/// <summary>
	/// Determines whether the player has the required nation level for legions.
	/// </summary>
	/// <returns><c>true</c> if has the required nation level for legions; otherwise, <c>false</c>.</returns>
	/// <param name="selectedLegions">Selected legions.</param>
	public bool HasRequiredNationLevelForLegions(int selectedLegions) {
		// Mirrors GetRequiredLevelForLegions: below two always passes, above two uses the
		// three-legion requirement.
		if(selectedLegions < 2) {
			return true;
		}

		if(selectedLegions == 2) {
			return Player.Instance.CurrentNation.Level >= requiredLevelTwoLegion;
		}

		return Player.Instance.CurrentNation.Level >= requiredLevelThreeLegion;
	}
	#endregion

	/// <summary>
	/// Gets the amount of gold needed to raise the number of squads by one (basic cost).
	/// </summary>
	/// <returns>The gold needed.</returns>
	public int GetGoldForLegion() {
		return goldToLegion;
	}

	/// <summary>
	/// Gets the amount of rubies needed for legions.
	/// </summary>
	/// <returns>The rubies needed.</returns>
	public int GetRubiesForLegion(int legionCount) {
		// we need to give, if the player splits his SwarmGroup into more than one squad, so the first squad doesn't need any rubies
		return(legionCount - 1) * rubiesToLegion;
	}

	#region LoadSaveGame
	/// <summary>
	/// Loads the recruting time from prefs.
	/// </summary>
	/// <param name="jsonLegion">Json legion.</param>
	public void LoadValues(JSONObject jsonLegion = null) {
		// Without JSON the values come from PlayerPrefs, defaulting to the current values when a
		// key is missing.
		if(jsonLegion == null) {
			// The limit is loaded before the legions so change events carry the loaded limit.
			LegionLimit = PlayerPrefs.GetInt("LegionLimit", LegionLimit);
			// Infinite legions are not yet loaded here, so this assignment can still lower the
			// count.
			Legions = PlayerPrefs.GetInt("Legions", Legions);
			IsRecrutingLegions = PlayerPrefs.GetInt("IsRecrutingLegions", 0) == 1 ? true : false;

			int infiniteLegionEndTimestamp = PlayerPrefs.GetInt("InfiniteLegionEnd");
			infiniteLegionEnd = Helpers.TimeFromUnixTimestamp(infiniteLegionEndTimestamp);

			if(infiniteLegionEnd > DateTime.Now) {
				TimeSpan diff = infiniteLegionEnd - DateTime.Now;
				DebugController.Log("Infinit Legions ends in " + diff.Days + "d " + diff.Hours + "h " + diff.Minutes + "m " + diff.Seconds + "s");
			}


			int timeRecruteLegionStartedAsTimestamp = PlayerPrefs.GetInt("TimeRecruteLegionStarted");
			timeRecruteLegionStarted = Helpers.TimeFromUnixTimestamp(timeRecruteLegionStartedAsTimestamp);
			// Re-assigned after the pass end is loaded, so listeners are notified with the final
			// state.
			Legions = Legions;
		}
		else {
			int legionLimit;
			// The current values are the fallbacks for missing fields.
			jsonLegion.GetField(out legionLimit, "LegionLimit", LegionLimit);
			LegionLimit = legionLimit;

			int legions;
			jsonLegion.GetField(out legions, "Legions", Legions);
			Legions = legions;

			int isRecruting;
			jsonLegion.GetField(out isRecruting, "IsRecrutingLegions", 0);
			// The flag is restored without a coroutine; OnSaveGameLoaded clears it and restarts
			// the timer from the saved start time.
			IsRecrutingLegions = isRecruting == 1;

			int timeRecruteLegionStarted;
			jsonLegion.GetField(out timeRecruteLegionStarted, "TimeRecruteLegionStarted", 0);
			this.timeRecruteLegionStarted = Helpers.TimeFromUnixTimestamp(timeRecruteLegionStarted);

			int infiniteLegionEnd;
			jsonLegion.GetField(out infiniteLegionEnd, "InfiniteLegionEnd", 0);
			this.infiniteLegionEnd = Helpers.TimeFromUnixTimestamp(infiniteLegionEnd);
			if(this.infiniteLegionEnd > DateTime.Now) {
				TimeSpan diff = this.infiniteLegionEnd - DateTime.Now;
				DebugController.Log("Infinit Legions ends in " + diff.Days + "d " + diff.Hours + "h " + diff.Minutes + "m " + diff.Seconds + "s");
			}
		}
	}

	/// <summary>
	/// Saves the recruting time to prefs.
	/// </summary>
	public JSONObject SaveValues() {
		JSONObject json = new JSONObject();

		// Each value is written both to PlayerPrefs and to the returned JSON, under the same keys
		// that LoadValues reads.
		PlayerPrefs.SetInt("LegionLimit", LegionLimit);
		json.AddField("LegionLimit", LegionLimit);

		PlayerPrefs.SetInt("Legions", Legions);
		json.AddField("Legions", Legions);

		PlayerPrefs.SetInt("IsRecrutingLegions", IsRecrutingLegions ? 1 : 0);
		json.AddField("IsRecrutingLegions", IsRecrutingLegions ? 1 : 0);

		PlayerPrefs.SetInt("TimeRecruteLegionStarted", Helpers.UnixTimestampFromDateTime(timeRecruteLegionStarted));
		json.AddField("TimeRecruteLegionStarted", Helpers.UnixTimestampFromDateTime(timeRecruteLegionStarted));

		PlayerPrefs.SetInt("InfiniteLegionEnd", Helpers.UnixTimestampFromDateTime(infiniteLegionEnd));
		json.AddField("InfiniteLegionEnd", Helpers.UnixTimestampFromDateTime(infiniteLegionEnd));

		return json;
	}

	/// <summary>
	/// Starts or stops the timer, needed to refill recruted legions once all of them left the base.
	/// </summary>
	private void OnSaveGameLoaded() {
		// A saved running timer resumes from its original start, so legions earned while the game
		// was closed are added.
		if(IsRecrutingLegions) {
			IsRecrutingLegions = false;

			StartRecruteNewLegions(timeRecruteLegionStarted);
		}
		else if(Legions < LegionLimit) {
			StartRecruteNewLegions(DateTime.Now);
		}
		else {
			// With a full group this also tells listeners that no countdown runs.
			StopRecrutingLegions();
		}
	}
	#endregion
}
