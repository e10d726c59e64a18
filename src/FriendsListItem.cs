/*
 * A single list row that shows a plain friend, a player or a room invitation, with Invite, Join
 * and Remove buttons. Each of the three Init/Parse methods sets the row's texts and avatar and
 * decides which buttons are visible. Awake wires the buttons once. Each click handler looks for a
 * GuiLobbyMenu above the row and acts through it, or falls back to GuiMainscreen when there is
 * none. The stored playerData and roomInfo, set by the init calls, decide what a click does.
 */
using UnityEngine;
using UnityEngine.UI;

public class FriendsListItem : MonoBehaviour
{
    #region memeber data
   
    #region serialized members

    [SerializeField] private Text friendName;
    [SerializeField] private Image avatar;
    [SerializeField] private Text friendsStatus;
    [SerializeField] private Text friendsLevel;
    [SerializeField] private Button buttonInvite;
    [SerializeField] private Button buttonJoin;
    [SerializeField] private Button buttonRemove;

    #endregion

    #region private members

    /// <summary>
    /// Set only by InitPlayerItem; the invite and join handlers do nothing for it while it is null,
    /// and OnRemoveInvite passes it to the lobby menu as is.
    /// </summary>
    private FriendInfo friendInfo;
    private PlayerData playerData;
    /// <summary>
    /// Set only by InitInvitation; OnPlayerJoin opens the lobby of this room by name whenever it is
    /// non-null.
    /// </summary>
    private RoomInfo roomInfo;

    #endregion

    #endregion

    #region public API

    /// <summary>
    /// Shows a plain friend entry: all three buttons are hidden and the level is blanked. The
    /// avatar loads asynchronously in a coroutine, so it appears after the texts.
    /// </summary>
    public void ParseFriendsListData(FriendsListItemData data)
    {
        buttonInvite.gameObject.SetActive(false);
        buttonRemove.gameObject.SetActive(false);
        buttonJoin.gameObject.SetActive(false);
        friendName.text = data.FriendName;
        friendsLevel.text = string.Empty;
        friendsStatus.text = data.FriendsStatus;
        StartCoroutine(Helpers.LoadImage(avatar, data.AvatarURL));
    }

    /// <summary>
    /// Fills the row from player data. Remove is visible exactly when the player is already
    /// invited. In that case Invite and Join are not touched and keep whatever state the row had
    /// before.
    /// </summary>
    public void InitPlayerItem(PlayerData player, bool invited, bool canJoin)
    {
        playerData = player;
        friendName.text = playerData.PlayerName;
        friendsStatus.text = playerData.PlayerNation.ToString();
        // A positive level shows as "Lv " plus the number, so level 7 gives "Lv 7". Zero or below
        // leaves the label empty.
        if (playerData.PlayerLevel > 0)
        {
            friendsLevel.text = "Lv " + playerData.PlayerLevel.ToString("D");
        }
        else
        {
            friendsLevel.text = string.Empty;
        }        
        // Unity refuses to start a coroutine on an inactive GameObject, so a row filled while
        // hidden keeps its previous avatar.
        if(this.gameObject.activeInHierarchy)
        {
            StartCoroutine(Helpers.LoadImage(avatar, playerData.AvatarUrl));
        }
        buttonRemove.gameObject.SetActive(invited);
        if (!invited)
        {
            // Offline and Online players get Invite only. A Playing player gets Join only when
            // canJoin is true. Any other status leaves both buttons unchanged.
            switch (player.PlayerStatus)
            {
                case PlayerStatus.Offline:
                    buttonInvite.gameObject.SetActive(true);
                    buttonJoin.gameObject.SetActive(false);
                    break;
                case PlayerStatus.Online:
                    buttonInvite.gameObject.SetActive(true);
                    buttonJoin.gameObject.SetActive(false);
                    break;
                case PlayerStatus.Playing:
                    buttonInvite.gameObject.SetActive(false);
                    buttonJoin.gameObject.SetActive(canJoin);
                    break;
            }
        }
    }

