/*
 * Keeps a list of leaderboard row objects under a content container in step with the score
 * dictionary from LeaderboardController. Rows are matched by player ID: existing rows are updated,
 * new IDs get a new row, and in live mode rows whose IDs left the dictionary are destroyed. After
 * each update the rows are sorted by descending score, numbered from 1 and reordered as siblings.
 * SetItemVisibility then shows either the top row only or the first four, using CanvasGroup alpha.
 * In final-result mode the component does not listen for changes, rebuilds every row, and on
 * enable logs an analytics event comparing the local player's score with entries that are not in
 * PhotonNetwork.playerList.
 */
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Valkyrie;

public class LeaderboardUI : MonoBehaviour
{
	[SerializeField]
	private GameObject leaderboardItemData;

	[SerializeField]
	private GameObject content;

	[SerializeField]
	private Text signText;

	[SerializeField]
	private bool isFinalResult;

	/// <summary>
	/// Rows in display order after each update; index i holds place i + 1.
	/// </summary>
	private List<GameObject> leaderboardItems = new List<GameObject>();

	/// <summary>
	/// In live mode OnEnable flips this to false through ActionOnSignClick, so the board opens
	/// collapsed to the top row. If signText is null the flip does not happen.
	/// </summary>
	private bool showAllPlayers = true;

	#region Unity Callbacks

	private void OnEnable()
	{
		if (!isFinalResult)
		{
			// Only live boards subscribe. OnDisable unsubscribes unconditionally, and removing a
			// handler that was never added does nothing.
			LeaderboardController.OnLeaderboardChanged += HandleOnLeaderboardChanged;
		}

		if (LeaderboardController.Instance != null)
		{
			// Fills the board from the current state at once, because the event only arrives on
			// later changes.
			HandleOnLeaderboardChanged(LeaderboardController.Instance.GetCurrentLeaderboard());
		}

		if (!isFinalResult && showAllPlayers)
		{
			ActionOnSignClick();
		}

		// log analytics event for bots be better than player
		if (isFinalResult && LeaderboardController.Instance != null)
		{
			// Stays 0 if the local player's ID is not in the leaderboard.
			var playerScore = 0;
			foreach (KeyValuePair<PhotonPlayer, PlayerScore> player in LeaderboardController.Instance.GetCurrentLeaderboard())
			{
				if (player.Key.ID == PhotonNetwork.player.ID)
				{
					playerScore = player.Value.Score;
					break;
				}
			}

			var isBotBetterThanPlayer = false;
			// An entry counts as a bot when its ID matches no PhotonPlayer in playerList. Only a
			// strictly higher score sets the flag: with the local player on 10, a bot on 12 logs
			// ABotIsBetterThanPlayer, while a bot on 10 logs PlayerIsBetterThanBots.
			foreach (KeyValuePair<PhotonPlayer, PlayerScore> player in LeaderboardController.Instance.GetCurrentLeaderboard())
			{
				var isRealPlayer = false;
				foreach (PhotonPlayer pl in PhotonNetwork.playerList)
				{
					if (pl.ID == player.Key.ID)
					{
						isRealPlayer = true;
						break;
					}
				}

				if (!isRealPlayer && player.Value.Score > playerScore)
				{
					isBotBetterThanPlayer = true;
					break;
				}
			}

			if (isBotBetterThanPlayer)
			{
				AnalyticsController.Instance.LogEvent("ABotIsBetterThanPlayer");
			}
			else
			{
				AnalyticsController.Instance.LogEvent("PlayerIsBetterThanBots");
			}
		}
	}

	private void OnDisable()
	{
		LeaderboardController.OnLeaderboardChanged -= HandleOnLeaderboardChanged;
	}

	#endregion

	public void ActionOnSignClick()
	{
		if (signText == null)
		{
			return;
		}

		// The toggle happens before the label update. The label reads "-" when expanded and is
		// only changed while it is active and rows exist, but visibility is always reapplied.
		showAllPlayers = !showAllPlayers;

		if (signText.gameObject.activeInHierarchy && leaderboardItems.Count > 0)
		{
			signText.text = showAllPlayers ? "-" : "+";
		}

		SetItemVisibility();
	}

