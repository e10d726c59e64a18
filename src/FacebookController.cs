/*
 * Wraps Facebook login and friend loading for the game and hands the resulting identity to Photon.
 * Awake initializes the SDK. Once init completes, SPFacebook's static result actions are hooked
 * up, and a login, whether restored or started through Login, leads to a user-data request. When
 * that request succeeds, Photon authentication is switched to Facebook custom auth and the client
 * reconnects. Friend data requested through LoadFriendList becomes an id list, which is sent to
 * NetworkController.FindFriends and announced through OnFriendsLoaded. A one-time login reward is
 * granted when a save game loads while the user is logged in, and a PlayerPrefs key records that
 * it was given.
 */
using UnityEngine;
using System.Collections.Generic;
using Facebook.Unity;
using I2.Loc;

public class FacebookController : MonoBehaviour 
{

	/// <summary>
	/// Set in Awake, so the most recently awakened instance is the one other code reaches.
	/// </summary>
	public static FacebookController Instance;

	public string FacebookID;

	/// <summary>
	/// Set true by Login and cleared only by Logout or by a login callback that finds the user
	/// logged in, so a cancelled or failed attempt leaves it true.
	/// </summary>
	private bool tryingToConnectToFacebook;

	[SerializeField]
	private Diffusion diffusion;

	/// <summary>
	/// Passed as the count to LoadFrientdsInfo.
	/// </summary>
	private int friendsLimit = 100;

	public delegate void OnFriendsLoadedHandler();
	public static event OnFriendsLoadedHandler OnFriendsLoaded;

	/// <summary>
	/// Facebook ids from the last successful friend load; it is cleared and rebuilt on each load,
	/// so friends no longer returned disappear.
	/// </summary>
	private List<string> friendIds = new List<string>();

	public void Login()
	{
		if (!FB.IsLoggedIn)
		{
			MainUIController.Instance.ShowWaitingSpinner();

			tryingToConnectToFacebook = true;
            // The spinner shown above stays up until a callback hides it:
            // OnLoginWithReadPermissionsComplete on cancel or error,
            // HandleOnUserDataRequestCompleteAction on failure, or HandleOnFriendsDataLoaded.
            FB.LogInWithReadPermissions(new List<string>() { "public_profile", "user_friends" }, OnLoginWithReadPermissionsComplete);
		}
	}

	public void Logout()
	{
		tryingToConnectToFacebook = false;

		SA_Singleton<SPFacebook>.Instance.Logout();
	}

	public bool IsLoggedInFacebook()
	{
		return FB.IsLoggedIn;
	}

	public bool IsTryingToConnectToFacebook()
	{
		return tryingToConnectToFacebook;
	}

	public bool HasReceiveLoginReward()
	{
		return PlayerPrefs.HasKey("HasFacebookLoginReward");
	}

	public void LoadFriendList()
	{		
		if (FB.IsLoggedIn)
		{
			SA_Singleton<SPFacebook>.Instance.LoadFrientdsInfo(friendsLimit);
		}
	}

	public void FacebookInvite (string url) {
		AndroidSocialGate.StartShareIntent(ScriptLocalization.Get("Facebook.ShareIntent.Caption"), 
			                                   ScriptLocalization.Get("Facebook.ShareIntent.Message") + " " + url,
			                                   "com.facebook.orca");
	}

	public void NativeInvite (string url) {
		AndroidSocialGate.StartShareIntent(ScriptLocalization.Get("Facebook.ShareIntent.Caption"), 
			                                   ScriptLocalization.Get("Facebook.ShareIntent.Message") + " " + url,
			                                   string.Empty);
	}

	public void RefreshFriendList()
	{
		if (friendIds.Count > 0)
		{
			if (NetworkController.Instance == null)
				return;
		
			NetworkController.Instance.FindFriends(friendIds.ToArray());
		}
	}


	private void Awake()
	{
		Instance = this;
        // Default Photon identity built from the device's unique id; ConnectToPhoton replaces it
        // with Facebook credentials after user data loads.
        PhotonNetwork.AuthValues = new AuthenticationValues(Helpers.GetUniqueID());
        FB.Init(OnInitComplete, OnHideUnity);
	}

    private void OnEnable()
    {
		SaveController.OnSaveGameLoaded += OnSaveGameLoaded;
    }

	private void OnDisable()
	{
		SaveController.OnSaveGameLoaded -= OnSaveGameLoaded;
	}

