/*
 * Keeps one persistent Photon network manager alive across scene loads that connects to Photon or
 * falls back to offline mode, creates or joins match rooms, and republishes connection, lobby,
 * room and friend changes through static events. Room entry runs as coroutines that load the play
 * scene, wait for UnitCreator to exist, and then create, join or random-join a room. Photon then
 * calls methods here by name, such as OnJoinedRoom, which claim a color slot through the shared
 * "Slots" room property and publish player properties. After the match countdown the master client
 * sends a Heartbeat RPC at a fixed rate, and other clients treat a long silence as a connection
 * failure. Game event subscriptions are added in OnEnable and removed in OnDisable, and OnEnable
 * also starts the first connection attempt.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class NetworkController : Photon.MonoBehaviour
{
    /// <summary>
    /// Only two handler types carry data: the current Photon player list and the new offline flag.
    /// The rest are plain signals.
    /// </summary>
    public delegate void OnConnectToLobbyHandler();
    public delegate void OnConnectToRoomHandler();
    public delegate void OnRoomListUpdateHandler();
    public delegate void OnFriendListUpdateHandler();
    public delegate void OnPrepareToConnectToRoomHandler();
    public delegate void OnUpdatePlayersInRoomHandler(PhotonPlayer[] players);
    public delegate void OnPlayerIsOfflineHandler(bool isOffline);

    /// <summary>
    /// These events are static, so subscribers need no reference to the component. Every raise site
    /// here checks for null first.
    /// </summary>
    public static event OnPrepareToConnectToRoomHandler OnPrepareToConnectToRoom;
    public static event OnConnectToRoomHandler OnConnectToRoom;
    public static event OnConnectToLobbyHandler OnConnectToLobby;
    public static event OnRoomListUpdateHandler OnRoomListUpdate;
    public static event OnFriendListUpdateHandler OnFriendListUpdate;
    public static event OnUpdatePlayersInRoomHandler OnUpdatePlayersInRoom;
    public static event OnPlayerIsOfflineHandler OnPlayerIsOffline;

    /// <summary>
    /// Assigned in OnEnable, so it points at whichever component was enabled most recently.
    /// </summary>
    public static NetworkController Instance;


    /// <summary>
    /// Every non-tutorial room entry loads this scene through PhotonNetwork.LoadLevel before it
    /// creates or joins the room.
    /// </summary>
    private const string PlayScene = "SwarmPrototype_scene";

    /// <summary>
    /// Set to true by CreateNewRoom and CreateTutorialRoom. Set to false on every join-by-name or
    /// random-join path.
    /// </summary>
    public bool IsCreatedNewRoom;

    [HideInInspector]
    public int JoinThisRoomIn;

    /// <summary>
    /// Written into the "Version" room property. GetRoomInfo only returns rooms whose "Version"
    /// equals this value.
    /// </summary>
    public int MatchVersionCode = 1;

    /// <summary>
    /// Id of the slot which the local player has occupied
    /// </summary>
    public int UsedSlot = -1;

    /// <summary>
    /// When true, CreateNewRoom closes and hides the room, and the master skips reopening it in the
    /// JoinRoom coroutine.
    /// </summary>
    [SerializeField]
    private bool isPrivateRoom;

    /// <summary>
    /// When set, ConnectToPhoton forces offline mode whatever the network reachability is.
    /// </summary>
    [SerializeField]
    private bool debugOfflineMode;

    /// <summary>
    /// When not empty, rooms named "Room_" plus this value are created by CreateNewRoom and
    /// searched for first by GetRoomInfo.
    /// </summary>
    [SerializeField]
    private string overrideJoinThisRoom;


    /// <summary>
    /// When no room is given and no one is invited, true creates a fresh room and false tries a
    /// random join filtered by matchmaking tier.
    /// </summary>
    [SerializeField]
    private bool createOwnRoom = true;

    /// <summary>
    /// Backing field for UseOfflineMode. Setting it directly skips the disconnect and the event
    /// that the property setter performs.
    /// </summary>
    [SerializeField]
    private bool useOfflineMode;

    /// <summary>
    /// playmode: true, if the master client is exchanged on low performance to prevent disconnects (only once at a time)
    /// </summary>
    public bool UseMasterClientExchange = true;

    /// <summary>
    /// Null until SetGameJoinedTime first runs. GetTimeInGame measures elapsed seconds from it.
    /// </summary>
    public long? GameJoinedTime;

    /// <summary>
    /// When true, the next OnConnectionFail only clears this flag and returns without reporting
    /// anything. OnJoinedRoom also clears it.
    /// </summary>
    public bool IsActiveLeaveRoom;
    /// <summary>
    /// Set by OnConnectionFail and cleared again when the lobby is joined.
    /// </summary>
    public bool IsConnectionLost;

    /// <summary>
    /// Rebuilt on each room list update from rooms whose "Invited" text contains the local Facebook
    /// id. invitedToRoom keeps the last match found.
    /// </summary>
    private List<RoomInfo> invitationList = new List<RoomInfo>();
    private RoomInfo invitedToRoom;

    /// <summary>
    /// All three lists are cleared and refilled together by FilterFriends. playingFriends is a
    /// subset of the online friends.
    /// </summary>
    private List<PlayerData> onlineFriends = new List<PlayerData>();
    private List<PlayerData> offlineFriends = new List<PlayerData>();
    private List<PlayerData> playingFriends = new List<PlayerData>();

    /// <summary>
    /// Becomes true 10 seconds after the match countdown ends. It becomes false again when the
    /// round finishes or the Empty screen is shown.
    /// </summary>
    private bool canChangeMasterClient;

    /// <summary>
    /// The setter disconnects a live connection before switching PhotonNetwork.offlineMode on. It
    /// raises OnPlayerIsOffline on every assignment, even when the value does not change.
    /// </summary>
    public bool UseOfflineMode
    {
        get { return useOfflineMode; }
        private set
        {
            useOfflineMode = value;

            // The disconnect comes first, so offline mode is only enabled after the live
            // connection is dropped.
            if (PhotonNetwork.connected && useOfflineMode)
            {
                PhotonNetwork.Disconnect();
            }

            PhotonNetwork.offlineMode = value;

            if (NetworkController.OnPlayerIsOffline != null)
            {
                NetworkController.OnPlayerIsOffline.Invoke(useOfflineMode);
            }
        }
    }

    /// <summary>
    /// DontDestroyOnLoad keeps this component and its room state alive while the code moves between
    /// PlayScene, the tutorial scenes and "Empty".
    /// </summary>
    private void OnEnable()
    {
        Instance = this;
        DontDestroyOnLoad(gameObject);

        // Photon serializes observed PhotonViews twice per second.
        PhotonNetwork.sendRateOnSerialize = 2;

        LeaderboardController.OnLeaderboardChanged += HandleOnLeaderboardChanged;
        FacebookController.OnFriendsLoaded += HandleOnFriendsLoaded;

        Player.OnNationChanged += HandleOnNationChanged;
        Nation.OnNationLevelUp += HandleOnNationLevelUp;

        SaveController.OnSaveGameLoaded += HandleOnSavegameLoaded;
        UpgradeController.OnUpgradeFinished += HandleOnUpgradeFinished;

        MainUIController.OnGameScreenChanged += HandleOnGameScreenChanged;

        PerformanceMonitorController.OnPerformanceViolation += HandleOnPerformanceViolation;

        LogoAnimationCanvas.OnMatchCountdownEnded += HandleOnMatchCountdownEnded;
        LeaderboardController.OnRoundFinished += HandleOnRoundFinished;

        // A new connection attempt starts each time the component is enabled, after every handler
        // is subscribed.
        ConnectToPhoton();
    }

    private void OnDisable()
    {
        // Stops any room-entry or leave coroutine that is still waiting, then removes every
        // subscription that OnEnable added.
        StopAllCoroutines();

        LeaderboardController.OnLeaderboardChanged -= HandleOnLeaderboardChanged;
        FacebookController.OnFriendsLoaded -= HandleOnFriendsLoaded;

        Player.OnNationChanged -= HandleOnNationChanged;
        Nation.OnNationLevelUp -= HandleOnNationLevelUp;

        SaveController.OnSaveGameLoaded -= HandleOnSavegameLoaded;
        UpgradeController.OnUpgradeFinished -= HandleOnUpgradeFinished;

        MainUIController.OnGameScreenChanged -= HandleOnGameScreenChanged;

        PerformanceMonitorController.OnPerformanceViolation -= HandleOnPerformanceViolation;

        LogoAnimationCanvas.OnMatchCountdownEnded -= HandleOnMatchCountdownEnded;
        LeaderboardController.OnRoundFinished -= HandleOnRoundFinished;
    }

    private void HandleOnMatchCountdownEnded()
    {
        // StartHeartbeat does nothing on non-master clients, so only the master starts sending
        // here.
        StartHeartbeat();

		// Master client exchange is only allowed after the first 10 seconds
		Invoke("ActivateMasterClientCheck", 10);
    }

	/// <summary>
	/// Called through Invoke by its name string, so renaming it would silently stop the master
	/// exchange from ever being enabled.
	/// </summary>
	void ActivateMasterClientCheck()
    {
        canChangeMasterClient = true;
    }

    private void HandleOnRoundFinished(PhotonPlayer playerWhoWon)
    {
		
		// As this is the end of the match, we no longer allow master client switch
        canChangeMasterClient = false;
		
        // Non-master clients keep checking in FixedUpdate for as long as RequieresHeartbeat
        // returns true.
        StopHeartbeat();
    }

    /// <summary>
    /// Passes the master role to the player listed after the local one and wraps to the start of
    /// the list. With IDs [4,7,9] and local ID 7, the loop stops at index 1, which becomes 2, so
    /// player 9 is chosen. With local ID 9, index 3 is out of range and wraps to 0, so player 4 is
    /// chosen. If the local ID is missing, the count runs past the end and also wraps to 0.
    /// </summary>
    private void HandleOnPerformanceViolation()
    {
        if (UseMasterClientExchange == false)
            return;

        if (PhotonNetwork.room == null)
            return;

        if (canChangeMasterClient == false)
            return;

        if (PhotonNetwork.isMasterClient == true)
        {
            // The guards above mean the role only moves when the exchange is enabled, a room
            // exists, the 10-second window is open and the local client is the master.
            int nextMasterId = 0;

            foreach (PhotonPlayer player in PhotonNetwork.playerList)
            {
                if (player.ID == PhotonNetwork.player.ID) // found our own id in the list of players, so we use the id after ours
                {
                    break;
                }

                nextMasterId++;
            }

            nextMasterId++; // check next player in list

            if (nextMasterId >= PhotonNetwork.playerList.Length) // if we reached the end, start at the beginning again
            {
                nextMasterId = 0;
            }

            PhotonNetwork.SetMasterClient(PhotonNetwork.playerList[nextMasterId]);
        }
    }

    private void HandleOnGameScreenChanged(GameScreen screen)
    {
        if(screen == GameScreen.Empty || screen == GameScreen.Lobby)
        {
            // Clearing lastReceivedHeartbeat makes GetTimeSinceLastHeartbeat return -1, so no
            // timeout fires until a new heartbeat arrives in the next match.
            StopHeartbeat();
            lastReceivedHeartbeat = null;
        }

        if (screen == GameScreen.Empty)
        {
            // Going back to the Empty screen in offline mode is a point where the code tries to
            // connect again.
            if (UseOfflineMode == true)
            {
                ConnectToPhoton();
            }

            canChangeMasterClient = false;
        }
    }

    #region Connection
    //react on activation of apps
    private void OnApplicationPause(bool isPause)
    {
        // Resuming the app starts a reconnect. Pausing while in an online room is reported as a
        // server disconnect. SwitchToOfflineMode runs afterwards because OnConnectionFail returns
        // early without going offline when IsActiveLeaveRoom was set.
        if (!isPause)
        {
            ConnectToPhoton();
        } else if (!PhotonNetwork.offlineMode && PhotonNetwork.room != null) {
			OnConnectionFail(DisconnectCause.DisconnectByServer);
			SwitchToOfflineMode();
		}
    }

    [ContextMenu("ConnectToPhoton")]
    public void ConnectToPhoton()
    {
        // Offline mode is recomputed from reachability on every call. Each assignment here and in
        // SwitchToOfflineMode raises OnPlayerIsOffline again, so one call can raise it up to three
        // times.
        UseOfflineMode = Application.internetReachability == NetworkReachability.NotReachable;

        if (debugOfflineMode)
        {
            UseOfflineMode = debugOfflineMode;
        }

        if (UseOfflineMode)
        {
            SwitchToOfflineMode();
        }

        if (!PhotonNetwork.connected)
        {
            // The bundle version is passed as the Photon game version, so only clients with the
            // same bundle version are matched with each other.
            PhotonNetwork.ConnectUsingSettings(Helpers.GetBundleVersion());
        }
    }

    /// <summary>
    /// Photon calls this by name on a connection failure, and pause handling and the heartbeat
    /// check call it directly. Unless a leave is active, it shows the lost-connection UI, stops the
    /// battle timer, marks the connection lost, switches to offline mode and logs an analytics
    /// event with the cause.
    /// </summary>
    private void OnConnectionFail(DisconnectCause cause)
    {
		if (IsActiveLeaveRoom) {
			DebugController.Log ("Is user left room active!");
			IsActiveLeaveRoom = false;
			return;
		}

        DebugController.Log("Error: " + cause);

        if (GUIController.Instance != null)
        {
            GUIController.Instance.ShowLostConnectionUI();
        }

        TimeController.Instance.StopBattleTimer();
        IsConnectionLost = true;

        UseOfflineMode = true;

        AnalyticsController.Instance.LogEvent("ConnectionFail", "Cause", cause.ToString(), true);
    }

    [ContextMenu("SwitchToOfflineMode")]
    public void SwitchToOfflineMode()
    {
        UseOfflineMode = true;
    }

    //call from facebook controller on facebook login
    public void FindFriends(string[] ids)
    {
        // A null id array is ignored. Otherwise Photon answers later through OnUpdatedFriendList,
        // which calls FilterFriends.
        if (ids == null)
            return;

        PhotonNetwork.FindFriends(ids);
    }

    /// <summary>
    /// Only the keys listed for the lobby appear on RoomInfo entries in the room list. GetRoomInfo
    /// reads Version and MatchMakingTier, JoinRandomRoom filters on MatchMakingTier, and
    /// invitations are found through Invited. "Seed" and "Slots" are not listed, so they are only
    /// seen inside the room.
    /// </summary>
    private static RoomOptions GetNewRoomOptions(byte maxPlayerCount, bool isVisible)
    {
        return new RoomOptions()
        {
            isVisible = isVisible,
            maxPlayers = maxPlayerCount,
            customRoomPropertiesForLobby = new string[] { "Version", "Host", "Players", "Invited", "OpenRoomServerTimestamp", "MatchMakingTier"}
        };
    }

    /// <summary>
    /// Photon calls this when the lobby is joined, which also happens again after leaving a room.
    /// It refreshes friends and the offline flag, then, if LeaveAndJoinNewRoomAfterDelay queued a
    /// room name, loads the play scene and joins or creates that room.
    /// </summary>
    private void OnJoinedLobby()
    {
        FacebookController.Instance.LoadFriendList();

        IsConnectionLost = false;

        Debug.Log("OnJoinedLobby");

        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            UseOfflineMode = true;
        }
        else
        {
            UseOfflineMode = false;
        }

        if (NetworkController.OnConnectToLobby != null)
        {
            NetworkController.OnConnectToLobby();
        }

        if (IsJoinNewRoom)
        {
            IsJoinNewRoom = false;
            PlayerColors.ResetColorSlots(); // clear any color slot occupations (needed when the player already is ingame via fb invite and joins another room via join room)
            PhotonNetwork.LoadLevel(PlayScene);

            RoomOptions roomOptions = GetNewRoomOptions(Balancing.Instance.MaxPlayersPerRoomCount, true);
            // The follow-up room starts closed and hidden. The master reopens it in the JoinRoom
            // coroutine unless isPrivateRoom is set.
            roomOptions.isOpen = false;
            roomOptions.isVisible = false;

            // Room properties are built with no invitations, so Invited starts as an empty string.
            roomOptions.customRoomProperties = GetCustomProperties(new List<PlayerData>());

            PhotonNetwork.JoinOrCreateRoom(joinThisNewRoom, roomOptions, TypedLobby.Default);

            // GameJoinedTime is only stamped inside this listener check, so it is updated only
            // when OnConnectToRoom has subscribers.
            if (NetworkController.OnConnectToRoom != null)
            {
                SetGameJoinedTime();
                NetworkController.OnConnectToRoom();
            }
        }
    }

    /// <summary>
    /// Stores the current UTC time as seconds through the TotalSeconds extension on DateTime.
    /// GetTimeInGame subtracts it from a later reading.
    /// </summary>
    private void SetGameJoinedTime()
    {
        GameJoinedTime = DateTime.UtcNow.TotalSeconds();
    }

    /// <summary>
    /// Photon calls this when the lobby room list changes. With Facebook logged in, an invitation
    /// is any room whose Invited text contains the user's Facebook id. For example, "x | 42 | "
    /// contains "42". invitedToRoom is not cleared when nothing matches.
    /// </summary>
    private void OnReceivedRoomListUpdate()
    {
        if (FacebookController.Instance != null)
        {
            FacebookController.Instance.RefreshFriendList();

            if (FacebookController.Instance.IsLoggedInFacebook())
            {
                invitationList.Clear();

                RoomInfo[] roomInfos = PhotonNetwork.GetRoomList();

                foreach (RoomInfo roomInfo in roomInfos)
                {
                    if (roomInfo == null) continue;

                    var props = roomInfo.customProperties;

                    if (!props.ContainsKey("Invited")) continue;

                    string invitedPlayers = props["Invited"] as string;

                    if (SPFacebook.Instance != null && SPFacebook.Instance.userInfo != null && !string.IsNullOrEmpty(invitedPlayers))
                    {
                        if (invitedPlayers.Contains(SPFacebook.Instance.userInfo.Id))
                        {
                            invitationList.Add(roomInfo);
                            invitedToRoom = roomInfo;
                        }
                    }
                }
            }
        }

        if (NetworkController.OnRoomListUpdate != null)
        {
            NetworkController.OnRoomListUpdate();
        }
    }

    /// <summary>
    /// Photon calls this after FindFriends returns results.
    /// </summary>
    private void OnUpdatedFriendList()
    {
        FilterFriends();
    }
    #endregion

    /// <summary>
    /// OnConnectToLobby is raised here and again in OnJoinedLobby, so one connection can notify
    /// subscribers twice.
    /// </summary>
    private void OnConnectedToMaster()
    {
        if (NetworkController.OnConnectToLobby != null)
        {
            NetworkController.OnConnectToLobby();
        }
    }

    #region Room

    /// <summary>
    /// A pending room name and flag written by LeaveAndJoinNewRoomAfterDelay and consumed by
    /// OnJoinedLobby. LeaveRoom clears the flag.
    /// </summary>
    private string joinThisNewRoom;
    private bool IsJoinNewRoom;
    /// <summary>
    /// When true, the JoinRoom coroutine starts the logo animation timer once and then clears this
    /// flag.
    /// </summary>
    private bool isJoinRoomAfterRespawn;

    /// <summary>
    /// Public entry point for matches. A null roomInfo means create a room or join a random one,
    /// and a given room is joined by its name.
    /// </summary>
    public void JoinOrCreateRoom(RoomInfo roomInfo, List<PlayerData> invitedPlayerDatas, bool afterRespawn = false)
    {
        isJoinRoomAfterRespawn = afterRespawn;
        StartCoroutine(LoadLevelAndConnectToRoom(roomInfo, invitedPlayerDatas));
    }

    /// <summary>
    /// Clears the color slots, waits one frame, loads the play scene, then polls every 0.1 s until
    /// UnitCreator.Instance exists. The loop ends at once if an instance already exists. A client
    /// that is not connected by then goes offline before the room call.
    /// </summary>
    IEnumerator LoadLevelAndConnectToRoom(RoomInfo roomInfo, List<PlayerData> invitedPlayerDatas)
    {
        PlayerColors.ResetColorSlots(); // clear any color slot occupations (needed when the player already is ingame via fb invite and joins another room via join room)

        yield return new WaitForEndOfFrame();

        PhotonNetwork.LoadLevel(PlayScene);

        while (UnitCreator.Instance == null)
        {
            yield return new WaitForSeconds(0.1f);
        }

        if (!PhotonNetwork.connected)
            SwitchToOfflineMode();

        if (roomInfo == null)
        {
            // A room is created when createOwnRoom is set or anyone is invited. Otherwise a random
            // join asks for the local matchmaking tier and the maximum player count.
            if (createOwnRoom || invitedPlayerDatas.Count > 0)
            {
                CreateNewRoom(invitedPlayerDatas);
                IsCreatedNewRoom = true;
            }
            else
            {
                Hashtable customRoomProperties = new Hashtable { { "MatchMakingTier", Player.Instance.GetMatchMakingTier() } };
                // If no room matches, Photon calls OnPhotonRandomJoinFailed, which creates a new
                // room instead.
                PhotonNetwork.JoinRandomRoom(customRoomProperties, Balancing.Instance.MaxPlayersPerRoomCount);

                IsCreatedNewRoom = false;
            }
        }
        else 
        {
            JoinRoom(roomInfo.name);
            IsCreatedNewRoom = false;
        }

        // CreateNewRoom and JoinRoom already raise OnConnectToRoom, so this raise is a second
        // notification for the same entry, and GameJoinedTime is stamped again.
        if (NetworkController.OnConnectToRoom != null)
        {
            SetGameJoinedTime();
            NetworkController.OnConnectToRoom();
        }
    }

    /// <summary>
    /// Joins by exact name. If the join fails, Photon calls OnPhotonJoinRoomFailed, which creates a
    /// new room instead.
    /// </summary>
    void JoinRoom(string roomName)
    {
        PhotonNetwork.JoinRoom(roomName);

        if (NetworkController.OnConnectToRoom != null)
        {
            NetworkController.OnConnectToRoom();
        }

        IsCreatedNewRoom = false;
    }

    /// <summary>
    /// The tick count makes names differ between calls on the same device, for example "Room_" + id
    /// + "_" + ticks.
    /// </summary>
    private string CreateRoomName()
    {
        return "Room_" + Helpers.GetUniqueID() + "_" + DateTime.UtcNow.Ticks;
    }

    [ContextMenu("Create Test Room")]
    private void CreateNewRoom(List<PlayerData> invitedPlayerDatas)
    {
        // Builds the room options and properties, creates the room under the override name or a
        // generated one, raises OnConnectToRoom, and sends an invite push to each invited player's
        // PlayerID.
        RoomOptions roomOptions = GetNewRoomOptions(Balancing.Instance.MaxPlayersPerRoomCount, true);

        if (isPrivateRoom)
        {
            roomOptions.isOpen = false;
            roomOptions.isVisible = false;
        }


        roomOptions.customRoomProperties = GetCustomProperties(invitedPlayerDatas);

        string roomName;
        if (!string.IsNullOrEmpty(overrideJoinThisRoom))
        {
            roomName = "Room_" + overrideJoinThisRoom;
        }
        else
        {
            roomName = CreateRoomName();
        }
        PhotonNetwork.CreateRoom(roomName, roomOptions, TypedLobby.Default);

        if (NetworkController.OnConnectToRoom != null)
        {
            SetGameJoinedTime();
            NetworkController.OnConnectToRoom();
        }

        IsCreatedNewRoom = true;

        foreach (PlayerData item in invitedPlayerDatas)
        {
            ServerCommunicationController.Instance.SendInvitePush(item.PlayerID);
        }
    }

    void OnCreatedRoom()
    {
        DebugController.Log("New room created");
    }

    /// <summary>
    /// The properties start with a Players JSON array holding only the local player, the match
    /// version, the host's Photon user id, and a tick-based Seed string. Invited joins the player
    /// IDs with " | ", so ["a","b"] becomes "a | b | " and an empty list gives "".
    /// </summary>
    private Hashtable GetCustomProperties(List<PlayerData> invitedPlayerDatas)
    {
        Hashtable customProperties = new Hashtable();

        JSONObject players = new JSONObject(JSONObject.Type.ARRAY);

        players.Add(new PlayerData(PhotonNetwork.player).GetPlayerDataJson());

        customProperties.Add("Version", MatchVersionCode);
        customProperties.Add("Players", players.ToString());
        customProperties.Add("Host", PhotonNetwork.AuthValues.UserId);
        customProperties.Add("Seed", DateTime.UtcNow.Ticks.ToString());

        JSONObject colorSlots = new JSONObject(JSONObject.Type.ARRAY);

        // Slots holds one empty string per color. SetPlayerPropertiesOnRoomJoined treats an empty
        // entry as a free slot.
        for (int i = 0; i < PlayerColors.Colors.Count; i++)
        {
            colorSlots.Add(string.Empty);
        }

        customProperties.Add("Slots", colorSlots.ToString());

        string invitedPlayers = string.Empty;

        for (int i = 0; i < invitedPlayerDatas.Count; i++)
        {
            invitedPlayers += invitedPlayerDatas[i].PlayerID + " | ";
        }

        customProperties.Add("Invited", invitedPlayers);

        return customProperties;
    }

    [ContextMenu("Create Tutorial Room")]
    public void CreateTutorialRoom(int currentTutorialStep)
    {
        // Step 0 loads "Tutorial" and any other step loads "Tutorial_02". The room allows one
        // player, is closed and hidden, and GameJoinedTime is not stamped.
        PlayerColors.ResetColorSlots(); // clear any color slot occupations (needed when the player already is ingame via fb invite and joins another room via join room)

        if (currentTutorialStep == 0)
        {
            PhotonNetwork.LoadLevel("Tutorial");
        }
        else
        {
            PhotonNetwork.LoadLevel("Tutorial_02");
        }

        RoomOptions roomOptions = GetNewRoomOptions(1, false);
        roomOptions.isOpen = false;
        roomOptions.isVisible = false;

        roomOptions.customRoomProperties = GetCustomProperties(new List<PlayerData>());

        PhotonNetwork.CreateRoom(CreateRoomName(), roomOptions, TypedLobby.Default);

        if (NetworkController.OnConnectToRoom != null)
        {
            NetworkController.OnConnectToRoom();
        }

        IsCreatedNewRoom = true;
    }

    /// <summary>
    /// Searches the cached lobby room list by exact name and returns null if no room matches.
    /// FilterFriends uses it to look up the room a friend is in.
    /// </summary>
    public RoomInfo GetRoomInfoByName(string roomName)
    {
        RoomInfo[] rooms = PhotonNetwork.GetRoomList();

        if (rooms.Length > 0)
        {
            foreach (RoomInfo roomInfo in rooms)
            {
                if (roomInfo.name.Equals(roomName))
                {
                    return roomInfo;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the first room where countPlayer more players would still leave space. The check is
    /// strictly less than, so with a maximum of 8 and countPlayer 2, a room with 5 players
    /// qualifies but a room with 6 does not. With an override name, a matching open room with space
    /// is returned first. If that room is full or closed, the search continues over all rooms, and
    /// if it is absent the result is null.
    /// </summary>
    public RoomInfo GetRoomInfo(int countPlayer)
    {
        RoomInfo[] rooms = PhotonNetwork.GetRoomList();

        if (!string.IsNullOrEmpty(overrideJoinThisRoom))
        {
            bool roomFound = false;
            foreach (var room in rooms)
            {
                if (room.name.Equals("Room_" + overrideJoinThisRoom))
                {
                    if (room.open)
                    {
                        if (room.playerCount + countPlayer < GetMaxPlayerInRoom())
                        {
                            return room;
                        }
                        else
                        {
                            roomFound = true;
                            break;
                        }
                    }
                    else
                    {
                        roomFound = true;
                        break;
                    }
                }
            }

            if (!roomFound)
                return null;
        }

        if (rooms.Length > 0)
        {
            foreach (RoomInfo roomInfo in rooms)
            {
                // In the general search a room must also be open and visible, and its Version and
                // MatchMakingTier must equal the local values. A room missing either property is
                // rejected.
                if (roomInfo.open && roomInfo.visible)
                {
                    if (roomInfo.playerCount + countPlayer < GetMaxPlayerInRoom())
                    {
                        bool isVersionCorrect = false;
                        object version;
                        roomInfo.customProperties.TryGetValue("Version", out version);
                        if (version != null)
                        {
                            int matchVersion = (int)version;

                            if (MatchVersionCode == matchVersion)
                            {
                                isVersionCorrect = true;
                            }
                        }

                        bool isMatchMakingTierCorrect = false;
                        object tier;
                        roomInfo.customProperties.TryGetValue("MatchMakingTier", out tier);
                        if (tier != null)
                        {
                            int matchMakingTier = (int)tier;

                            if (Player.Instance.GetMatchMakingTier() == matchMakingTier)
                            {
                                isMatchMakingTierCorrect = true;
                            }
                        }

                        if (isVersionCorrect && isMatchMakingTierCorrect)
                        {
                            return roomInfo;
                        }
                    }
                }
            }

        }

        return null;
    }

    private void SetPlayerPropertiesOnRoomJoined()
    {
        // Merges the active army upgrades, the current hero's passive skill and any active buffs
        // into one effect set, which is serialized as the base of the local player's properties.
        ArmyUpgradeEffect armyUpgradeEffects = UpgradeController.Instance.GetActiveArmyUpgradEffects();

        // add current passive skill as effect to the player
        Hero hero = Player.Instance.CurrentNation.GetCurrentHero();
        ArmyUpgradeEffect heroEffect = HeroSkillController.GetAvailableHeroUpgradeEffects(hero, Enums.SkillType.Passive);


        List<ActiveBuff> activeBuffs = BuffController.Instance.GetListOfActiveBuffs();

        if (heroEffect != null)
        {
            armyUpgradeEffects.Add(heroEffect);
        }

        if (activeBuffs != null)
        {
            armyUpgradeEffects.Add(activeBuffs);
        }

        Hashtable customProperties = armyUpgradeEffects.SerializeToHashtable();

        List<Color32> availableColors = new List<Color32>();
        availableColors.AddRange(PlayerColors.Colors);
        int nextFreeSlot = 0;

        // Claims a color slot in the shared Slots array by writing the local Photon player ID into
        // it. The first empty entry is taken if one exists.
        JSONObject colorSlots = new JSONObject(JSONObject.Type.ARRAY);
        object slots;
        PhotonNetwork.room.customProperties.TryGetValue("Slots", out slots);

        if (slots != null)
        {
            colorSlots = new JSONObject((string)slots);
        }

        bool success = false;
        for (int i = 0; i < colorSlots.list.Count; i++)
        {
            if (string.IsNullOrEmpty(colorSlots.list[i].str))
            {
                nextFreeSlot = i;
                colorSlots.list[i] = JSONObject.StringObject(PhotonNetwork.player.ID.ToString());
                success = true;
                break;
            }
        }

        // When no entry is empty, the negative entry with the largest absolute value is taken
        // over. For ["3","-2","-5"], smallestSlot becomes 5 and index 2 is claimed. If no entry is
        // negative, no string matches and slot 0 is used.
        if (!success)
        {
            int smallestSlot = int.MinValue;

            for (int i = 0; i < colorSlots.list.Count; i++)
            {
                int currentPlayerIdInSlot = int.Parse(colorSlots.list[i].str);
                if (currentPlayerIdInSlot < 0 && Mathf.Abs(currentPlayerIdInSlot) > smallestSlot)
                    smallestSlot = Mathf.Abs(currentPlayerIdInSlot);
            }

            for (int i = 0; i < colorSlots.list.Count; i++)
            {
                if (colorSlots.list[i].str == (-smallestSlot).ToString())
                {
                    nextFreeSlot = i;
                    colorSlots.list[i] = JSONObject.StringObject(PhotonNetwork.player.ID.ToString());
                    break;
                }
            }
        }

        UsedSlot = nextFreeSlot;

        // The updated Slots string is written into the local table and the whole table is sent
        // back to the room.
        PhotonNetwork.room.customProperties["Slots"] = colorSlots.ToString();
        PhotonNetwork.room.SetCustomProperties(PhotonNetwork.room.customProperties);

        // Other clients can read the chosen color index, the nation and hero levels (0 when there
        // is no hero) and the AI strength for this nation level from these properties.
        customProperties.Add("ColorSlot", nextFreeSlot);
        customProperties.Add("NationLevel", Player.Instance.CurrentNation.Level);
        customProperties.Add("HeroLevel", (hero != null) ? hero.Level : 0);
        customProperties.Add("AiStrength", (int)UnitCreator.GetAiStrengthOfPlayer(Player.Instance.CurrentNation.Level));

        PhotonNetwork.player.SetCustomProperties(customProperties);
    }

    /// <summary>
    /// A failed join by name falls back to a new room with no invitations.
    /// </summary>
    private void OnPhotonJoinRoomFailed()
    {
        DebugController.Log("No Room found, create new room");

        CreateNewRoom(new List<PlayerData>());
    }

    private void OnPhotonRandomJoinFailed()
    {
        DebugController.Log("No random Room found, create new room");
        CreateNewRoom(new List<PlayerData>());
    }

    /// <summary>
    /// Photon calls this after any create or join succeeds. Entering a room ends any active leave,
    /// so IsActiveLeaveRoom is cleared before the setup coroutine starts.
    /// </summary>
    private void OnJoinedRoom()
    {
		IsActiveLeaveRoom = false;
        StartCoroutine(JoinRoom());
    }

    IEnumerator JoinRoom()
    {
        // The master writes the room-wide state. In offline mode it first writes the full default
        // property set, then the matchmaking tier without any expected-value check.
        if (PhotonNetwork.isMasterClient)
        {
            Hashtable roomHashTable = new Hashtable();
            if(PhotonNetwork.offlineMode)
            {
                PhotonNetwork.room.SetCustomProperties(GetCustomProperties(new List<PlayerData>()));
            }
            roomHashTable.Add("MatchMakingTier", Player.Instance.GetMatchMakingTier());
            PhotonNetwork.room.SetCustomProperties(roomHashTable, null, false);

            // Opening the room here makes rooms created closed in OnJoinedLobby joinable once the
            // master is inside.
            if (!isPrivateRoom)
            {
                PhotonNetwork.room.open = true;
                PhotonNetwork.room.visible = true;
            }

			// Outside the tutorial, the master waits until UnitCreator exists and then fills the
			// remaining places with bots.
			if (!TutorialController.Instance.IsInTutorial)
			{
				while (UnitCreator.Instance == null)
				{
					yield return new WaitForSeconds(0.1f);
				}

				UnitCreator.Instance.FillRoomWithBots();
			}
		}

        // The logo timer starts once after a respawn join. In tutorial steps below 5 it starts
        // through GUIController instead.
        if (!TutorialController.Instance.IsInTutorial)
        {
            if (isJoinRoomAfterRespawn)
            {
                LogoAnimationCanvas.Instance.StartLogoAnimationTimer();
                isJoinRoomAfterRespawn = false;
            }
        }
        else if (TutorialController.Instance.IsInTutorial && TutorialController.Instance.CurrentTutorialStep < 5)
        {
            GUIController.Instance.StartLogoAnimationTimer(true);
        }

        // Each client claims its own color slot and publishes its properties, then broadcasts the
        // current player list.
        SetPlayerPropertiesOnRoomJoined();
        UpdatePlayersInRoom();
    }

    /// <summary>
    /// Only the master frees the departed player's color slot by matching the ID string, and it
    /// rewrites Slots so a later joiner can take that entry.
    /// </summary>
    void OnPhotonPlayerDisconnected(PhotonPlayer player)
    {
        if (!PhotonNetwork.isMasterClient) return;

        if (PhotonNetwork.room == null) return;

        JSONObject colorSlots = new JSONObject(JSONObject.Type.ARRAY);

        object slots;
        PhotonNetwork.room.customProperties.TryGetValue("Slots", out slots);

        if (slots != null)
        {
            colorSlots = new JSONObject((string)slots);

            if (colorSlots.list != null)
            {
                for (int i = 0; i < colorSlots.list.Count; i++)
                {
                    if (colorSlots.list[i].str == player.ID.ToString())
                    {
                        colorSlots.list[i] = JSONObject.StringObject(string.Empty); // remove player from slot property which is used when first joining a room
                        break;
                    }
                }

                PhotonNetwork.room.customProperties["Slots"] = colorSlots.ToString();
                PhotonNetwork.room.SetCustomProperties(PhotonNetwork.room.customProperties);
            }
        }

        UpdatePlayersInRoom();
    }

    void OnPhotonPlayerConnected(PhotonPlayer player)
    {
        UpdatePlayersInRoom();
    }


    /// <summary>
    /// OnUpdatePlayersInRoom is raised on every call. The early return needs both conditions, so
    /// any client that is in a room goes on to rewrite Players and Invited.
    /// </summary>
    private void UpdatePlayersInRoom()
    {
        if (NetworkController.OnUpdatePlayersInRoom != null)
        {
            NetworkController.OnUpdatePlayersInRoom(PhotonNetwork.playerList);
        }

        if (!PhotonNetwork.isMasterClient && PhotonNetwork.room == null)
            return;

        PhotonPlayer[] playerList = PhotonNetwork.playerList;

        Hashtable playerListHashTable = new Hashtable();
        JSONObject players = new JSONObject(JSONObject.Type.ARRAY);

        var props = PhotonNetwork.room.customProperties;

        string invitedPlayers = props["Invited"] as string;

        for (int i = 0; i < playerList.Length; i++)
        {
            if (playerList[i] == null) continue;

            PlayerData playerData = new PlayerData(playerList[i]);

            players.Add(playerData.GetPlayerDataJson());

            // Each present player's ID is cut out of the Invited text, and the separators stay
            // behind. With "a | b | " and player a present, the result is " | b | ". Because
            // Replace works on substrings, it also removes that text where it appears inside a
            // longer ID.
            if (!string.IsNullOrEmpty(invitedPlayers))
            {
                invitedPlayers = invitedPlayers.Replace(playerData.PlayerID, string.Empty);
            }
        }

        playerListHashTable.Add("Players", players.ToString());
        playerListHashTable.Add("Invited", invitedPlayers);

        PhotonNetwork.room.SetCustomProperties(playerListHashTable);
        DebugController.Log(PhotonNetwork.room.ToStringFull());
    }
    #endregion

    private void OnApplicationQuit()
    {
        DisconnectFromServer();
    }

    /// <summary>
    /// Clearing IsJoinNewRoom stops OnJoinedLobby from moving into a queued follow-up room after
    /// this leave.
    /// </summary>
    public void LeaveRoom()
    {
        if (PhotonNetwork.room != null)
        {
            PhotonNetwork.LeaveRoom();
        }

		IsJoinNewRoom = false;
	}

    /// <summary>
    /// OnPrepareToConnectToRoom is raised only when no target room name is given. Offline play
    /// recreates a room directly, while online play queues a named room for OnJoinedLobby.
    /// </summary>
    public void LeaveAndJoinNewRoom(string newRoomName = "")
    {
        if (string.IsNullOrEmpty(newRoomName) && NetworkController.OnPrepareToConnectToRoom != null)
        {
            NetworkController.OnPrepareToConnectToRoom();
        }

        if (UseOfflineMode)
        {
            StartCoroutine(LeaveAndCreateNewRoomAfterDelay());
        }
        else
        {
            StartCoroutine(LeaveAndJoinNewRoomAfterDelay(newRoomName));
        }
    }

    /// <summary>
    /// Waits about 1 s before loading "Empty", 1 s before leaving the room and 1 s before starting
    /// a new create-or-random-join. Outside the tutorial, that join counts as a respawn.
    /// </summary>
    IEnumerator LeaveAndCreateNewRoomAfterDelay()
    {
        yield return new WaitForSeconds(1);

        SceneManager.LoadScene("Empty");

        yield return new WaitForSeconds(1);

        if (PhotonNetwork.room != null)
        {

            PhotonNetwork.LeaveRoom();
        }


        yield return new WaitForSeconds(1);
        JoinOrCreateRoom(null, new List<PlayerData>(), !TutorialController.Instance.IsInTutorial);
    }

    /// <summary>
    /// After 2.5 s the client loads "Empty" and picks the follow-up room name. The raw override
    /// name wins, without the "Room_" prefix that CreateNewRoom adds. Otherwise a given name is
    /// used, a name is derived from the current room's name plus "_" and its hash code, or a fresh
    /// name is generated.
    /// </summary>
    IEnumerator LeaveAndJoinNewRoomAfterDelay(string newRoomName="")
    {
        yield return new WaitForSeconds(2.5f);

        SceneManager.LoadScene("Empty");

        if (!string.IsNullOrEmpty(overrideJoinThisRoom))
        {
            joinThisNewRoom = overrideJoinThisRoom;
        }
        else if (string.IsNullOrEmpty(newRoomName))
        {
            if (PhotonNetwork.room != null)
            {
                joinThisNewRoom = PhotonNetwork.room.name + "_" + PhotonNetwork.room.name.GetHashCode();
            }
            else
            {
                joinThisNewRoom = CreateRoomName();
            }
        }
        else
        {
            joinThisNewRoom = newRoomName;
        }

        // These flags are read in OnJoinedLobby, which performs the actual join once Photon is
        // back in the lobby after LeaveRoom.
        isJoinRoomAfterRespawn = true;
        IsJoinNewRoom = true;

        DebugController.Log("####### LeaveAndJoinNewRoomAfterDelay");

        // If the client is not in a room, nothing is left here, and the queued join waits for the
        // next lobby join.
        if (PhotonNetwork.room != null)
        {
            PhotonNetwork.LeaveRoom();
        }
    }

    public void DisconnectFromServer()
    {
        PhotonNetwork.Disconnect();
    }

    /// <summary>
    /// Outside a room, and in offline non-tutorial rooms, the balancing maximum is returned.
    /// Otherwise the current room's own limit is used, which is 1 for tutorial rooms.
    /// </summary>
    public int GetMaxPlayerInRoom()
    {
        if (PhotonNetwork.room == null)
        {
            return Balancing.Instance.MaxPlayersPerRoomCount;
        }
        else if (PhotonNetwork.offlineMode && !TutorialController.Instance.IsInTutorial)
        {
            return Balancing.Instance.MaxPlayersPerRoomCount;
        }
        else
        {
            return PhotonNetwork.room.maxPlayers;
        }
    }

    /// <summary>
    /// Makes the local player the master client.
    /// </summary>
    [ContextMenu("Set to MasterClient")]
    public void GetMasterClient()
    {
        PhotonNetwork.SetMasterClient(PhotonNetwork.player);
    }

    #region Set room to private
    // private rooms are not shown in any list and can only joined if you have the code
    private void HandleOnLeaderboardChanged(Dictionary<PhotonPlayer, PlayerScore> leaderboard)
    {
        // The master closes and hides the room once any score reaches 75% of the points needed to
        // win. For example, with 100 points needed the room closes at 75.
        if (PhotonNetwork.isMasterClient)
        {
            foreach (PlayerScore item in leaderboard.Values) // iterate without key -> faster
            {
                if (item.Score >= Balancing.Instance.PointsNeededToWinRound * 0.75f)
                {
                    SetRoomToPrivate();
                    break;
                }
            }
        }
    }

    public void SetRoomToPrivate()
    {
        if (!PhotonNetwork.isMasterClient)
            return;

        if (PhotonNetwork.room != null)
        {
            PhotonNetwork.room.open = false;
            PhotonNetwork.room.visible = false;
        }
    }
    #endregion

    #region PlayerProperties

    /// <summary>
    /// Save loads, finished upgrades and nation changes always republish the local player
    /// properties.
    /// </summary>
    private void HandleOnSavegameLoaded()
    {
        UpdatePlayerProperties();
    }

    private void HandleOnUpgradeFinished(int nationID, int upgradeID)
    {
        UpdatePlayerProperties();
    }

    private void HandleOnNationChanged(Enums.NationType nationType)
    {
        UpdatePlayerProperties();
    }

    private void HandleOnNationLevelUp(int level)
    {
        // Nation level-ups and friend loads only republish properties while the client is outside
        // a room.
        if (!PhotonNetwork.inRoom)
        {
            UpdatePlayerProperties();
        }
    }

    private void HandleOnFriendsLoaded()
    {
        FilterFriends();

        if (!PhotonNetwork.inRoom)
        {
            UpdatePlayerProperties();
        }
    }

    /// <summary>
    /// Publishes level, nation type, the Facebook id and profile image URL when available, and a
    /// soldier pool type chosen from upgrades 1002, 1006 and 1206. The checks run in order, so 1006
    /// overrides 1002. Upgrade 1206 sets "OdinsBlessing".
    /// </summary>
    private void UpdatePlayerProperties()
    {
        Hashtable playerProperties = new Hashtable { { "level", Player.Instance.CurrentNation.Level }, { "nation", Player.Instance.CurrentNation.GetNationType() } };

        if (SPFacebook.Instance.userInfo != null)
        {
            playerProperties.Add("id", SPFacebook.Instance.userInfo.Id);
            playerProperties.Add("url", SPFacebook.Instance.userInfo.GetProfileUrl(FB_ProfileImageSize.square));
        }

        BoidPool.PoolType soldierUpgrade = BoidPool.PoolType.Soldier1;
        bool bigSoldierUpgrade = false;
        if (UpgradeController.Instance != null)
        {
            if (UpgradeController.Instance.GetUpgradeByID(1002) != null && UpgradeController.Instance.GetUpgradeByID(1002).GetSubUpgradesDoneCount() > 0)
            {
                soldierUpgrade = BoidPool.PoolType.Soldier2;
            }
            if (UpgradeController.Instance.GetUpgradeByID(1006) != null && UpgradeController.Instance.GetUpgradeByID(1006).GetSubUpgradesDoneCount() > 0)
            {
                soldierUpgrade = BoidPool.PoolType.Soldier3;
            }
            if (UpgradeController.Instance.GetUpgradeByID(1206) != null && UpgradeController.Instance.GetUpgradeByID(1206).GetSubUpgradesDoneCount() > 0)
            {
                bigSoldierUpgrade = true;
            }
        }

        playerProperties.Add("SoldierUpgrade", (int)soldierUpgrade);
        playerProperties.Add("OdinsBlessing", bigSoldierUpgrade);
        PhotonNetwork.player.SetCustomProperties(playerProperties);
        DebugController.Log(PhotonNetwork.player.ToStringFull());
    }

    #endregion

    /// <summary>
    /// Joins the stored invitation by name. If it was declined or never set, the null room takes
    /// the create-or-random-join path.
    /// </summary>
    public void AcceptInvitation()
    {
        JoinOrCreateRoom(invitedToRoom, new List<PlayerData>(), false);
    }

    public void DeclineInvitation()
    {
        invitedToRoom = null;
    }

    public RoomInfo GetCurrentRoomInvitation()
    {
        return invitedToRoom;
    }

    public List<RoomInfo> GetInvitations()
    {
        return invitationList;
    }

    /// <summary>
    /// Each getter returns a new list. Passing false removes entries whose PlayerID equals the
    /// local Photon player ID as a string.
    /// </summary>
    public List<PlayerData> GetOnlineFriends(bool includeLocalPlayer=true)
    {
        List<PlayerData> listToReturn = new List<PlayerData>();

        foreach (PlayerData item in onlineFriends)
        {
            if (!includeLocalPlayer)
            {
                if (item.PlayerID == PhotonNetwork.player.ID.ToString())
                    continue;
            }

            listToReturn.Add(item);
        }

        return listToReturn;
    }

    public List<PlayerData> GetOfflineFriends(bool includeLocalPlayer = true)
    {
        List<PlayerData> listToReturn = new List<PlayerData>();

        foreach (PlayerData item in offlineFriends)
        {
            if (!includeLocalPlayer)
            {
                if (item.PlayerID == PhotonNetwork.player.ID.ToString())
                    continue;
            }

            listToReturn.Add(item);
        }

        return listToReturn;
    }

    public List<PlayerData> GetPlayingFriends(bool includeLocalPlayer = true)
    {
        List<PlayerData> listToReturn = new List<PlayerData>();

        foreach (PlayerData item in playingFriends)
        {
            if (!includeLocalPlayer)
            {
                if (item.PlayerID == PhotonNetwork.player.ID.ToString())
                    continue;
            }

            listToReturn.Add(item);
        }

        return listToReturn;
    }

    /// <summary>
    /// Clears all three lists first, so a null Photon friend list leaves them empty and no event is
    /// raised. Every online friend goes into onlineFriends with status Online. Those whose room is
    /// enterable are also added to playingFriends, and offline friends go into offlineFriends.
    /// </summary>
    private void FilterFriends()
    {
        playingFriends.Clear();
        offlineFriends.Clear();
        onlineFriends.Clear();

        List<FriendInfo> friends = PhotonNetwork.Friends;

        if (friends == null)
            return;
        

        List<FriendInfo> shuffledFriends = new List<FriendInfo>();
        shuffledFriends.AddRange(friends);

        foreach (FriendInfo item in shuffledFriends)
        {
            if (item.IsOnline)
            {
                if (item.IsInRoom)
                {
                    RoomInfo roomInfo = GetRoomInfoByName(item.Room);

                    if (CanEnterRoom(roomInfo))
                    {
                        playingFriends.Add(new PlayerData(item));
                    }
                }

                PlayerData pd = new PlayerData(item);
                pd.PlayerStatus = PlayerStatus.Online;
                onlineFriends.Add(pd);
            }
            else
            {
                offlineFriends.Add(new PlayerData(item));
            }
        }

        if (NetworkController.OnFriendListUpdate != null)
        {
            NetworkController.OnFriendListUpdate();
        }
    }

    /// <summary>
    /// Uses the cached lobby list, so a friend in a hidden room has no RoomInfo here and counts as
    /// not enterable.
    /// </summary>
    private bool CanEnterRoom(RoomInfo roomInfo)
    {
        if (roomInfo == null)
            return false;

        if (roomInfo.visible && roomInfo.open && roomInfo.playerCount < roomInfo.maxPlayers)
            return true;

        return false;
    }

	/// <summary>
	/// The RPC also reaches the sender, so the master updates its own lastReceivedHeartbeat too.
	/// </summary>
	private void SendHeartbeat()
	{
		photonView.RPC("Heartbeat", PhotonTargets.All);
	}

	/// <summary>
	/// Returns -1 before any room time is stamped. Otherwise it returns the whole seconds since
	/// GameJoinedTime.
	/// </summary>
	public int GetTimeInGame()
    {
        if (!GameJoinedTime.HasValue)
        {
            return -1;
        }

        long? diffTime = DateTime.UtcNow.TotalSeconds() - GameJoinedTime;

        return (int)diffTime.Value;
    }

	/// <summary>
	/// A timeout check only runs online, with a PhotonView, inside a room and while the game is
	/// running.
	/// </summary>
	private bool RequieresHeartbeat()
	{
		if (UseOfflineMode)
		{
			return false;
		}

		if (photonView == null || PhotonNetwork.room == null)
		{
			return false;
		}

        if(!TimeController.Instance.IsGameRunning)
        {
            return false;
        }

		return true;
	}

	private bool IsHeartbeatSender()
	{
		return PhotonNetwork.isMasterClient;
	}

    #region Heartbeat

    /// <summary>
    /// Tells every client, including this one, that the game is running. That flag is what enables
    /// heartbeat timeout checks.
    /// </summary>
    public void SendGameStartedRpc()
    {
        if(photonView != null)
        {
            PhotonNetwork.RPC(photonView, "GameStarted", PhotonTargets.All, false);
        }
    }  

    [PunRPC]
    void GameStarted()
    {
        TimeController.Instance.IsGameRunning = true;
    }

	[PunRPC]
	private void Heartbeat()
	{
		// Uses Time.time, so the gap is measured in scaled game time.
		lastReceivedHeartbeat = Time.time;
	}

	private float GetTimeSinceLastHeartbeat()
	{
		var lastHeartbeat = lastReceivedHeartbeat;
		// Returns -1 when no heartbeat has arrived yet, so comparisons with positive limits stay
		// false and a client that never hears a heartbeat never times out.
		return lastHeartbeat.HasValue ? (Time.time - lastHeartbeat.Value) : -1.0f;
	}

    private void FixedUpdate()
	{
		// Only non-master clients watch for heartbeats, and they check on every physics step.
		if (!IsHeartbeatSender())
		{
			CheckConnectionToMasterClient();
		}              
    }

	private float? lastReceivedHeartbeat;

	private void CheckConnectionToMasterClient()
	{
		if (!RequieresHeartbeat())
		{
			return;
		}

        // With the defaults, a timeout needs more than 3 s in the game and more than 10 s since
        // the last heartbeat. For example, a last heartbeat at 20.0 and a current time of 30.5
        // gives 10.5 and triggers a failure. If IsActiveLeaveRoom is set, that first call only
        // clears it, and the next step reports the failure.
        if (GetTimeInGame() > minPlaytimeBeforeHeartbeatCheck && GetTimeSinceLastHeartbeat() > heartbeatDisconnectTime)
		{
			DebugController.LogWarning("HeartbeatController-Timeout, disconnecting Player now!");
			OnConnectionFail(DisconnectCause.TimeoutDisconnect);
		}
	}

	// Constant frequency of heartbeats - assures being heard and disconnects within a predictable timeout.
	[SerializeField]
	private float heartbeatFrequency = 2;
    
	// Seconds of play time before we even attempt to check for timeouts.
	[SerializeField]
    private float minPlaytimeBeforeHeartbeatCheck = 3.0f;

	/// <summary>
	/// Seconds of heartbeat silence before a non-master client reports a timeout disconnect.
	/// </summary>
	[SerializeField]
	private float heartbeatDisconnectTime = 10.0f;

	/// <summary>
	/// Prevents a second InvokeRepeating from stacking while one is already running.
	/// </summary>
	private bool isSendingHeartbeat = false;

	private void StartHeartbeat()
	{
		// Cancels any leftover schedule, sends the first heartbeat at once, and then sends one
		// every heartbeatFrequency seconds.
		if (!isSendingHeartbeat && IsHeartbeatSender())
		{
			StopHeartbeat();
			InvokeRepeating("SendHeartbeat", 0, heartbeatFrequency);
			isSendingHeartbeat = true;
		}
	}

	private void StopHeartbeat()
	{
		CancelInvoke("SendHeartbeat");
		isSendingHeartbeat = false;
	}

	private void OnMasterClientSwitched(PhotonPlayer newMasterClient)
	{
		// The new master starts sending and every other client stops, so heartbeats continue after
		// a master change, even before the countdown has ended.
		if (newMasterClient.ID == PhotonNetwork.player.ID)
		{
			StartHeartbeat();
		}
		else
		{
			StopHeartbeat();
		}
	}
    #endregion Heartbeat

    #region Connection Indicators

    public bool ShowConnectionIndicators = true;

    public bool IsInConnectionIssue()
    {
        // With the default 2 s frequency, a gap over 3 s counts as a connection issue. The -1
        // returned when no heartbeat has arrived never counts.
        if (UseOfflineMode == true)
            return false;

        return GetTimeSinceLastHeartbeat() > heartbeatFrequency * 1.5f;
    }

    [SerializeField]
    private int highPingValue = 200;

    public bool IsConnectionLatencyHigh
    {
        get
        {
            if (photonView == null || UseOfflineMode)
                return false;


            // With the default, a ping of 200 ms or more counts as high latency.
            return PhotonNetwork.GetPing() >= highPingValue;
        }
    }

    [SerializeField]
    private int lowFpsValue = 20;

    public float Fps
    {
        // Before the first frame FpsDeltaTime is 0, so this divides by zero and returns float
        // infinity.
        get { return 1.0f / FpsDeltaTime; }
    }

    public float FpsDeltaTime { get; private set; }

    private void Update()
    {
        // An exponential moving average with weight 0.1. From 0.02 with a 0.05 s frame it moves to
        // 0.02 + 0.003 = 0.023.
        this.FpsDeltaTime += (Time.deltaTime - this.FpsDeltaTime) * 0.1f;
    }

    public bool IsLowFps()
    {
        // With the default, a smoothed 20 FPS or less counts as low.
        return Fps <= lowFpsValue;
    }

    #endregion Connection Indicators
}