	private void HandleOnLeaderboardChanged(Dictionary<PhotonPlayer, PlayerScore> leaderboard)
	{
		if (isFinalResult)
		{
			// Final results rebuild from empty, which is why the removal pass below is skipped in
			// this mode.
			Helpers.ClearSlot(content);
			leaderboardItems.Clear();
		}

		// Update leaderboard item, add new one
		foreach (KeyValuePair<PhotonPlayer, PlayerScore> player in leaderboard)
		{
			var foundData = false;
			foreach (GameObject item in leaderboardItems)
			{
				LeaderboardItemData itemData = item.GetComponent<LeaderboardItemData>();
				if (itemData.Id == player.Key.ID)
				{
					// An existing row gets a fully transparent colour if no swarm group exists for
					// its ID.
					Color itemColor = new Color(0f, 0f, 0f, 0f);
					SwarmGroupController swarmGroup = SwarmsController.Instance.GetSwarmGroupByID(player.Key.ID);
					if (swarmGroup != null)
					{
						itemColor = swarmGroup.GroupColor;
					}

					itemData.SetLeaderboardItemData(player.Key.name,
							player.Value,
							itemColor);

					foundData = true;
					break;
				}
			}

			if (!foundData)
			{
				// The first loop takes the colour of a group whose photonView owner ID equals the
				// player ID. Only if none matched, the second loop matches AI groups by BotPlayer
				// name. In both loops the last match wins, and white is kept when nothing matches.
				Color itemColor = Color.white;
				var isBot = false;
				foreach (SwarmGroupController swarmGroup in SwarmsController.Instance.GetAllSwarmGroups())
				{
					if (swarmGroup.photonView.ownerId == player.Key.ID)
					{
						itemColor = swarmGroup.GroupColor;
						isBot = true;
					}
				}

				if (!isBot)
				{
					foreach (SwarmGroupController swarmGroup in SwarmsController.Instance.GetAllSwarmGroups())
					{
						if (!swarmGroup.IsPlayerGroup() && swarmGroup.GetComponent<SwarmGroupAIController>() != null)
						{
							if (swarmGroup.GetComponent<SwarmGroupAIController>().BotPlayer == player.Key.name)
							{
								itemColor = swarmGroup.GroupColor;
							}
						}
					}
				}

				// Receive url from data (if exisits)
				var url = string.Empty;
				object urlData;
				player.Key.customProperties.TryGetValue("url", out urlData);
				if (urlData != null)
				{
					// The cast assumes the "url" custom property holds a string.
					url = (string)urlData;
				}

				GameObject newData = Instantiate(leaderboardItemData, Vector3.zero, gameObject.transform.rotation) as GameObject;
				newData.GetComponent<LeaderboardItemData>().SetLeaderboardItemData(player.Key,
						player.Value,
						!isFinalResult ? itemColor : Color.white,
						url);
				// After parenting, scale and z are reset so the row sits flat inside the layout
				// container.
				newData.transform.SetParent(content.transform);
				newData.transform.localScale = Vector3.one;
				newData.transform.localPosition = new Vector3(newData.transform.localPosition.x, newData.transform.localPosition.y, 0);
				leaderboardItems.Add(newData);
			}
		}

		// Remove extra items
		if (!isFinalResult)
		{
			// Removals are collected first so that leaderboardItems is not changed while it is
			// being enumerated.
			List<GameObject> itemsForRemove = new List<GameObject>();
			foreach (GameObject item in leaderboardItems)
			{
				int itemID = item.GetComponent<LeaderboardItemData>().Id;

				var playerFound = false;
				foreach (KeyValuePair<PhotonPlayer, PlayerScore> player in leaderboard)
				{
					if (itemID == player.Key.ID)
					{
						playerFound = true;
						break;
					}
				}

				if (!playerFound)
				{
					itemsForRemove.Add(item);
				}
			}

			foreach (GameObject item in itemsForRemove)
			{
				leaderboardItems.Remove(item);
				Destroy(item);
			}
		}

		// Orders rows by descending Score.
		leaderboardItems.Sort(delegate(GameObject t1, GameObject t2)
				{
					return t1.GetComponent<LeaderboardItemData>().Score > t2.GetComponent<LeaderboardItemData>().Score ? -1 : 1;
				});

		for (var i = 0; i < leaderboardItems.Count; i++)
		{
			leaderboardItems[i].GetComponent<LeaderboardItemData>().SetPlace(i + 1);
			// Sibling order is set to match the sorted order, so the layout shows place 1 first.
			leaderboardItems[i].transform.SetSiblingIndex(i);
		}

		if (signText == null)
		{
			return;
		}

		if (gameObject.activeInHierarchy)
		{
			if (leaderboardItems.Count > 0)
			{
				// The toggle row (the parent of signText) is shown only when at least one row
				// exists.
				signText.transform.parent.gameObject.SetActive(true);
			}
			else
			{
				signText.transform.parent.gameObject.SetActive(false);
			}

			SetItemVisibility();
		}
	}

	/// <summary>
	/// Hidden rows keep their layout space because only alpha changes. Collapsed shows index 0
	/// only; expanded shows indexes 0–3, so with 6 rows, 2 get alpha 0. Each row needs a
	/// CanvasGroup.
	/// </summary>
	private void SetItemVisibility()
	{
		if (!showAllPlayers)
		{
			for (var i = 0; i < leaderboardItems.Count; i++)
			{
				leaderboardItems[i].GetComponent<CanvasGroup>().alpha = i == 0 ? 1f : 0f;
			}
		}
		else
		{
			for (var i = 0; i < leaderboardItems.Count; i++)
			{
				if (i < 4)
				{
					leaderboardItems[i].GetComponent<CanvasGroup>().alpha = 1;
				}
				else
				{
					leaderboardItems[i].GetComponent<CanvasGroup>().alpha = 0;
				}
			}
		}
	}

	public void ResetLeaderboard()
	{
		// With a sign label, this only resets the label, hides the toggle row and re-expands, and
		// only while the label is active; rows are kept. Without a sign label, the content is
		// cleared through Helpers.ClearSlot and the list is emptied.
		if (signText != null)
		{
			if (signText.gameObject.activeInHierarchy)
			{
				signText.text = "-";
				signText.transform.parent.gameObject.SetActive(false);
				showAllPlayers = true;
			}
		}
		else
		{
			Helpers.ClearSlot(content);
			leaderboardItems.Clear();
		}
	}
}