    /// <summary>
    /// Shows a room invitation with only Join visible. The room's "Host" custom property is matched
    /// against the Facebook friend list. A match shows the friend's first name and square profile
    /// picture; otherwise the raw host value is shown and the avatar is left as it was.
    /// </summary>
    public void InitInvitation(RoomInfo roomInvite)
    {
        buttonInvite.gameObject.SetActive(false);
        buttonRemove.gameObject.SetActive(false);
        buttonJoin.gameObject.SetActive(true);
        this.roomInfo = roomInvite;
        string host = roomInfo.customProperties["Host"] as string;
        FB_UserInfo friend = SA_Singleton<SPFacebook>.Instance.GetFriendById(host);
        if (friend != null)
        {
            friendName.text = friend.FirstName;
            StartCoroutine(Helpers.LoadImage(avatar, friend.GetProfileUrl(FB_ProfileImageSize.square)));
        }
        else
        {
            friendName.text = host;
        }
        friendsLevel.text = string.Empty;
        // Shows occupancy as current over maximum, for example 3 players in an 8-slot room reads
        // "3/8".
        friendsStatus.text = roomInfo.playerCount + "/" + roomInfo.maxPlayers;
    }

    #endregion

    #region monobehaviour methods

    /// <summary>
    /// Listeners are added once per instance here, so the init methods can be called again on a
    /// reused row without stacking duplicate handlers.
    /// </summary>
    void Awake()
    {
        buttonInvite.onClick.AddListener(OnInvitePlayer);
        buttonJoin.onClick.AddListener(OnPlayerJoin);
        buttonRemove.onClick.AddListener(OnRemoveInvite);
    }

    #endregion

    #region private methods

    /// <summary>
    /// Inside a lobby it invites directly; elsewhere it asks the main screen to open the lobby and
    /// invite this player.
    /// </summary>
    void OnInvitePlayer()
    {
        if (playerData != null)
        {
            GuiLobbyMenu menu = GetComponentInParent<GuiLobbyMenu>();
            if (menu == null)
            {
                GuiMainscreen.Instance.ActionOpenLobbyAndInviteFriend(playerData);
            }
            else
            {
                menu.ActionInvitePlayer(playerData);
            }
        }
    }

    /// <summary>
    /// Outside a lobby it opens the player's room and returns early. Inside a lobby it opens the
    /// room for a Playing player, or invites any other player. It then falls through to the
    /// roomInfo check below.
    /// </summary>
    void OnPlayerJoin()
    {
        if (playerData != null)
        {
            GuiLobbyMenu menu = GetComponentInParent<GuiLobbyMenu>();
            if (menu == null)
            {
                GuiMainscreen.Instance.ActionOpenLobby(playerData.RoomName);
                return;
            }
            else
            {
                if (playerData.PlayerStatus == PlayerStatus.Playing)
                {
                    menu.InitLobbyForRoom(playerData.RoomName);
                }
                else
                {
                    menu.ActionInvitePlayer(playerData);
                }
            }
        }
        if (roomInfo != null)
        {
            GuiMainscreen.Instance.ActionOpenLobby(roomInfo.name);
        }
    }

    /// <summary>
    /// Does nothing outside a lobby menu. The removal request carries playerData, which is null
    /// unless InitPlayerItem ran.
    /// </summary>
    void OnRemoveInvite()
    {
        GuiLobbyMenu menu = GetComponentInParent<GuiLobbyMenu>();
        if (menu == null)
        {
            return;
        }
        menu.ActionRemoveInvite(playerData);
    }

    #endregion
}

#region custom classes

#region friends list item data

/// <summary>
/// Plain value holder consumed by ParseFriendsListData.
/// </summary>
public class FriendsListItemData
{
    public string FriendName;
    public string AvatarURL;
    public string FriendsStatus;

    public FriendsListItemData(string friendsName, string avatarURL, string friendsStatus)
    {
        this.FriendName = friendsName;
        this.AvatarURL = avatarURL;
        this.FriendsStatus = friendsStatus;
    }
}

#endregion

#endregion