	private void OnInitComplete()
	{
		FB.ActivateApp();
		SPFacebook.OnFriendsDataRequestCompleteAction += HandleOnFriendsDataLoaded;
		SPFacebook.OnUserDataRequestCompleteAction += HandleOnUserDataRequestCompleteAction;
		// Covers a session that is already logged in when init completes: Login is not called, so
		// user data is requested here to reach the same Photon connection path.
		if (FB.IsLoggedIn)
		{
			SA_Singleton<SPFacebook>.Instance.LoadUserData();			
		}
	}


	private void OnHideUnity(bool isGameShown)
	{
		DebugController.Log("Is game showing? " + isGameShown);
	}

	private void OnLoginWithReadPermissionsComplete(ILoginResult result)
    {
		// Cancel or error only hides the spinner; the logged-in check below runs regardless.
		if (result.Cancelled || !string.IsNullOrEmpty(result.Error))
		{
			MainUIController.Instance.HideWaitingSpinner();
		}
		if (FB.IsLoggedIn)
		{
			tryingToConnectToFacebook = false;

			SA_Singleton<SPFacebook>.Instance.LoadUserData();
		}
    }

	private void HandleOnUserDataRequestCompleteAction(FB_Result obj)
	{
		if (obj.Error == null)
		{
			// Only a name still equal to the localized default is replaced by the Facebook first
			// name, so a name the player changed is kept.
			if (Player.Instance.PlayerName == ScriptLocalization.Get("Player.Name"))
			{
				Player.Instance.PlayerName = SA_Singleton<SPFacebook>.Instance.userInfo.FirstName;
			}

			ConnectToPhoton();
            // Analytics event tracked after each successful user-data load.
            com.adjust.sdk.AdjustEvent adjustEvent = new com.adjust.sdk.AdjustEvent("pufrx9");
            com.adjust.sdk.Adjust.trackEvent(adjustEvent);
		}
		else
		{
			MainUIController.Instance.HideWaitingSpinner();
		}
	}

	private void HandleOnFriendsDataLoaded (FB_Result res) 
	{
		if (res.Error == null)
		{
			friendIds.Clear();
			List<FB_UserInfo> friends = SA_Singleton<SPFacebook>.Instance.friendsList;
			foreach (FB_UserInfo finfo in friends)
			{
				friendIds.Add(finfo.Id);
			}
			RefreshFriendList();

			if (OnFriendsLoaded != null)
				OnFriendsLoaded();

			ServerCommunicationController.Instance.UpdateUser();
		}
		// Hidden whether or not the load succeeded, which ends the spinner started by Login.
		MainUIController.Instance.HideWaitingSpinner();
		
	}

	private void ConnectToPhoton()
	{
		// A fresh AuthenticationValues discards the device-id identity set in Awake; the Facebook
		// id serves as both UserId and the username parameter, and the current access token is the
		// token parameter.
		PhotonNetwork.AuthValues = new AuthenticationValues();
		PhotonNetwork.AuthValues.AuthType = CustomAuthenticationType.Facebook;
		PhotonNetwork.AuthValues.UserId = SA_Singleton<SPFacebook>.Instance.userInfo.Id;
		
		PhotonNetwork.AuthValues.AddAuthParameter("username", SA_Singleton<SPFacebook>.Instance.userInfo.Id);
		PhotonNetwork.AuthValues.AddAuthParameter("token", Facebook.Unity.AccessToken.CurrentAccessToken.TokenString);

			

		// Disconnecting first makes the following connection use the new credentials.
		NetworkController.Instance.DisconnectFromServer();
		NetworkController.Instance.ConnectToPhoton();

	}
		
	private void OnSaveGameLoaded()
	{
		GiveFacebookLoginReward();
	}

	private void GiveFacebookLoginReward()
	{
		// Runs on every save-game load but grants only once per device, because the PlayerPrefs
		// key, also read by HasReceiveLoginReward, blocks later grants; a login made after the
		// save loaded is not rewarded until a later load.
		if (IsLoggedInFacebook() && !PlayerPrefs.HasKey("HasFacebookLoginReward"))
		{
			// Give reward
			Player.Instance.AddReward(new Reward(RewardType.Rubies, 5));

			// Give unlimited legion
			LegionController.Instance.OnInappItemPurchased("tinyarmy.legionlimit.infinite.24h", System.DateTime.Now);

			// Saved at once so the reward is not granted again if the app stops before PlayerPrefs
			// would otherwise be written.
			PlayerPrefs.SetInt("HasFacebookLoginReward", 1);
			PlayerPrefs.Save();
		}
	}
}
