using UnityEngine;

/// <summary>
/// Status of an player regarding to an PlayerData class.
/// </summary>
public enum PlayerStatus
{
    Online,     // PlayerStatus.Online, if the friend is online
    Offline,    // PlayerStatus.Offline, if the friend is offline
    Playing     // PlayerStatus.Playing, if the friend is in a multiplayer match (room) and online
}

/// <summary>
/// Defines player – data, necessary to display his status in the friend list or his friendship request.
/// </summary>
public class PlayerData
{
	public PlayerStatus PlayerStatus;
	/// <summary>
	/// "-1" means no id is known.
	/// </summary>
	public string PlayerID = "-1";
	public string PlayerName = string.Empty;
	public string AvatarUrl = string.Empty;
	public string RoomName = string.Empty;
	public int PlayerLevel = 1;
	public Enums.NationType PlayerNation = Enums.NationType.Vikings;

	/// <summary>
	/// Creates an empty PlayerData.
	/// </summary>
	public PlayerData()
	{
	}

	/// <summary>
	/// Creates a new PlayerData with given data.
	/// </summary>
	/// <param name="playerID">Player identifier.</param>
	/// <param name="playerName">Player name.</param>
	/// <param name="avatarURL">URL link to players avatar.</param>
	/// <param name="playerStatus">Current player's status.</param>
	public PlayerData(string playerID, string playerName, string avatarURL, int playerLevel, Enums.NationType playerNation, PlayerStatus playerStatus)
	{
		this.PlayerID = playerID;
		this.PlayerName = playerName;
		this.AvatarUrl = avatarURL;
		this.PlayerLevel = playerLevel;
		this.PlayerNation = playerNation;
		this.PlayerStatus = playerStatus;

        // Every constructor except the parameterless one registers the new object with
        // FriendsController.
        FriendsController.Instance.AddFriend(this);
	}

	/// <summary>
	/// Create a new friend data object.
	/// </summary>
	/// <param name="photonPlayer">Photon player.</param>
	public PlayerData(PhotonPlayer photonPlayer)
	{
		var dic = photonPlayer.customProperties;
		PlayerName = photonPlayer.name;			

		if (dic.ContainsKey("level"))
			PlayerLevel = (int)dic["level"];
		if (dic.ContainsKey("nation"))
			PlayerNation = (Enums.NationType)((int)dic["nation"]);
		if (dic.ContainsKey("id"))
			PlayerID = dic["id"] as string;
		if (dic.ContainsKey("url"))
			AvatarUrl = dic["url"] as string;

		PlayerStatus = PlayerStatus.Online;

        FriendsController.Instance.AddFriend(this);
	}

	/// <summary>
	/// Create a new friend data object.
	/// </summary>
	/// <param name="friendInfo">Facebook friend info.</param>
	public PlayerData(FriendInfo friendInfo)
	{
		PlayerStatus = PlayerStatus.Offline;

		FB_UserInfo fbui = SA_Singleton<SPFacebook>.Instance.GetFriendById(friendInfo.Name);

		// An unknown Facebook friend returns early, left Offline with default values and not
		// registered.
		if(fbui == null)
			return;

		PlayerID = fbui.Id;
		PlayerName = fbui.FirstName;
		AvatarUrl = fbui.GetProfileUrl(FB_ProfileImageSize.square);

        var swarmSmashFriend = FriendsController.Instance.GetFriendById(PlayerID);
        // Assumes FriendsController already knows this id; a null result throws here.
        PlayerLevel = swarmSmashFriend.PlayerLevel;
        PlayerNation = swarmSmashFriend.PlayerNation;

        if (friendInfo.IsOnline)
            if (friendInfo.IsInRoom)
            {
                PlayerStatus = PlayerStatus.Playing;
                RoomName = friendInfo.Room;
            }
            else
                PlayerStatus = PlayerStatus.Online;
		else
			PlayerStatus = PlayerStatus.Offline;

        FriendsController.Instance.AddFriend(this);
	}

    /// <summary>
    /// Creates a friend data object by a json string.
    /// </summary>
    /// <param name="jsonString"></param>
    public PlayerData(string jsonString)
    {
        ParsePlayerData(new JSONObject(jsonString));
    }
    public PlayerData(JSONObject jsonPlayerData)
    {
        ParsePlayerData(jsonPlayerData);
    }
    private void ParsePlayerData(JSONObject jsonPlayerData)
    {
        jsonPlayerData.GetField(out PlayerName, "name", "Player");
		jsonPlayerData.GetField(out PlayerLevel, "level", 1);
        // PlayerID is read from "playerId", as written by GetPlayerDataJson.
        jsonPlayerData.GetField(out PlayerID, "playerId", "-1");
        jsonPlayerData.GetField(out AvatarUrl, "url", string.Empty);        
		int nation = 0;
		jsonPlayerData.GetField(out nation, "nation", 0);
		PlayerNation = (Enums.NationType)nation;

		// Data parsed from JSON is always marked as Playing.
		PlayerStatus = PlayerStatus.Playing;
        FriendsController.Instance.AddFriend(this);
    }

    /// <summary>
    /// Returns the player data as json string.
    /// </summary>
    /// <returns></returns>
    public JSONObject GetPlayerDataJson()
    {
        JSONObject jsonPlayerData = new JSONObject(JSONObject.Type.OBJECT);
        jsonPlayerData.AddField("playerId", PlayerID);
        jsonPlayerData.AddField("name", PlayerName);
		jsonPlayerData.AddField("level", PlayerLevel);
        jsonPlayerData.AddField("url", AvatarUrl);
		jsonPlayerData.AddField("nation", (int)PlayerNation);

        return jsonPlayerData;
    }
}
