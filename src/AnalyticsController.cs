/*
 * Turns game events and explicit calls into Flurry analytics events, holding them in an in-memory
 * queue that a coroutine drains one entry every five seconds. Each logging method first drops the
 * event in the editor, in debug builds and on devices listed in TestDeviceIds; LogException and
 * SetUser apply the same check but call Flurry directly instead of queuing. Awake starts the
 * Flurry session and the push coroutine, pausing stops the coroutine and flushes the queue,
 * resuming restarts it, and quitting drains it. Nation level-ups are also tracked as Adjust
 * events, and most payloads carry the nation level and AdjustIoController's network group.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Analytics;
using com.adjust.sdk;
using FlurryAndroid = Analytics.FlurryAndroid;
using FlurryIOS = Analytics.FlurryIOS;

public class AnalyticsController : MonoBehaviour
{
	public static AnalyticsController Instance;

	[Header ("Flurry Settings")]
	[SerializeField]
	private string _iosApiKey = string.Empty;

	[SerializeField]
	private string _androidApiKey = string.Empty;

	/// <summary>
	/// Device ids whose events are never sent; Awake fills it, and AdjustIoController also reads it
	/// to choose its sandbox config.
	/// </summary>
	public List<string> TestDeviceIds = new List<string> ();

	/// <summary>
	/// First-in, first-out pending events: new ones are appended at the back and
	/// PushNextEventToFlurry removes the front.
	/// </summary>
	private List<eventData> eventQueue = new List<eventData> ();

	/// <summary>
	/// Selects which Flurry call PushNextEventToFlurry makes: a plain event, the start of a timed
	/// event, or its end.
	/// </summary>
	public enum FlurryEventType
	{
		Event = 0,
		BeginLogEvent = 1,
		EndLogEvent = 2
	}

	private struct eventData
	{
		public string eventName;
		public Dictionary<string, string> data;
		public FlurryEventType type;
	}

	/// <summary>
	/// Screen events are named "Screen" plus the screen name and carry only the network group, not
	/// the nation level, e.g. a screen named Shop is logged as "ScreenShop".
	/// </summary>
	public void LogScreen (string screen)
	{
		if (!Application.isEditor && !Debug.isDebugBuild
		    && !TestDeviceIds.Contains (GameState.Instance.DeviceId)) {
			eventQueue.Add (new eventData {
				eventName = "Screen" + screen, data = new Dictionary<string, string> { { "AdjustTracker", AdjustIoController.Instance.CurrentNetwork } }, type = FlurryEventType.Event
			});
		}
	}

    /// <summary>
    /// Reads Player.Instance.CurrentNation.Level and AdjustIoController.Instance.CurrentNetwork at
    /// call time, so both must be set before an event is logged outside the editor and debug
    /// builds.
    /// </summary>
    public void LogEvent(string eventID) {
        if (!Application.isEditor && !Debug.isDebugBuild && !this.TestDeviceIds.Contains(GameState.Instance.DeviceId)) {
            this.eventQueue.Add(new eventData {
                eventName = eventID,
                data = new Dictionary<string, string> {
					{ "NationLevel", Player.Instance.CurrentNation.Level.ToString() },
                    { "AdjustTracker", AdjustIoController.Instance.CurrentNetwork }
                },
                type = FlurryEventType.Event
            });
        }
    }

    /// <summary>
    /// The extra pair shares one dictionary initializer with the fixed keys, so an extraDataKey of
    /// "NationLevel" or "AdjustTracker" makes Dictionary.Add throw ArgumentException.
    /// </summary>
    public void LogEvent(string eventID, string extraDataKey, string extraDataValue, bool logWithGameAnalytics = true) {
        if (!Application.isEditor && !Debug.isDebugBuild && !this.TestDeviceIds.Contains(GameState.Instance.DeviceId)) {
            this.eventQueue.Add(new eventData {
                eventName = eventID,
                data = new Dictionary<string, string> {
					{ extraDataKey, extraDataValue },
                    { "NationLevel", Player.Instance.CurrentNation.Level.ToString() },
                    { "AdjustTracker", AdjustIoController.Instance.CurrentNetwork }
                },
                type = FlurryEventType.Event
            });
        }
    }

	/// <summary>
	/// The same rule applies here: both extra keys must differ from each other and from the two
	/// fixed keys, or the initializer throws.
	/// </summary>
	public void LogEvent (string eventID, string extraDataKey1, string extraDataValue1, string extraDataKey2,
	                      string extraDataValue2)
	{
		if (!Application.isEditor && !Debug.isDebugBuild
		    && !TestDeviceIds.Contains (GameState.Instance.DeviceId)) {
			eventQueue.Add (new eventData {
				eventName = eventID,
				data = new Dictionary<string, string> {
					{ extraDataKey1, extraDataValue1 },
					{ extraDataKey2, extraDataValue2 },
					{ "NationLevel", Player.Instance.CurrentNation.Level.ToString () },
					{ "AdjustTracker", AdjustIoController.Instance.CurrentNetwork }
				},
				type = FlurryEventType.Event
			});
		}
	}

	public void LogEvent (string eventID, string extraDataKey1, string extraDataValue1, string extraDataKey2,
	                      string extraDataValue2, string extraDataKey3, string extraDataValue3)
	{
		if (!Application.isEditor && !Debug.isDebugBuild
		    && !TestDeviceIds.Contains (GameState.Instance.DeviceId)) {
			eventQueue.Add (new eventData {
				eventName = eventID,
				data = new Dictionary<string, string> {
					{ extraDataKey1, extraDataValue1 },
					{ extraDataKey2, extraDataValue2 },
					{ extraDataKey3, extraDataValue3 },
					{ "NationLevel", Player.Instance.CurrentNation.Level.ToString () },
					{ "AdjustTracker", AdjustIoController.Instance.CurrentNetwork }
				},
				type = FlurryEventType.Event
			});
		}
	}

	/// <summary>
	/// Starts a timed event with an empty payload; LogEndTimedEvent must be called with the same
	/// eventID to end it.
	/// </summary>
	public void LogTimedEvent (string eventID)
	{
		if (!Application.isEditor && !Debug.isDebugBuild
		    && !TestDeviceIds.Contains (GameState.Instance.DeviceId)) {
			eventQueue.Add (new eventData {
				eventName = eventID,
				data = new Dictionary<string, string> (),
				type = FlurryEventType.BeginLogEvent
			});
		}
	}

	public void LogEndTimedEvent (string eventID)
	{
		if (!Application.isEditor && !Debug.isDebugBuild
		    && !TestDeviceIds.Contains (GameState.Instance.DeviceId)) {
			eventQueue.Add (new eventData {
				eventName = eventID,
				data = new Dictionary<string, string> (),
				type = FlurryEventType.EndLogEvent
			});
		}
	}

	public void LogException (string exception)
	{
		if (!Application.isEditor && !Debug.isDebugBuild
		    && !TestDeviceIds.Contains (GameState.Instance.DeviceId)) {
			// Errors skip the queue, so they are not held back by the five-second push interval.
			Flurry.Instance.LogError("ExceptionEvent", exception, null);
		}
	}

	public void SetUser (string userID)
	{
		if (!Application.isEditor && !Debug.isDebugBuild
		    && !TestDeviceIds.Contains (GameState.Instance.DeviceId)) {
			// AdjustIoController calls this with the network group; like errors, the user id is
			// sent at once rather than queued.
			Flurry.Instance.LogUserID (userID);
		}
	}

    private void Awake() {
        Instance = this;
        // Flurry is configured and its session started before anything can be pushed; the version
        // string comes from TrackedBundleVersion, which must already hold a current entry.
        FlurryAndroid.SetLogEnabled(false);
        FlurryIOS.SetDebugLogEnabled(false);
        FlurryAndroid.SetVersionName(TrackedBundleVersion.Instance.current.version);
        FlurryIOS.SetAppVersion(TrackedBundleVersion.Instance.current.version);
        Flurry.Instance.StartSession(this._iosApiKey, this._androidApiKey);
        this.TestDeviceIds.Add("240fe32e-3ff7-438a-91e5-83b964aa9727");
        this.TestDeviceIds.Add("7ae482b0-fa02-407a-bc8a-3c743b78ed98");
        this.TestDeviceIds.Add("67592bf4-3257-462b-a920-3772e2164a6f");
        this.TestDeviceIds.Add("260c9589-8ae6-4a56-aeac-8112347ec018");
        this.TestDeviceIds.Add("ad02dbef-4e7a-492e-bb99-20e9b5339139");
        this.TestDeviceIds.Add("e3198dae-8acf-4304-ab7a-390c9e657e41");
        this.TestDeviceIds.Add("dcfa241f-2339-40c6-84c4-928dac1f3e91");
        this.TestDeviceIds.Add("746d0d7a-3531-41fd-b7de-6460fefd5070");
        this.TestDeviceIds.Add("03dd55ad-d601-415c-9f63-3901ba6d7772");
        this.TestDeviceIds.Add("a85a199f-d1fd-4f35-8e1c-b4ac8d39e5b2");
        this.TestDeviceIds.Add("7019a2cd-b784-4a42-93c0-22da1b6fda2c");
        this.TestDeviceIds.Add("7c7e6236-4c01-47b5-a408-80e788b74ad9");
        this.TestDeviceIds.Add("eb5837ce-0a9c-42a4-aadd-def367803539");
        this.TestDeviceIds.Add("ffd300ce-2800-4c42-a0c2-c5ae5fa627e1");
        this.TestDeviceIds.Add("dac53aa7-d110-49d2-8161-8c4b54cac3db");
        this.TestDeviceIds.Add("2c342125-126c-426e-8caf-6ae23a243f89");
        this.TestDeviceIds.Add("7786933e-a7d7-4628-b8d4-c385d730bcb9");
        this.TestDeviceIds.Add("10d36faa-9ae2-477f-90ee-7df7fc1c84dd");
        this.TestDeviceIds.Add("7d8ad66a-b4b8-4770-8257-594690593743");
        this.StopAllCoroutines();
        // From here, one queued event is sent every five seconds while this component's coroutines
        // run.
        base.StartCoroutine(this.PushEventsToFlurryTask());
    }

	private void Start ()
	{
		// Ends a timed event named UserInactiveTime at startup; it is queued like any other event
		// and sent by the push loop.
		LogEndTimedEvent ("UserInactiveTime");
	}

	private void OnEnable ()
	{
		Nation.OnNationLevelUp += HandleOnNationLevelUp;
		MainUIController.OnGameScreenChanged += HandleOnGameScreenChanged;
		TutorialController.OnCurrentTutorialStepChanged += HandleOnCurrentTutorialStepChanged;
		GUIController.OnHeroLevelUpScreenShown += HandleOnHeroLevelUpScreenShown;
		GUIController.OnNationLevelUpScreenShown += HandleOnNationLevelUpScreenShown;
	}

	private void OnDisable ()
	{
		Nation.OnNationLevelUp -= HandleOnNationLevelUp;
		MainUIController.OnGameScreenChanged -= HandleOnGameScreenChanged;
		TutorialController.OnCurrentTutorialStepChanged -= HandleOnCurrentTutorialStepChanged;
		GUIController.OnHeroLevelUpScreenShown -= HandleOnHeroLevelUpScreenShown;
		GUIController.OnNationLevelUpScreenShown -= HandleOnNationLevelUpScreenShown;
	}

	private void OnApplicationPause (bool isPause)
	{
		if (isPause) {
			// The currency buckets are queued before the flush, so they are sent along with
			// everything else.
			TrackRubies ();

			TrackGold ();

			StopAllCoroutines ();

			//Flush events when we pause the app to make sure events are pushed
			for (int i = eventQueue.Count, j = 0; j < i; j++) {
				// The count is read once before the loop, so exactly that many front events are
				// pushed, e.g. 7 queued events mean 7 pushes; if Flurry.Instance is null, each
				// push returns and the events stay queued.
				PushNextEventToFlurry ();
			}
		} else {
			// Pausing stopped all coroutines, so resuming has to start the push loop again.
			StartCoroutine (PushEventsToFlurryTask ());
		}
	}

	private void OnApplicationQuit ()
	{
		// Sends everything pending before quitting, pushing from the front until the queue is
		// empty.
		while (eventQueue.Count > 0) {
			PushNextEventToFlurry ();
		}

		TrackRubies ();

		TrackGold ();
	}

	private void HandleOnHeroLevelUpScreenShown ()
	{
		// Level-up screens shown during the tutorial are not logged.
		if (TutorialController.Instance.IsInTutorial) {
			return;
		}

		LogEvent ("HeroLevelUpScreenShown", "HeroLevel", Player.Instance.CurrentNation.GetCurrentHero ().Level.ToString (), true); // level of hero

	}

	private void HandleOnNationLevelUpScreenShown ()
	{
		if (TutorialController.Instance.IsInTutorial) {
			return;
		}

		LogEvent ("NationLevelUpScreenShown");

	}

	private void HandleOnNationLevelUp (int lv)
	{
		// Every level-up is logged to Flurry; only the levels listed in the switch get their own
		// Adjust event token.
		LogEvent ("LevelUp", "Level", lv.ToString (), true);

		AdjustEvent adjustEvent = new AdjustEvent (string.Empty);

		switch (lv) {
		case 3:
			adjustEvent = new AdjustEvent ("wif88x");
			break;
		case 4:
			adjustEvent = new AdjustEvent ("c56cmn");
			break;
		case 5:
			adjustEvent = new AdjustEvent ("pu3bt9");
			break;
		case 8:
			adjustEvent = new AdjustEvent ("l8r8cv");
			break;
		case 10:
			adjustEvent = new AdjustEvent ("lerpkq");
			break;
		case 15:
			adjustEvent = new AdjustEvent ("j4u831");
			break;
		case 20:
			adjustEvent = new AdjustEvent ("4z1r3g");
			break;
		case 30:
			adjustEvent = new AdjustEvent ("9bsk0f");
			break;
		}

		Adjust.trackEvent (adjustEvent);

	}

	private void HandleOnCurrentTutorialStepChanged (int currentTutorialStep)
	{
		// Builds the event name from the step number, e.g. step 3 gives "TutorialStep3Finished".
		LogEvent ("TutorialStep" + currentTutorialStep + "Finished");
	}

	private void HandleOnGameScreenChanged (GameScreen gameScreen)
	{
		LogScreen (gameScreen.ToString ());
	}

	private void TrackRubies ()
	{
		// Bucketing happens only for nations above level 4, and the else-if chain picks the first
		// upper bound the balance fits: 150 rubies fails <= 50 and <= 100 and lands in "101-200",
		// while exactly 100 lands in "51-100".
		if (Player.Instance != null && Player.Instance.CurrentNation != null && Player.Instance.CurrentNation.Level > 4) {
			if (Player.Instance.Rubies <= 50) {
				LogEvent ("RubiesAfterSession", "Rubies", "0-50");
			} else if (Player.Instance.Rubies <= 100) {
				LogEvent ("RubiesAfterSession", "Rubies", "51-100");
			} else if (Player.Instance.Rubies <= 200) {
				LogEvent ("RubiesAfterSession", "Rubies", "101-200");
			} else if (Player.Instance.Rubies <= 300) {
				LogEvent ("RubiesAfterSession", "Rubies", "201-300");
			} else if (Player.Instance.Rubies <= 500) {
				LogEvent ("RubiesAfterSession", "Rubies", "301-500");
			} else if (Player.Instance.Rubies <= 1000) {
				LogEvent ("RubiesAfterSession", "Rubies", "501-1000");
			} else if (Player.Instance.Rubies <= 2000) {
				LogEvent ("RubiesAfterSession", "Rubies", "1001-2000");
			} else if (Player.Instance.Rubies <= 3000) {
				LogEvent ("RubiesAfterSession", "Rubies", "2001-3000");
			} else if (Player.Instance.Rubies <= 5000) {
				LogEvent ("RubiesAfterSession", "Rubies", "3001-5000");
			} else {
				LogEvent ("RubiesAfterSession", "Rubies", "5001+");
			}
		}
	}

	private void TrackGold ()
	{
		// Gold uses the same scheme on the current nation, e.g. 4500 gold is logged as
		// "4001-6000"; a null Player or nation skips tracking.
		if (Player.Instance != null && Player.Instance.CurrentNation != null && Player.Instance.CurrentNation.Level > 4) {
			if (Player.Instance.CurrentNation.Gold <= 1000) {
				LogEvent ("GoldAfterSession", "Gold", "0-1000");
			} else if (Player.Instance.CurrentNation.Gold <= 2000) {
				LogEvent ("GoldAfterSession", "Gold", "1001-2000");
			} else if (Player.Instance.CurrentNation.Gold <= 4000) {
				LogEvent ("GoldAfterSession", "Gold", "2001-4000");
			} else if (Player.Instance.CurrentNation.Gold <= 6000) {
				LogEvent ("GoldAfterSession", "Gold", "4001-6000");
			} else if (Player.Instance.CurrentNation.Gold <= 10000) {
				LogEvent ("GoldAfterSession", "Gold", "6001-10000");
			} else if (Player.Instance.CurrentNation.Gold <= 20000) {
				LogEvent ("GoldAfterSession", "Gold", "10001-20000");
			} else if (Player.Instance.CurrentNation.Gold <= 30000) {
				LogEvent ("GoldAfterSession", "Gold", "20001-30000");
			} else if (Player.Instance.CurrentNation.Gold <= 50000) {
				LogEvent ("GoldAfterSession", "Gold", "30001-50000");
			} else if (Player.Instance.CurrentNation.Gold <= 100000) {
				LogEvent ("GoldAfterSession", "Gold", "50001-100000");
			} else {
				LogEvent ("GoldAfterSession", "Gold", "100001+");
			}
		}
	}

	private IEnumerator PushEventsToFlurryTask ()
	{
		// Sends at most one event per five seconds, so a backlog of 12 events takes about a minute
		// to drain while the app stays in the foreground.
		while (true) {
			yield return new WaitForSeconds (5.0f);
			PushNextEventToFlurry ();
		}
	}

    private void PushNextEventToFlurry() {
        // Returning before touching the queue keeps pending events until Flurry is available.
        if (Flurry.Instance == null) {
            return;
        }
        if (this.eventQueue.Count > 0) {
            // Taking from index 0 keeps send order equal to log order, so a timed event's begin is
            // sent before its end.
            eventData eventData = this.eventQueue[0];
            this.eventQueue.RemoveAt(0);
            FlurryEventType type = eventData.type;
            // Dispatches by type, and an empty payload picks the overload without parameters; this
            // is always the case for events from LogTimedEvent and LogEndTimedEvent, which queue
            // empty dictionaries.
            if (type != FlurryEventType.Event) {
                if (type != FlurryEventType.BeginLogEvent) {
                    if (type == FlurryEventType.EndLogEvent) {
                        if (eventData.data.Count == 0) {
                            Flurry.Instance.EndLogEvent(eventData.eventName);
                        } else {
                            Flurry.Instance.EndLogEvent(eventData.eventName, eventData.data);
                        }
                    }
                } else if (eventData.data.Count == 0) {
                    Flurry.Instance.BeginLogEvent(eventData.eventName);
                } else {
                    Flurry.Instance.BeginLogEvent(eventData.eventName, eventData.data);
                }
            } else if (eventData.data.Count == 0) {
                Flurry.Instance.LogEvent(eventData.eventName);
            } else {
                Flurry.Instance.LogEvent(eventData.eventName, eventData.data);
            }
        }
    }
}
