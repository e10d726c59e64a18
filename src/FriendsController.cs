/*
 * Keeps a list of friends' PlayerData, stored as JSON under the PlayerPrefs key "Friends".
 * Enabling resets the list and reloads it, disabling or destroying writes it back, and AddFriend
 * merges entries by PlayerID.
 */
using UnityEngine;
using System.Collections.Generic;

public class FriendsController : MonoBehaviour 
{

	public static FriendsController Instance;

	private List<PlayerData> friends;

	public void OnEnable()
	{
		Instance = this;
		friends = new List<PlayerData>();
		LoadValues();
	}

	public void OnDisable()
	{
		SaveValues();
	}

	public void OnDestroy()
	{
		SaveValues();
	}

	public void AddFriend(PlayerData friend)
	{
		// An existing entry keeps its other fields; only level and nation are refreshed from the
		// incoming data.
		PlayerData localData = friends.Find(x => x.PlayerID == friend.PlayerID);
		if (localData != null)
		{
			int index = friends.IndexOf(localData);

			localData.PlayerLevel = friend.PlayerLevel;
			localData.PlayerNation = friend.PlayerNation;

			friends[index] = localData;
		}
		else
		{
			friends.Add(friend);
		}

	}

	public void LoadValues()
	{
		JSONObject jsonObj = new JSONObject(PlayerPrefs.GetString("Friends", string.Empty));

		// A missing key yields an empty string, and any stored value that is not a non-empty array
		// leaves the list empty.
		if (!jsonObj.IsArray 
			|| jsonObj.list.Count == 0)
		{
			return;
		}

		foreach (JSONObject friendJson in jsonObj.list)
		{
			PlayerData friend = new PlayerData(friendJson);
			// Going through AddFriend merges entries with the same id in stored data into one.
			AddFriend(friend);
		}

	}

	public void SaveValues()
	{		
		JSONObject jsonObj = new JSONObject();

		foreach (PlayerData friend in friends)
		{
			JSONObject friendJson = friend.GetPlayerDataJson();
			jsonObj.Add(friendJson);
		}

		PlayerPrefs.SetString("Friends", jsonObj.ToString());
	}

	public PlayerData GetFriendById(string playerID)
	{
		PlayerData friend = friends.Find(x => x.PlayerID == playerID);
		// Never returns null: an unknown id yields a new blank PlayerData, which is not added to
		// the list.
		if (friend == null)
		{
			friend = new PlayerData();
		}

		return friend;
	}

}
