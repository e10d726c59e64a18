/*
 * Keeps a device ID and MHeroId, saved together in PlayerPrefs as one JSON string under the key
 * "state". LoadValues restores them and raises OnSavedDeviceIdLoaded when a device ID is present.
 * LoadDeviceID requests the Google Play advertising ID, and its handler stores it and raises
 * OnDeviceIdFetched.
 */
using UnityEngine;

/// <summary>
/// The class is responsible for holding game states that do not require a post-parsed.
/// </summary>
public class GameState : MonoBehaviour {

	#region Events

	public delegate void OnDeviceIdFetchedHandler(string deviceId);
	public static event OnDeviceIdFetchedHandler OnDeviceIdFetched;

	public delegate void OnSavedDeviceIdLoadedHandler(string deviceId);
	public static event OnSavedDeviceIdLoadedHandler OnSavedDeviceIdLoaded;

	#endregion

	#region Variables

	public static GameState Instance;
	public string DeviceId;
	public string MHeroId;

	#endregion

	public void SaveValues() {
		JSONObject state = new JSONObject();

		state.AddField("device_id", DeviceId);
		state.AddField("mhero_id", MHeroId);

		PlayerPrefs.SetString("state", state.ToString());
	}

	public void LoadValues() {
		string savedState = PlayerPrefs.GetString("state", string.Empty);
		if(!string.IsNullOrEmpty(savedState)) {
			JSONObject state = new JSONObject(savedState);
			// A field missing from the saved JSON leaves the current value untouched.
			if (state.GetField("device_id") != null) {
				state.GetField(ref DeviceId, "device_id");

				if (OnSavedDeviceIdLoaded != null) {
					OnSavedDeviceIdLoaded(DeviceId);	
				}
			}
			
			if (state.GetField ("mhero_id") != null) {
				state.GetField (ref MHeroId, "mhero_id");
			}
		}
	}

	void Awake () {
		Instance = this;
	}

	public void LoadDeviceID ()
	{
		GooglePlayUtils.ActionAdvertisingIdLoaded += HandleActionAdvertisingIdLoaded;
		GooglePlayUtils.instance.GetAdvertisingId ();
	}

	private void HandleActionAdvertisingIdLoaded (GP_AdvertisingIdLoadResult res) {
		DeviceId = res.id;

		if(string.IsNullOrEmpty(DeviceId)) {
			// A fallback value from local time and a random number; it is kept only after
			// SaveValues runs.
			DeviceId = System.DateTime.Now + "_" + UnityEngine.Random.Range(0, int.MaxValue);
		}

		if (OnDeviceIdFetched != null) {
			OnDeviceIdFetched(DeviceId);
		}

		// Unsubscribing means each LoadDeviceID call handles exactly one result and repeated calls
		// do not stack handlers.
		GooglePlayUtils.ActionAdvertisingIdLoaded -= HandleActionAdvertisingIdLoaded;
	}

	void HandleOnAdvertisingIdentifierLoadedAction (string identifier)
	{
		
	}

}
