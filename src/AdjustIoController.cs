/*
 * Starts the Adjust SDK once per run after a device id becomes available, maps the attribution
 * network Adjust reports to a short group name handed to AnalyticsController.SetUser, and tracks a
 * one-time reward event for players with IsPlayerLovooUser set once their nation reaches a level
 * set in Balancing. The two bool flags and the network group are persisted in PlayerPrefs so they
 * survive restarts, and Awake reads the flags back before any handler runs. StartAdjustIo reads
 * AnalyticsController.Instance and TutorialController.Instance, so both must exist when a device
 * id event fires.
 */
using UnityEngine;
using com.adjust.sdk;

public class AdjustIoController : MonoBehaviour
{
	public static AdjustIoController Instance;

	public bool IsPlayerLovooUser;
	public bool IsLovooUserRewarded;
	public string CurrentNetwork = string.Empty;

	/// <summary>
	/// Guards StartAdjustIo: both device id events call it, but only the first call builds a config
	/// and starts the SDK, because the flag is never reset.
	/// </summary>
	private bool adjustIoStarted;

	private void Awake ()
	{
		Instance = this;

		IsPlayerLovooUser = PlayerPrefs.GetInt ("IsPlayerLovooUser", 0) == 1;
		IsLovooUserRewarded = PlayerPrefs.GetInt ("IsLovooUserRewarded", 0) == 1;
	}

	private void OnEnable ()
	{
		GameState.OnDeviceIdFetched += HandleOnDeviceIdFetched;
		GameState.OnSavedDeviceIdLoaded += HandleOnSavedDeviceIdLoaded;
		Nation.OnNationLevelUp += HandleOnNationLevelUp;
	}

	private void OnDisable ()
	{
		GameState.OnDeviceIdFetched -= HandleOnDeviceIdFetched;
		GameState.OnSavedDeviceIdLoaded -= HandleOnSavedDeviceIdLoaded;
		Nation.OnNationLevelUp -= HandleOnNationLevelUp;
	}

	private void HandleOnDeviceIdFetched (string deviceId)
	{
		StartAdjustIo (deviceId);
	}

	private void HandleOnSavedDeviceIdLoaded (string deviceId)
	{
		StartAdjustIo (deviceId);
	}

	private void HandleOnNationLevelUp (int level)
	{
		if (!IsPlayerLovooUser) {
			return;
		}

		if (IsLovooUserRewarded) {
			return;
		}

		// Fires only for flagged players not yet rewarded. With a target of 5, a level-up to 4
		// does nothing and a level-up to 5 or beyond sends the request.
		if (level >= Balancing.Instance.TargetNationLevelForLovooUser) {
			SendLovooRewardRequest ();
		}
	}

    private void StartAdjustIo(string deviceId) {
        if (this.adjustIoStarted) {
            return;
        }
        AdjustConfig adjustConfig = new AdjustConfig("YOUR_ADJUST_APP_TOKEN", AdjustEnvironment.Production);
        adjustConfig.setLogLevel(AdjustLogLevel.Info);
        // Debug builds and devices in AnalyticsController's TestDeviceIds get a config for the
        // sandbox environment instead of production; the list is read here, so AnalyticsController
        // must already be awake.
        if (Debug.isDebugBuild || AnalyticsController.Instance.TestDeviceIds.Contains(deviceId)) {
            adjustConfig = new AdjustConfig("YOUR_ADJUST_APP_TOKEN", AdjustEnvironment.Sandbox);
            adjustConfig.setLogLevel(AdjustLogLevel.Info);
        }
        adjustConfig.setAttributionChangedDelegate(AttributionChangedDelegate, "AnalyticsController");
        Adjust.start(adjustConfig);
        this.adjustIoStarted = true;
        // Runs after Adjust.start so the event is tracked by a started SDK, and only while the
        // tutorial is active and still at step 0; it also opens the TutorialDuration timed event.
        if (TutorialController.Instance.IsInTutorial && TutorialController.Instance.CurrentTutorialStep == 0) {
            AnalyticsController.Instance.LogEvent("TutorialStarted");
            AnalyticsController.Instance.LogTimedEvent("TutorialDuration");
            AdjustEvent adjustEvent = new AdjustEvent("5yzrt5");
            Adjust.trackEvent(adjustEvent);
        }
    }

