/*
 * Keeps the match score table keyed by PhotonPlayer. Bots get locally built PhotonPlayer entries
 * matched by name. AddScoreToPlayer and AddScoreToBot add to the totals in the current table and
 * broadcast the new totals by RPC to all clients, the sender included. OnPlayerScore and
 * OnBotScore then store those totals, raise change events, check announcement thresholds and test
 * for a winner. A round ends either in EvaluateMatchEnd or in TimeIsUp, and both paths run
 * OnPlayerWonRound for XP, missions and OnRoundFinished. isRoundFinished then freezes
 * announcements, win checks and removals until a restart.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LeaderboardController : Photon.MonoBehaviour
{
	public static LeaderboardController Instance;

	private bool isRoundFinished;
	/// <summary>
	/// Recreated in every OnEnable, so disabling the component discards all scores.
	/// </summary>
	private Dictionary<PhotonPlayer, PlayerScore> currentLeaderboard;
	/// <summary>
	/// The next score threshold that triggers an announcement. It starts at the first balanced
	/// threshold.
	/// </summary>
	private int lastScoreAnnouncement;
	private int[] scoreAnnoucement;

	public delegate void OnPlayerPointsChangedHandler(PointIncreaseSource source, int points);
	public static event OnPlayerPointsChangedHandler OnPlayerPointsChanged;

	public delegate void OnRoundFinishedHandler(PhotonPlayer playerWhoWon);
	public static event OnRoundFinishedHandler OnRoundFinished;

	public delegate void OnLeaderboardChangedHandler(Dictionary<PhotonPlayer, PlayerScore> leaderboard);
	public static event OnLeaderboardChangedHandler OnLeaderboardChanged;

	public delegate void OnAnnoucementHandler(string playerName, int score);
	public static event OnAnnoucementHandler OnAnnouncement;

	public enum PointIncreaseSource
	{
		Mercenary,
		RangeAttack,
		MeleeAttack,
		EnemyKilled
	}

	public void RemoveBot(string botName)
	{
		if 	(this.isRoundFinished == true)
		{
			return;
		}

		foreach (KeyValuePair<PhotonPlayer, PlayerScore> pair in this.currentLeaderboard)
		{
			if (pair.Key.name == botName)
			{
				// The loop breaks right after Remove, because continuing to enumerate a Dictionary
				// after changing it throws.
				currentLeaderboard.Remove(pair.Key);
				break;
			}
		}

		UpdateLeaderboard();
	}

	public int CalcCurrentPlayerRank(int photonPlayerId)
	{
		// LINQ orderby is stable, so tied scores keep dictionary order. Ranks are 1-based. For
		// example, scores 80, 80 and 50 put the 50 at rank 3. An ID that is not found returns
		// Count + 1.
		var sortedDict = from entry in this.currentLeaderboard orderby entry.Value.Score descending select entry;
		int position = 1;
		
		foreach (KeyValuePair<PhotonPlayer, PlayerScore> pair in sortedDict)
		{
			if (pair.Key.ID == photonPlayerId)
				break;

			position++;
		}

		return position;
	}

	public int CalcCurrentPlayerRank()
	{
		return this.CalcCurrentPlayerRank(PhotonNetwork.player.ID);
	}

	public Dictionary<PhotonPlayer, PlayerScore> GetCurrentLeaderboard()
	{
		return this.currentLeaderboard;
	}

	/// <summary>
	/// Sends new totals, not deltas. A player at 40 who gains 10 is sent as 50. A player not yet in
	/// the table starts from zero. Status is replaced, not added.
	/// </summary>
	public void AddScoreToPlayer(int swarmGroupId, int playerID, int score, int kill = 0, int death = 0, int status = 0, PointIncreaseSource source = PointIncreaseSource.Mercenary)
	{
		int playerScore = 0;
		int kills = 0;
		int deaths = 0;

		foreach (KeyValuePair<PhotonPlayer, PlayerScore> pair in this.currentLeaderboard)
		{
			if (pair.Key.ID == playerID)
			{
				playerScore = pair.Value.Score;
				kills = pair.Value.Kills;
				deaths = pair.Value.Deaths;
			}
		}

		this.SendPlayerScore(swarmGroupId, playerID, playerScore + score, kills + kill, deaths + death, status, (int)source);
	}

	public void AddScoreToBot(int swarmGroupId, string botName, int botScore, Color32 botColor, int kill = 0, int death = 0, int status = 0)
	{
		int score = 0;
		int kills = 0;
		int deaths = 0;

		foreach (KeyValuePair<PhotonPlayer, PlayerScore> pair in this.currentLeaderboard)
		{
			if (pair.Key.name == botName)
			{
				score = pair.Value.Score;
				kills = pair.Value.Kills;
				deaths = pair.Value.Deaths;
			}
		}

		this.SendBotScore(swarmGroupId, botName, score + botScore, botColor, kills + kill, deaths + death, status);
	}

	public void TimeIsUp()
	{
		if (NetworkController.Instance.IsConnectionLost == true)
		{
			return;
		}

		int playerScore = 0;
		PhotonPlayer playerWithHighestScore = PhotonNetwork.player;

		// With >= starting from 0, later entries win ties. An empty table leaves the local player
		// as the winner.
		foreach (KeyValuePair<PhotonPlayer, PlayerScore> pair in this.currentLeaderboard)
		{
			if (pair.Value.Score >= playerScore)
			{
				playerScore = pair.Value.Score;
				playerWithHighestScore = pair.Key;
			}
		}
		
		this.OnPlayerWonRound(playerWithHighestScore);
		this.isRoundFinished = true;
	}

	private void Awake()
	{
		Instance = this;
	}

	private void OnEnable()
	{
		this.currentLeaderboard = new Dictionary<PhotonPlayer, PlayerScore>();

		this.scoreAnnoucement = Balancing.Instance.PointsAnnouncement;
		this.lastScoreAnnouncement = this.scoreAnnoucement[0];

		GameController.OnRestart += HandleOnRestart;
		NetworkController.OnUpdatePlayersInRoom += HandleOnUpdatePlayersInRoom;
	}
	
	private void OnDisable()
	{
		GameController.OnRestart -= HandleOnRestart;
		NetworkController.OnUpdatePlayersInRoom -= HandleOnUpdatePlayersInRoom;
	}
	
	private void HandleOnUpdatePlayersInRoom(PhotonPlayer[] players)
	{
		for (int i = 0; i < players.Count(); i++)
		{
			// Called directly, not by RPC, so it only seeds this client. New players get a zero
			// entry. Existing entries are left alone because a zero total is not applied.
			this.OnPlayerScore(-1, players[i].ID, 0, 0, 0, 0, (int)PointIncreaseSource.MeleeAttack);
		}
	}

	private void HandleOnRestart()
	{
		this.isRoundFinished = false;
		this.lastScoreAnnouncement = 0;
	}

	private void SendPlayerScore(int swarmGroupId, int playerId, int playerScore, int kills, int deaths, int status, int source)
	{
		// PhotonTargets.All includes the sender, so the local table is updated only through this
		// same RPC handler.
		PhotonNetwork.RPC(this.photonView, "OnPlayerScore", PhotonTargets.All, true, swarmGroupId, playerId, playerScore, kills, deaths, status, source);
	}

	private void SendBotScore(int swarmGroupId, string botName, int botScore, Color32 botColor, int kills, int deaths, int status)
	{
		// Color32 is sent as three bytes. The receiver always sets alpha to 255.
		PhotonNetwork.RPC(this.photonView, "OnBotScore", PhotonTargets.All, true, swarmGroupId, botName, botScore, botColor.r, botColor.g, botColor.b, kills, deaths, status);
	}

	[PunRPC]
	private void OnBotScore(int swarmGroupId, string botName, int botScore, byte colorR, byte colorG, byte colorB, int kills, int deaths, int status)
	{
		bool entryFound = false;

		foreach (KeyValuePair<PhotonPlayer, PlayerScore> pair in this.currentLeaderboard)
		{
			if (pair.Key.name == botName)
			{
				this.currentLeaderboard[pair.Key].Score = botScore;
				this.currentLeaderboard[pair.Key].Kills = kills;
				this.currentLeaderboard[pair.Key].Deaths = deaths;
				this.currentLeaderboard[pair.Key].Status = status;
				this.currentLeaderboard[pair.Key].SwarmGroupID = swarmGroupId;

				entryFound = true;
				break;
			}
		}

		if (entryFound == false)
		{
			// A synthetic player whose ID comes from the name hash. Later lookups match bots by
			// name, not by this ID.
			PhotonPlayer botPlayer = new PhotonPlayer(true, botName.GetHashCode() + 1000, botName);
			botPlayer.customProperties.Add("Color", ColorUtility.ToHtmlStringRGBA(new Color32(colorR, colorG, colorB, 255)));
			this.currentLeaderboard.Add(botPlayer, new PlayerScore(botScore, kills, deaths, status));
		}
		
		if (OnLeaderboardChanged != null)
		{
			OnLeaderboardChanged(this.currentLeaderboard);
		}

		this.CheckForAnnouncement();
		this.EvaluateMatchEnd();
	}

	[PunRPC]
	private void OnPlayerScore(int swarmGroupId, int playerId, int playerScore, int kills, int deaths, int status, int source = (int)PointIncreaseSource.MeleeAttack)
	{
		// Only IDs present in PhotonNetwork.playerList are applied. The change events below are
		// raised either way.
		foreach (PhotonPlayer player in PhotonNetwork.playerList)
		{
			if (player.ID == playerId)
			{
				int gameScore = 0;

				if (this.currentLeaderboard.ContainsKey(player))
				{
					// A zero total means "no update" for an existing entry, so join seeding never
					// wipes a score. gameScore is the gain. For example, going from 30 to 45
					// reports 15.
					if (playerScore != 0)
					{
						gameScore = playerScore - this.currentLeaderboard[player].Score;

						this.currentLeaderboard[player].Score = playerScore;
						this.currentLeaderboard[player].Kills = kills;
						this.currentLeaderboard[player].Deaths = deaths;
						this.currentLeaderboard[player].Status = status;
						this.currentLeaderboard[player].SwarmGroupID = swarmGroupId;
					}
				}
				else
				{
					this.currentLeaderboard.Add(player, new PlayerScore(playerScore, kills, deaths, status));
					gameScore = playerScore;
				}

				// Only the local player's GamePoints, rank and points event are updated.
				if (GameController.Instance != null && PhotonNetwork.player == player)
				{
					if (playerScore != 0)
					{
						GameController.Instance.GamePoints = playerScore;
					}

					GameController.Instance.SetPlayerRank(this.CalcCurrentPlayerRank());
					
					if (OnPlayerPointsChanged != null)
					{
						OnPlayerPointsChanged((PointIncreaseSource)source, gameScore);
					}
				}
			}
		}

		if (OnLeaderboardChanged != null)
		{
			OnLeaderboardChanged(this.currentLeaderboard);
		}

		this.CheckForAnnouncement();
		this.EvaluateMatchEnd();
	}

	private void CheckForAnnouncement()
	{
		if (this.isRoundFinished == true)
			return;

		int maxScore = 0;
		PhotonPlayer maxScoreOwner = null;

		// Strict > keeps the first of tied leaders, and a zero leader is never announced.
		foreach (KeyValuePair<PhotonPlayer, PlayerScore> pair in this.currentLeaderboard)
		{
			if (pair.Value.Score > maxScore)
			{
				maxScore = pair.Value.Score;
				maxScoreOwner = pair.Key;
			}
		}

		if (maxScore >= this.lastScoreAnnouncement && maxScoreOwner != null)
		{
			if (OnAnnouncement != null)
			{
				OnAnnouncement(maxScoreOwner.name, this.lastScoreAnnouncement);
			}

			// Moves to the first threshold above the one just announced. For example, with
			// thresholds [100, 250, 500], a leader reaching 120 announces 100 and the next
			// threshold becomes 250.
			for (int i = 0; i < this.scoreAnnoucement.Length; i++)
			{
				if (this.scoreAnnoucement[i] > this.lastScoreAnnouncement)
				{
					this.lastScoreAnnouncement = this.scoreAnnoucement[i];
					break;
				}
			}
		}
	}

	private void EvaluateMatchEnd()
	{
		if (this.isRoundFinished == true)
			return;

		foreach (KeyValuePair<PhotonPlayer, PlayerScore> pair in this.currentLeaderboard)
		{
			// The first pass only detects whether anyone reached the threshold. The second pass
			// picks the highest of those, and the earliest entry wins a tie.
			if (pair.Value.Score >= Balancing.Instance.PointsNeededToWinRound)
			{
				this.isRoundFinished = true;
				break;
			}
		}

		if (this.isRoundFinished == true)
		{
			int score = 0;
			PhotonPlayer playerWhoWon = null;

			foreach (KeyValuePair<PhotonPlayer, PlayerScore> pair in this.currentLeaderboard)
			{
				if (pair.Value.Score >= Balancing.Instance.PointsNeededToWinRound && pair.Value.Score > score)
				{
					score = pair.Value.Score;
					playerWhoWon = pair.Key;
				}
			}

			if (playerWhoWon != null)
			{
				this.OnPlayerWonRound(playerWhoWon);
			}
		}
	}

	private void OnPlayerWonRound(PhotonPlayer photonPlayer)
	{
		// Battle progress is counted for every finished round. WinBattle is counted only when the
		// local player won.
		MissionController.Instance.CheckMission(MissionType.Battle, MissionTarget.Combat, 1);

		if (photonPlayer.ID == PhotonNetwork.player.ID)
		{
			// Both branches pass the winner's ID. The match-won XP bonus therefore applies only
			// when the winner is the local player.
			this.CalcXpForMatch(photonPlayer.ID);

			MissionController.Instance.CheckMission(MissionType.WinBattle, MissionTarget.Combat, 1);
		}
		else
		{
			this.CalcXpForMatch(photonPlayer.ID);
		}

		if (OnRoundFinished != null)
		{
			OnRoundFinished(photonPlayer);
		}
	}

	private void OnPhotonPlayerConnected(PhotonPlayer photonPlayer)
	{
		// A Photon callback invoked by name when someone joins. It seeds the newcomer with a zero
		// score.
		this.OnPlayerScore(-1, photonPlayer.ID, 0, 0, 0, 0, (int)PointIncreaseSource.MeleeAttack);
		this.UpdateLeaderboard();
	}

	private void OnPhotonPlayerDisconnected(PhotonPlayer photonPlayer)
	{
		DebugController.Log("OnPhotonPlayerDisconnected");

		// After the round ends, leavers stay in the table so the final standings keep them.
		if (this.isRoundFinished == true)
			return;

		this.currentLeaderboard.Remove(photonPlayer);
		this.UpdateLeaderboard();
	}

	private void UpdateLeaderboard()
	{
		if (OnLeaderboardChanged != null)
		{
			OnLeaderboardChanged(this.currentLeaderboard);
		}
	}

	private void CalcXpForMatch(int playerId)
	{
		// Uses the local player's rank, clamped to the size of the table. For example, with three
		// entries, rank 5 becomes position 3 and index 2.
		int positionClamped = Mathf.Clamp(this.CalcCurrentPlayerRank(), 1, Balancing.Instance.XpMatchRanking.Count);
		int indexClamed = Mathf.Clamp(positionClamped - 1, 0, Balancing.Instance.XpMatchRanking.Count - 1);
		GameController.Instance.RegisterAndGiveXpGain(Balancing.Instance.XpMatchRanking[indexClamed]);

		if (playerId == PhotonNetwork.player.ID)
		{
			GameController.Instance.RegisterAndGiveXpGain(Balancing.Instance.XpMatchWon);
		}
	}
}
