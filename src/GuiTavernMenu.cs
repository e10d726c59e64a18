/*
 * Drives the tavern's friends panel: a Facebook connect button, an invite button, and a list of
 * Facebook friends with online status from Photon. While enabled, it listens to NetworkController
 * events. A friend list update clears and rebuilds the rows, and joining the lobby while logged
 * into Facebook swaps the connect button for the invite button. On enable, if the player is logged
 * in and Photon is connected, it shows a spinner and requests the friend list.
 */
using UnityEngine;

using UnityEngine.UI;

public class GuiTavernMenu : MonoBehaviour
{

    #region UI FIELDS
    [SerializeField]
    private GameObject FriendsListContent;

    [SerializeField]
    private GameObject FriendsListItem;

	[SerializeField]
	private GameObject ButtonFacebookConnect;

	[SerializeField]
	private GameObject ButtonFriendsInvite;
	#endregion

	#region GUI BUTTON FUNCTIONS
    public void ActionFacebookConnect()
    {
        // Login is only tried when the network is reachable; otherwise the no-connection feedback
        // screen opens instead.
        if (Application.internetReachability != NetworkReachability.NotReachable)
			FacebookController.Instance.Login();
        else
            UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.NoInternetConnection);
    }

    public void ActionFriendsInvite()
    {

    }

    public void ActionClose()
    {
        MainUIController.Instance.OpenScreen(GameScreen.MainScreen);
    }
	#endregion

	#region Monobehaviour functions
	private void OnEnable()
    {
        //register eventhandler
        NetworkController.OnFriendListUpdate += HandleOnFriendListUpdate;
        NetworkController.OnConnectToLobby += HandleOnConnectToLobby;

        // A login already in progress shows the spinner right away.
        if (FacebookController.Instance.IsTryingToConnectToFacebook())
            MainUIController.Instance.ShowWaitingSpinner();

        // Both a Facebook login and a Photon connection are needed before the friend list is
        // requested.
        if (FacebookController.Instance.IsLoggedInFacebook() && PhotonNetwork.connected)
        {
            MainUIController.Instance.ShowWaitingSpinner();
            FacebookController.Instance.LoadFriendList();

            SwitchFacebookConnectToInviteButton();
        }
    }

    private void OnDisable()
    {
        NetworkController.OnFriendListUpdate -= HandleOnFriendListUpdate;
        NetworkController.OnConnectToLobby -= HandleOnConnectToLobby;
    }

	#endregion


	#region Eventhandler
	private void HandleOnFriendListUpdate()
    {
        // Clearing first keeps each update from adding rows on top of the old ones.
        ClearFriendsList();
        InitFriendList();
    }

    private void HandleOnConnectToLobby()
    {
        if (FacebookController.Instance.IsLoggedInFacebook())
            SwitchFacebookConnectToInviteButton();
    }

	#endregion

	#region Private Helpers
	private void InitFriendList()
    {
        if (PhotonNetwork.Friends != null)
        {
            int i = 0;
            // Status is read by position: the i-th Facebook friend takes the online flag of
            // PhotonNetwork.Friends[i].
            foreach (FB_UserInfo friend in SA_Singleton<SPFacebook>.instance.friendsList)
            {
                string status;
                if (PhotonNetwork.Friends[i].IsOnline)
                    status = "online";
                else
                    status = "offline";

                AddFriendsListItem(friend.Name, friend.GetProfileUrl(FB_ProfileImageSize.square), status);

                ++i;
            }
        }
    }

    private void AddFriendsListItem(string friendsName, string avatarURL, string friendsStatus)
    {
        FriendsListItemData itemData = new FriendsListItemData(friendsName, avatarURL, friendsStatus);
        GameObject go = Instantiate(FriendsListItem, Vector3.zero, base.gameObject.transform.rotation) as GameObject;
        // SetParent keeps the world transform by default, so the scale is reset to one afterwards.
        go.transform.SetParent(FriendsListContent.transform);
        go.transform.localScale = Vector3.one;
        FriendsListItem goItem = go.GetComponent<FriendsListItem>();
        goItem.ParseFriendsListData(itemData);
    }

    private void ClearFriendsList()
    {
        foreach (Transform child in FriendsListContent.transform)
        {
            // Destroy is deferred to the end of the frame, so removing children while iterating
            // the transform does not skip any.
            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Hides the facebook connect button. Activates the facebook invite button
    /// </summary>
    private void SwitchFacebookConnectToInviteButton()
    {
        ButtonFacebookConnect.SetActive(false);
        ButtonFriendsInvite.SetActive(true);
    }

    #endregion 
}