    public void AttributionChangedDelegate(AdjustAttribution attribution) {
        if (attribution != null) {
            DebugController.Log("AdjustIoController - AttributionChangedDelegate with attribution network: " + attribution.network);
        }
        // A null attribution or network does nothing. Otherwise the checks are case-sensitive and
        // run in order, so the first match wins: a network containing both "Install" and "Share"
        // takes the install branch. An install or share network with none of its listed sub-names
        // returns with nothing set, and anything else with no match becomes "unknown", e.g.
        // "Organic" becomes "organic" but "organic" becomes "unknown".
        if (attribution != null && attribution.network != null) {
            if (attribution.network.Contains("Lovoo")) {
                SetCurrentCurrentNetworkAndSetUser("lovoo");
                SetPlayerAsLovooUser();
                return;
            } else if (attribution.network.Contains("Install")) {
                if (attribution.network.Contains("Facebook")) {
                    SetCurrentCurrentNetworkAndSetUser("install_facebook");
                } else if (attribution.network.Contains("Instagram")) {
                    SetCurrentCurrentNetworkAndSetUser("install_instagram");
                }
                return;
            } else if (attribution.network.Contains("Share")) {
                if (attribution.network.Contains("Facebook")) {
                    SetCurrentCurrentNetworkAndSetUser("share_facebook");
                } else if (attribution.network.Contains("WhatsApp")) {
                    SetCurrentCurrentNetworkAndSetUser("share_whatsapp");
                } else if (attribution.network.Contains("Native")) {
                    SetCurrentCurrentNetworkAndSetUser("share_native");
                }
                return;
            } else if (attribution.network.Contains("Organic")) {
                SetCurrentCurrentNetworkAndSetUser("organic");
                return;
            } else if (attribution.network.Contains("AdWords")) {
                SetCurrentCurrentNetworkAndSetUser("adwords");
                return;
            }
            SetCurrentCurrentNetworkAndSetUser("unknown");
        }
    }

    private void SetCurrentCurrentNetworkAndSetUser (string currentNetwork)
	{
		// Only the first group seen is stored; once the key exists, the field and saved value stay
		// unchanged and SetUser still receives whatever CurrentNetwork holds in memory.
		if (!PlayerPrefs.HasKey ("CurrentNetworkGroup")) {
			DebugController.Log ("AdjustIoController - SetCurrentCurrentNetworkAndSetUser with currentNetwork: " + currentNetwork);

			CurrentNetwork = currentNetwork;

			PlayerPrefs.SetString ("CurrentNetworkGroup", CurrentNetwork);
			PlayerPrefs.Save ();
		}

		AnalyticsController.Instance.SetUser (CurrentNetwork);
	}

	private void SetPlayerAsLovooUser ()
	{
		IsPlayerLovooUser = true;

		PlayerPrefs.SetInt ("IsPlayerLovooUser", 1);
		PlayerPrefs.Save ();
	}

	private void SendLovooRewardRequest ()
	{
		// Offline, nothing is tracked and IsLovooUserRewarded stays false, so
		// HandleOnNationLevelUp tries again on the next level-up, e.g. offline at level 5 and
		// online at 6 sends at 6.
		if (Application.internetReachability == NetworkReachability.NotReachable) {
			return;
		}

		AdjustEvent lovooRewardEvent = new AdjustEvent ("tdk6o5");
		Adjust.trackEvent (lovooRewardEvent);

		// The flag is set and saved right after tracking, so the handler's checks block any later
		// send, even after a restart.
		IsLovooUserRewarded = true;
		PlayerPrefs.SetInt ("IsLovooUserRewarded", 1);
		PlayerPrefs.Save ();
	}
}
