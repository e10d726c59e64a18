/*
 * Drives the pre-match lobby screen, keeping two lists up to date: room members or invited players
 * under LobbyContent, and invitations or friends under FriendContent. On enable it subscribes to
 * network, legion-selection and room-creation events, and each of those events rebuilds both lists
 * through SetRoomInfos and SetFriends. The join button stays disabled, with search text, until
 * SetRoomInfos sees a Photon room. invitedPlayers is shared across the methods: the invite actions
 * and HandleTemporaryAddedPlayer fill it, enabling the screen or choosing a new room clears it,
 * and it is passed to JoinOrCreateRoom and used for invite pushes when the game starts.
 * selectedLegions comes from the spawn items, decides whether the join or shop button is shown,
 * and is handed to LegionController on join.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using I2.Loc;

public class GuiLobbyMenu : MonoBehaviour
{
	#region GAMEOBJEKTS
	[SerializeField]
	private GameObject
	FriendPref;
	[SerializeField]
	private GameObject
	CaptionPref;
	[SerializeField]
	private GameObject
	FriendContent;
	[SerializeField]
	private GameObject
	LobbyContent;
	[SerializeField]
	private GameObject[]
	goOfflineMode;
	[SerializeField]
	private UILobbySpawnItem[]
	LobbySpawnItems;
	[SerializeField]
	private Text
	TextPlayersInRoom;
	[SerializeField]
	private GameObject
	ButtonJoinMatch;
	[SerializeField]
	private GameObject
	ButtonLegionShop;
	[SerializeField]
	private int
	RequiredNationLevelForLegionButtonTwo = 5;
	[SerializeField]
	private int
	RequiredNationLevelForLegionButtonThree = 8;
	#endregion
	/// <summary>
	/// Player held for HandleTemporaryAddedPlayer, which adds it to invitedPlayers when a new own
	/// room is created and drops it otherwise.
	/// </summary>
	private PlayerData
	temporayAddedPlayer;
	/// <summary>
	/// Room passed to JoinOrCreateRoom by the join and invite actions; within this class it is
	/// assigned only in DisplayRoomInfos.
	/// </summary>
	private RoomInfo
	currentRoomInfo;
	private string
	selectedRoomName;
	private bool
	hasFeedbackSeen; //No saving needed
	/// <summary>
	/// Legion count picked on the spawn items; reset to 1 on every enable and compared with the
	/// owned legions in SetMatchOrLegionButton.
	/// </summary>
	private int
	selectedLegions = 1;
	/// <summary>
	/// Players invited to the current room; skipped in the online and offline friend sections and
	/// listed under the invited caption once a room exists.
	/// </summary>
	private List<PlayerData>
	invitedPlayers = new List<PlayerData>();

	#region ButtonActions
	/// <summary>
	/// Checks the current mission and locks the join button before asking the network controller to
	/// join or create the room with the current invite list.
	/// </summary>
	public void ActionJoinRoom()
	{
		MissionController.Instance.CheckCurrentMission();

		DisableJoinButton();

		NetworkController.Instance.JoinOrCreateRoom(currentRoomInfo, invitedPlayers);
	}

	public void ActionClose()
	{
		// The battle GUI controller may not exist yet, in which case closing is only logged; the
		// analytics event is sent either way.
		if (GUIController.Instance != null)
		{
			GUIController.Instance.ActionLeaveBattle();
		}
		else
		{
			DebugController.Log("Room isn't ready yet, Lobby can't be closed");
		}

		AnalyticsController.Instance.LogEvent("LobbyAction", "Action", "Close");
	}

	public void ActionConnectFacebook()
	{
		FacebookController.Instance.Login();
	}

	public void ActionOpenLegionShop()
	{
		MainUIController.Instance.OpenScreen(GameScreen.Shop, Enums.IabShopType.Legions);

		AnalyticsController.Instance.LogEvent("LobbyAction", "Action", "LegionShop");
	}

	public void ActionJoinGame()
	{
		// Starting the game needs an active Photon room; without one nothing happens, not even the
		// analytics event.
		if (!PhotonNetwork.inRoom)
		{
			return;
		}

		// Set battle legions
		LegionController.Instance.SetPreSelectedLegions(selectedLegions);
		LegionController.Instance.RemovePreSelectedLegions();

		// The game-start logo animation and its timer run only when a battle GUIController exists.
		if (GUIController.Instance != null)
		{
			LogoAnimationCanvas.Instance.StartShowGameStart();
			GUIController.Instance.StartLogoAnimationTimer(true);
		}

		// Each invited player gets one invite push with their player ID when the game starts.
		if (invitedPlayers.Count > 0)
		{
			foreach (PlayerData playerData in invitedPlayers)
			{
				// Send invite push to player
				ServerCommunicationController.Instance.SendInvitePush(playerData.PlayerID);
			} 
		}

		AnalyticsController.Instance.LogEvent("LobbyAction", "Action", "JoinGame");
	}

	public void ActionInvitePlayer(PlayerData playerData)
	{
		// Inviting without a room first starts joining or creating one with the invite list as it
		// stands, before this player is added.
		if (!PhotonNetwork.inRoom)
		{
			DisableJoinButton();

			NetworkController.Instance.JoinOrCreateRoom(currentRoomInfo, invitedPlayers);
		}

		// Keeps the list free of duplicates, so inviting the same player twice adds one entry.
		if (!invitedPlayers.Contains(playerData))
		{
			invitedPlayers.Add(playerData);
		}

		// Both lists are rebuilt so the player moves from the friend sections to the invited
		// section.
		SetRoomInfos();
		SetFriends();

		AnalyticsController.Instance.LogEvent("LobbyAction", "Action", "InvitePlayer");
	}

	public void ActionRemoveInvite(PlayerData playerData)
	{
		if (invitedPlayers.Contains(playerData))
		{
			invitedPlayers.Remove(playerData);
		}

		SetRoomInfos();
		SetFriends();

		AnalyticsController.Instance.LogEvent("LobbyAction", "Action", "RemoveInvite");
	}

	/// <summary>
	/// Switches the lobby to the named room and clears earlier invites. If already in a room, the
	/// network controller leaves and joins the new one and the lists are left for the network
	/// events to refresh; otherwise the room is looked up by name, joined or created, and the lists
	/// are rebuilt at once.
	/// </summary>
	public void InitLobbyForRoom(string roomName)
	{
		selectedRoomName = roomName;
		invitedPlayers.Clear();

		if (PhotonNetwork.inRoom)
		{
			DisableJoinButton();

			NetworkController.Instance.LeaveAndJoinNewRoom(roomName);
		}
		else
		{
			RoomInfo selectedRoom = NetworkController.Instance.GetRoomInfoByName(selectedRoomName);

			NetworkController.Instance.JoinOrCreateRoom(selectedRoom, invitedPlayers);

			SetRoomInfos();
			SetFriends();
		}
	}
	#endregion

	#region HANDLE_CALLBACKS

	/// <summary>
	/// Called when an own room is created: false discards the held player; true adds it to the
	/// invites once, if one is held, and rebuilds both lists.
	/// </summary>
	private void HandleTemporaryAddedPlayer(bool newRoom)
	{
		if (!newRoom)
		{
			temporayAddedPlayer = null;
			return;
		}

		if (temporayAddedPlayer == null)
		{
			return;
		}

		if (!invitedPlayers.Contains(temporayAddedPlayer))
		{
			invitedPlayers.Add(temporayAddedPlayer);
		}

		SetRoomInfos();
		SetFriends();
	}
	#endregion

	#region MONOBEHAVIOUR
	/// <summary>
	/// Each subscription here has a matching removal in OnDisable, so a disabled lobby gets no
	/// callbacks.
	/// </summary>
	void OnEnable()
	{
		UILobbySpawnItem.OnLegionSelected += HandleOnLegionSelected;

		NetworkController.OnPlayerIsOffline += SetOfflineMode;
		NetworkController.OnRoomListUpdate += HandleOnRoomListUpdate;
		NetworkController.OnFriendListUpdate += HandleOnFriendListUpdate;
		NetworkController.OnUpdatePlayersInRoom += HandleOnUpdatePlayersInRoom;
		UICreateOwnRoom.OnCreateOnRoomClicked += HandleTemporaryAddedPlayer;

		// Puts the join button in its waiting state; SetRoomInfos re-enables it once
		// PhotonNetwork.room is set.
		DisableJoinButton();

		// The spinner is hidden again in SetRoomInfos when a room is present.
		MainUIController.Instance.ShowWaitingSpinner();

		// Each opening starts with one legion selected and no invites, before the view is built.
		selectedLegions = 1;
		invitedPlayers.Clear();
		
		UpdateView();
		// Applies the current offline state right away instead of waiting for the next offline
		// event.
		SetOfflineMode(NetworkController.Instance.UseOfflineMode);

		// Check if connect facebook

		if (!TutorialController.Instance.IsInTutorial &&
		    (PlayerStats.Instance.BattleDefeats + PlayerStats.Instance.BattleVictories) % 3 == 0 &&
		    !FacebookController.Instance.IsLoggedInFacebook())
		{
			// Shown outside the tutorial when the total of victories and defeats is a multiple of
			// three and Facebook isn't connected; for example 0, 3 or 6 battles show it, 4 or 5 do
			// not.
			UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.FacebookConnect);
		}

		if (LegionController.Instance.Legions <= 0)
		{
			AnalyticsController.Instance.LogEvent("NotEnoughLegions");
		}
	}

	void OnDisable()
	{
		UILobbySpawnItem.OnLegionSelected -= HandleOnLegionSelected;

		NetworkController.OnPlayerIsOffline -= SetOfflineMode;
		NetworkController.OnRoomListUpdate -= HandleOnRoomListUpdate;
		NetworkController.OnFriendListUpdate -= HandleOnFriendListUpdate;
		UICreateOwnRoom.OnCreateOnRoomClicked -= HandleTemporaryAddedPlayer;
		NetworkController.OnUpdatePlayersInRoom -= HandleOnUpdatePlayersInRoom;
	}
	#endregion

	#region HANDLE_LOBBY_LOGIC

	/// <summary>
	/// Shows "0 / 8" in the room caption, makes the join button non-interactable and labels it with
	/// the search text.
	/// </summary>
	private void DisableJoinButton()
	{
		TextPlayersInRoom.text = ScriptLocalization.Get("Lobby.Room").Replace("[player]", "0 / 8");
		
		ButtonJoinMatch.GetComponent<Button>().interactable = false;
		ButtonJoinMatch.GetComponentInChildren<Text>(true).text = ScriptLocalization.Get("Lobby.Search");
	}
	
	/// <summary>
	/// The player array is not read; any change in room players rebuilds both lists from
	/// PhotonNetwork state.
	/// </summary>
	private void HandleOnUpdatePlayersInRoom(PhotonPlayer[] players)
	{
		SetRoomInfos();
		SetFriends();
	}
	
	/// <summary>
	/// Every object in goOfflineMode is shown when offline and hidden when online.
	/// </summary>
	private void SetOfflineMode(bool isOffline)
	{
		for (int index = 0; index < goOfflineMode.Length; index++)
		{
			goOfflineMode[index].SetActive(isOffline);
		}
	}

	private void UpdateView()
	{
		SetRoomInfos();
		SetFriends();
		UpdateLegionButtons();
	}

	private void HandleOnFriendListUpdate()
	{
		SetRoomInfos();
		SetFriends();
	}

	private void HandleOnRoomListUpdate()
	{
		SetRoomInfos();
		SetFriends();
	}

	private void UpdateLegionButtons()
	{
		// Spawn item at index i gets the value i + 1, and only the first item gets true; three
		// items become 1, 2 and 3.
		for (int index = 0; index < LobbySpawnItems.Length; index++)
		{
			LobbySpawnItems[index].InitSpawnItem(index + 1, index == 0);
		}
	}

	/// <summary>
	/// Rebuilds FriendContent in four sections: invitations, playing friends, online friends and
	/// offline friends. A section's caption is created only before its first shown entry, so a
	/// section with no entries leaves no caption. Friends already in the Photon room are left out
	/// of each friend section, and invited friends are left out of the online and offline sections.
	/// </summary>
	private void SetFriends()
	{
		Helpers.ClearSlot(FriendContent);

		List<RoomInfo> invitationList = new List<RoomInfo>();

		invitationList.AddRange(NetworkController.Instance.GetInvitations());

		if (invitationList.Count > 0)
		{
			bool invitationCaptionSet = false;

			foreach (RoomInfo invite in invitationList)
			{
				if (!invitationCaptionSet)
				{
					CreateCaption("Caption.Invitation", FriendContent.transform);
					invitationCaptionSet = true;
				}
				CreateInvitation(invite);
			}
		}

		List<PlayerData> friendsList = new List<PlayerData>();

		friendsList.AddRange(NetworkController.Instance.GetPlayingFriends(false));

		if (friendsList.Count > 0)
		{
			bool playingCaptionSet = false;

			foreach (PlayerData playerData in friendsList)
			{
				// Matches the friend against the "id" custom property of each player in the room;
				// a player without that property gets "-1" and so matches no normal ID.
				bool isInRoom = false;
				
				foreach (PhotonPlayer photonPlayer in PhotonNetwork.playerList)
				{
					string photonId = "-1";
					if (photonPlayer.customProperties.ContainsKey("id"))
						photonId = photonPlayer.customProperties["id"] as string;
					
					if (photonId == playerData.PlayerID)
					{
						isInRoom = true;
						break;
					}
				}
				if (isInRoom)
				{
					continue;
				}

				if (!playingCaptionSet)
				{
					CreateCaption("Caption.Playing", FriendContent.transform);
					playingCaptionSet = true;
				}
				CreateFriend(playerData);
			}
		}

		friendsList.Clear();

		friendsList.AddRange(NetworkController.Instance.GetOnlineFriends(false));

		if (friendsList.Count > 0)
		{
			bool onlineCaptionSet = false;

			foreach (PlayerData playerData in friendsList)
			{
				// Invited friends appear only in the invited section of LobbyContent.
				if (IsInvitated(playerData.PlayerID))
				{
					continue;
				}

				bool isPlaying = false;

				// A friend who is both online and playing is listed once, under the playing
				// caption.
				foreach (PlayerData playerDataPlaying in NetworkController.Instance.GetPlayingFriends(false))
				{
					if (playerDataPlaying.PlayerID == playerData.PlayerID)
					{
						isPlaying = true;
						break;
					}
				}

				if (isPlaying)
				{
					continue;
				}
				
				bool isInRoom = false;
				
				foreach (PhotonPlayer photonPlayer in PhotonNetwork.playerList)
				{
					string photonId = "-1";
					if (photonPlayer.customProperties.ContainsKey("id"))
						photonId = photonPlayer.customProperties["id"] as string;
					
					if (photonId == playerData.PlayerID)
					{
						isInRoom = true;
						break;
					}
				}
				if (isInRoom)
				{
					continue;
				}

				if (!onlineCaptionSet)
				{
					CreateCaption("Caption.Online", FriendContent.transform);
					onlineCaptionSet = true;
				}
				CreateFriend(playerData);
			}
		}

		friendsList.Clear();

		friendsList.AddRange(NetworkController.Instance.GetOfflineFriends(false));

		if (friendsList.Count > 0)
		{
			bool offlineCaptionSet = false;

			foreach (PlayerData playerData in friendsList)
			{
				// Offline friends are filtered like online ones, except that there is no playing
				// check.
				if (IsInvitated(playerData.PlayerID))
				{
					continue;
				}
				
				bool isInRoom = false;
				
				foreach (PhotonPlayer photonPlayer in PhotonNetwork.playerList)
				{
					string photonId = "-1";
					if (photonPlayer.customProperties.ContainsKey("id"))
						photonId = photonPlayer.customProperties["id"] as string;
					
					if (photonId == playerData.PlayerID)
					{
						isInRoom = true;
						break;
					}
				}
				if (isInRoom)
				{
					continue;
				}
				
				if (!offlineCaptionSet)
				{
					CreateCaption("Caption.Offline", FriendContent.transform);
					offlineCaptionSet = true;
				}
				CreateFriend(playerData);
			}
		}
	}

	/// <summary>
	/// Compares by PlayerID, not by object, so a different PlayerData instance with the same ID
	/// still counts as invited.
	/// </summary>
	private bool IsInvitated(string friendId)
	{
		for (int index = 0; index < invitedPlayers.Count; index++)
		{
			if (invitedPlayers[index].PlayerID == friendId)
			{
				return true;
			}
		}
		return false;
	}

	private void CreateFriend(PlayerData playerData)
	{
		GameObject friend = (GameObject)Instantiate(FriendPref, Vector3.zero, base.gameObject.transform.rotation);
		friend.transform.SetParent(FriendContent.transform);
		friend.transform.localScale = Vector3.one; // dont move this line -500 bugs
		friend.transform.localPosition = Vector3.zero;
		
		FriendsListItem friendListItem = friend.GetComponent<FriendsListItem>();
		// Friend rows use the false, true flags; room rows in CreateInvitedPlayer use invited,
		// false.
		friendListItem.InitPlayerItem(playerData, false, true);
	}

	private void CreateInvitation(RoomInfo invite)
	{
		GameObject friend = (GameObject)Instantiate(FriendPref, Vector3.zero, base.gameObject.transform.rotation);
		friend.transform.SetParent(FriendContent.transform);
		friend.transform.localScale = Vector3.one; // dont move this line -500 bugs
		friend.transform.localPosition = Vector3.zero;
		
		FriendsListItem friendListItem = friend.GetComponent<FriendsListItem>();
		friendListItem.InitInvitation(invite);
	}

	/// <summary>
	/// Resets LobbyContent and first sets the caption from the player list against 8. With a room
	/// present it hides the spinner, enables the join button, and rewrites the caption from the
	/// room's player count and GetMaxPlayerInRoom; for example 3 players with a maximum of 6 give
	/// "3 / 6 ". It then adds a row for each Photon player.
	/// </summary>
	private void SetRoomInfos()
	{
		Helpers.ClearSlot(LobbyContent);

		TextPlayersInRoom.text = ScriptLocalization.Get("Lobby.Room").Replace("[player]", PhotonNetwork.playerList.Length + " / " + 8 + " ");

		if (PhotonNetwork.room != null)
		{
			MainUIController.Instance.HideWaitingSpinner();
			
			ButtonJoinMatch.GetComponent<Button>().interactable = true;
			ButtonJoinMatch.GetComponentInChildren<Text>(true).text = ScriptLocalization.Get("Button.Join");
			
			string caption = ScriptLocalization.Get("Lobby.Room");
			string newCaption = caption.Replace("[player]", PhotonNetwork.room.playerCount + " / " + NetworkController.Instance.GetMaxPlayerInRoom() + " ");
			TextPlayersInRoom.text = newCaption;

			foreach (PhotonPlayer photonPlayer in PhotonNetwork.playerList)
			{
				PlayerData photonPlayerData = new PlayerData(photonPlayer);
				photonPlayerData.PlayerStatus = PlayerStatus.Playing;
				CreateInvitedPlayer(photonPlayerData, false);
			}
			
			// With invites present, SetInvitedPlayers clears LobbyContent again, so the room rows
			// just added are replaced by the local player and the invited list.
			if (invitedPlayers.Count > 0)
			{
				SetInvitedPlayers();
				SetFriends();
			}
		}
	}

	/// <summary>
	/// Shows a room from its RoomInfo without joining it and stores it as currentRoomInfo for later
	/// join calls.
	/// </summary>
	private void DisplayRoomInfos(RoomInfo roomInfo)
	{
		Debug.Log(roomInfo.ToStringFull());
		currentRoomInfo = roomInfo;
		string caption = ScriptLocalization.Get("Lobby.Room");
		// Adds one for the local player; a room with 3 players and a maximum of 8 shows "4 / 8 ".
		string newCaption = caption.Replace("[player]", (roomInfo.playerCount + 1) + " / " + roomInfo.maxPlayers + " ");
		TextPlayersInRoom.text = newCaption;
		
		ExitGames.Client.Photon.Hashtable customProperties = roomInfo.customProperties;

		if (customProperties.ContainsKey("Host"))
		{
			string hostId = customProperties["Host"] as string;
			Debug.Log(hostId);
		}

		// The local player row is added before parsing, so it stays even when the player list is
		// missing or not a JSON array.
		CreateLocalPlayer();

		// The Players property holds a JSON array as a string; each element becomes a PlayerData
		// row under the player caption, and an empty array adds no caption.
		if (customProperties.ContainsKey("Players"))
		{
			string playerArray = customProperties["Players"] as string;
			JSONObject serverArray = new JSONObject(playerArray, -2, false, false);
			if (!serverArray.IsArray)
			{
				return;
			}

			if (serverArray.list.Count > 0)
			{
				CreateCaption("Caption.Player", LobbyContent.transform);
				for (int index = 0; index < serverArray.list.Count; index++)
				{
					PlayerData playerData = new PlayerData(serverArray.list[index]);
					CreateInvitedPlayer(playerData, false);
				}
			}
		}
	}
	
	/// <summary>
	/// Clears LobbyContent and lists the local player, then the invited caption and each invited
	/// player with the invited flag left at its default of true.
	/// </summary>
	private void SetInvitedPlayers()
	{
		Helpers.ClearSlot(LobbyContent);
		CreateLocalPlayer();

		if (invitedPlayers.Count > 0)
		{
			CreateCaption("Caption.Invited", LobbyContent.transform);
			foreach (PlayerData invitedPlayer in invitedPlayers)
			{
				CreateInvitedPlayer(invitedPlayer);
			}
		}
	}

	/// <summary>
	/// Instantiates the caption prefab under the given parent and initializes it with a
	/// localization key.
	/// </summary>
	private void CreateCaption(string locaKey, Transform parent)
	{
		GameObject caption = (GameObject)Instantiate(CaptionPref, Vector3.zero, base.gameObject.transform.rotation);
		caption.transform.SetParent(parent);
		caption.transform.localScale = Vector3.one; // dont move this line -500 bugs
		caption.transform.localPosition = Vector3.zero;
		Caption captionLogic = caption.GetComponent<Caption>();
		captionLogic.InitCaption(locaKey);
	}

	/// <summary>
	/// The local player is always shown with status Playing and without the invited flag.
	/// </summary>
	private void CreateLocalPlayer()
	{
		PlayerData photonPlayerData = new PlayerData(PhotonNetwork.player);
		photonPlayerData.PlayerStatus = PlayerStatus.Playing;
		CreateInvitedPlayer(photonPlayerData, false);
	}

	private void CreateInvitedPlayer(PlayerData playerData, bool invited = true)
	{
		GameObject friendObj = (GameObject)Instantiate(FriendPref, Vector3.zero, base.gameObject.transform.rotation);
		friendObj.transform.SetParent(LobbyContent.transform);
		friendObj.transform.localScale = Vector3.one; // dont move this line -500 bugs
		friendObj.transform.localPosition = Vector3.zero;
		
		FriendsListItem friendListItem = friendObj.GetComponent<FriendsListItem>();
		friendListItem.InitPlayerItem(playerData, invited, false);
	}

	/// <summary>
	/// Stores the legion count chosen on a spawn item and updates which button is shown.
	/// </summary>
	private void HandleOnLegionSelected(int legions)
	{
		selectedLegions = legions;

		SetMatchOrLegionButton();
	}

	private void SetMatchOrLegionButton()
	{
		// Choosing more legions than the player owns swaps the join button for the legion shop
		// button; for example 3 selected with 2 owned shows the shop.
		if (selectedLegions > LegionController.Instance.Legions)
		{
			ButtonJoinMatch.SetActive(false);
			ButtonLegionShop.SetActive(true);
		}
		else
		{
			ButtonJoinMatch.SetActive(true);
			ButtonLegionShop.SetActive(false);
		}
	}
	#endregion
}
