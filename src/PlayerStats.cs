/*
 * Keeps a running tally of match results, army losses, kills and conquered treasures for the local
 * player. Only events tied to this client's Photon player ID are counted. OnEnable hooks three
 * static game events and OnDisable unhooks them; each handler checks IsRankedMatch before bumping
 * a counter. Awake publishes the component as the static Instance that SaveController uses.
 * SaveValues writes the counters to a JSON object and to PlayerPrefs, and LoadValues reads them
 * back from a given object or, when given null, from that PlayerPrefs string.
 */
using System;
using UnityEngine;


public class PlayerStats : MonoBehaviour
{
	/// <summary>
	/// Assigned in Awake, so the last component to wake replaces any earlier one.
	/// </summary>
	public static PlayerStats Instance;


	/// <summary>
	/// The public setters are private, so only the event handlers change the counters. LoadValues
	/// bypasses the setters and writes the backing fields directly.
	/// </summary>
	private UInt32 battleVictories = 0;
	public UInt32 BattleVictories 
	{
		get{return this.battleVictories;} 
		private set{ this.battleVictories = value;}
	}
	private UInt32 battleDefeats = 0;
	public UInt32 BattleDefeats 
	{
		get{return this.battleDefeats;} 
		private set{ this.battleDefeats = value;}
	}

	private UInt32 enemiesAnnihilated = 0;
	public UInt32 EnemiesAnnihilated 
	{
		get{ return enemiesAnnihilated;}
		private set{ this.enemiesAnnihilated = value;}
	}

	private UInt32 ownArmyAnnihilated = 0;
	public UInt32 OwnArmyAnnihilated 
	{
		get{ return ownArmyAnnihilated;}
		private set{ this.ownArmyAnnihilated = value;}
	}

	private UInt32 treasuresConquered = 0;
	public UInt32 TreasuresConquered 
	{
		get{ return treasuresConquered;}
		private set{ this.treasuresConquered = value;}
	}


	private UInt32 bountiesCashed = 0;
	public UInt32 BountiesCashed 
	{
		get{ return bountiesCashed;}
		private set{ this.bountiesCashed = value;}
	}
	 
	public void OnEnable()
	{
		// The handlers must be removed again in OnDisable. Otherwise the static events keep
		// calling into a disabled or destroyed component.
		GuiGameResult.OnGameResultKnown += OnGameResultKnown;
		SwarmGroupController.OnPlayerKilled += OnPlayerKilled;
		ConquerObject.OnObjectSuccessfulConquered += OnObjectSuccessfulConquered;
	}

	public void OnDisable()
	{
		GuiGameResult.OnGameResultKnown -= OnGameResultKnown;
		SwarmGroupController.OnPlayerKilled -= OnPlayerKilled;
		ConquerObject.OnObjectSuccessfulConquered -= OnObjectSuccessfulConquered;
	}
	
	private void Awake ()
	{
		Instance = this;
	}

	void OnObjectSuccessfulConquered( int conquererid, ConquerObject.Type objecttype, Vector3 origin )
	{
		if( !IsRankedMatch() )
		{
			return;
		}
		// Conquests made by other players are ignored. Among the local player's conquests, only
		// the Treasure type is counted.
		if (conquererid != PhotonNetwork.player.ID)
		{
			return;
		}
		switch (objecttype) 
		{
		case ConquerObject.Type.Treasure:
			TreasuresConquered ++;
			break;
		default:
			break;
		}

	}

	private void OnPlayerKilled(int victimid, int killerid, bool victimwasplayer)
	{
		if( !IsRankedMatch() )
		{
			return;
		}
		// Both checks run independently. If the local player destroys their own army, victim and
		// killer are the same ID: OwnArmyAnnihilated goes up by one while EnemiesAnnihilated stays
		// unchanged.
		if (victimid == PhotonNetwork.player.ID)
		{
			OwnArmyAnnihilated ++;
		}
		
		if (killerid == PhotonNetwork.player.ID && victimid != killerid)
		{
			EnemiesAnnihilated ++;
		}
	}

	private void OnGameResultKnown(int points, int pointsneededforwin, int rank)
	{
		if( !IsRankedMatch() )
		{
			return;
		}

		// Rank 0 counts as neither a win nor a loss. Rank 1 is a victory, and any other rank, such
		// as 2 or 3, is a defeat.
		if (rank == 0)
		{
			return;
		}
		if (rank == 1)
		{
			BattleVictories ++;
		}
		else
		{
			BattleDefeats ++;
		}		
	}

	private bool IsRankedMatch()
	{
		return true;
	}

	#region Save/Load

	public JSONObject SaveValues()
	{
		JSONObject jsonStats = new JSONObject();
		// Each UInt32 counter is widened to long before storing, so the full range up to
		// 4294967295 fits without loss.
		jsonStats.AddField("BattleVictories", (long)battleVictories);
		jsonStats.AddField("BattleDefeats", (long)battleDefeats);
		jsonStats.AddField("EnemiesAnnihilated", (long)enemiesAnnihilated);
		jsonStats.AddField("OwnArmyAnnihilated", (long)ownArmyAnnihilated);
		jsonStats.AddField("TreasuresConquered", (long)treasuresConquered);
		jsonStats.AddField("BountiesCashed", (long)bountiesCashed);
		// Uses the same PlayerPrefs key that LoadValues falls back to when it is called with null.
		PlayerPrefs.SetString("PlayerStats", jsonStats.ToString());
		return jsonStats;
	}

	public void LoadValues( JSONObject jsonStats )
	{
		// With no JSON passed in, the stats come from PlayerPrefs. If nothing is stored there, the
		// method returns and the current counter values stay as they are.
		if (jsonStats == null)
		{
			string jsonString = PlayerPrefs.GetString("PlayerStats");
			if (string.IsNullOrEmpty(jsonString))
				return;
			jsonStats = new JSONObject(jsonString);
		}

		// Any field missing from the JSON resets its counter to 0 rather than keeping the old
		// value.
		jsonStats.GetField(out battleVictories, "BattleVictories", 0u);
		jsonStats.GetField(out battleDefeats, "BattleDefeats", 0u);
		jsonStats.GetField(out enemiesAnnihilated, "EnemiesAnnihilated", 0u);
		jsonStats.GetField(out ownArmyAnnihilated, "OwnArmyAnnihilated", 0u);
		jsonStats.GetField(out treasuresConquered, "TreasuresConquered", 0u);
		jsonStats.GetField(out bountiesCashed, "BountiesCashed", 0u);
	}

	#endregion
}
