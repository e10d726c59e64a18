/*
 * Tracks one player's match: points, rank, session gold and XP with their bonuses, kill, death and
 * conquest counts, and the start of a round over Photon. Awake resets the session counters, caches
 * army upgrade effects and snapshots nation and hero XP and level. Gold and XP enter through
 * RegisterAndGiveCollectedGold, AddCollectedBoids and RegisterAndGiveXpGain, which tally session
 * totals and hand rewards to Player; CalcRankGold and CalcRankXp add the end-of-match rank reward.
 * To start a round, the master client sends a buffered RPC; each client then unfreezes swarms and
 * starts the battle timer.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;

public class GameController : Photon.MonoBehaviour
{
	/// <summary>
	/// Assigned in Awake, so the most recently woken instance replaces any earlier one.
	/// </summary>
	public static GameController Instance;

	#region Events

	public delegate void OnGamePointsChangedHandler (int points);
	public static event OnGamePointsChangedHandler OnGamePointsChanged;

	public delegate void OnRestartHandler();
	public static event OnRestartHandler OnRestart;

	#endregion

	#region Variables
	/// <summary>
	/// Read once in Awake; it scales XP gains and rank rewards by the offline factors.
	/// </summary>
	private bool isOffline;
	private bool isRoundStarted = false;

	private int gamePoints = 0;
	/// <summary>
	/// The event fires only on a real change, so setting 0 on a fresh instance in Awake raises
	/// nothing.
	/// </summary>
	public int GamePoints {
		get{
			return gamePoints;
		}
		set {
			if (gamePoints != value) {
				gamePoints = value;

				if (OnGamePointsChanged != null) {
					OnGamePointsChanged (gamePoints);
				}
			}
		}
	}

	/// <summary>
	/// When true, CalcRankGold and CalcRankXp return 0 and give no reward; Awake does not reset it.
	/// </summary>
	private bool gameCanceled = false;
	public bool GameCanceled {
		get {
			return gameCanceled;
		}
		set {
			gameCanceled = value;
		}
	}
	#endregion

	public void StartNewRound ()
	{
		// Stops a second call from resending the RPC; OnStartNewRound also sets the flag, so
		// clients that already received the round start ignore later local calls.
		if (isRoundStarted == true) {
			return;
		}

		isRoundStarted = true;

		// Other clients only set the flag here and wait for the RPC to do the actual start.
		if (PhotonNetwork.isMasterClient) {
			SendOnStartNewRound ();
		}
	}

	public void RestartGame ()
	{
		if (OnRestart != null) {
			OnRestart ();
		}
	}

	private void Awake ()
	{
		Instance = this;

		// NetworkController.Instance and Player.Instance must already exist when this Awake runs.
		isOffline = NetworkController.Instance.UseOfflineMode;

		GamePoints = 0;
		CurrentRank = 1;

		//rewards
		BoidsCollectedInSession = 0;

		XpGetSession = 0;
		BonusXpGetSession = 0;

		GoldCollectedInSession = 0;
		BonusGoldCollectedInSession = 0;

		ConqueredBuffs = 0;
		ConqueredCamps = 0;
		ConqueredRunestone = 0;
		ConqueredTreasures = 0;

		Kills = 0;
		Deaths = 0;

		// Must run before any bonus is computed; without an UpgradeController the default effect
		// set in the field initializer stays.
		CacheArmyUpgradeEffects ();

		XpNationAtMatchStart = Player.Instance.CurrentNation.GetCurrentXp ();

		// With no current hero the hero start values stay at 0.
		if (Player.Instance.CurrentNation.GetCurrentHero () != null) {
			XpHeroAtMatchStart = Player.Instance.CurrentNation.GetCurrentHero ().CurrentXp;
			LevelHeroAtMatchStart = Player.Instance.CurrentNation.GetCurrentHero ().Level;
		}

		LevelNationAtMatchStart = Player.Instance.CurrentNation.Level;
	}

	#region Leader board

	public int CurrentRank { get; private set;}

	public void SetPlayerRank (int rank)
	{
		CurrentRank = rank;
	}

	#endregion

	#region Rewards

	private void OnEnable() {
		ConquerObject.OnObjectSuccessfulConquered += HandleOnObjectSuccessfulConquered;
	}
	private void OnDisable() {
		ConquerObject.OnObjectSuccessfulConquered -= HandleOnObjectSuccessfulConquered;
	}

	/// <summary>
	/// Replaced in Awake by the active upgrade effects when an UpgradeController exists.
	/// </summary>
	private ArmyUpgradeEffect armyUpgradeEffects = new ArmyUpgradeEffect(true);
	private void CacheArmyUpgradeEffects ()
	{
		if (UpgradeController.Instance != null) {
			armyUpgradeEffects = UpgradeController.Instance.GetActiveArmyUpgradEffects ();
		}
	}

	#region Gold

	//gold
	public int GoldCollectedInSession { get; private set;}

	public int BonusGoldCollectedInSession { get; private set;}

	/// <summary>
	/// Player gets two rewards here: the bonus inside CalcAndGiveBonusGold and then the base
	/// amount.
	/// </summary>
	public void RegisterAndGiveCollectedGold (int amount)
	{
		GoldCollectedInSession += amount;
		BonusGoldCollectedInSession += CalcAndGiveBonusGold (amount);

		Player.Instance.AddReward (new Reward (RewardType.Gold, amount));
	}

	/// <summary>
	/// Gives the reward as a side effect, so each call pays out again. With a table of 50, 30, 20,
	/// rank 5 clamps to index 2 and gives 20; rank 1 gives 50 plus BonusGoldForWin.
	/// </summary>
	public int CalcRankGold ()
	{
		int rewardedGold = 0;

		if (GameCanceled) {
			return 0;
		}

		int rank = CurrentRank;
		// Ranks are 1-based; ranks past the end of the table use the last entry, as in CalcRankXp.
		int clampedRank = Mathf.Clamp (rank - 1, 0, Balancing.Instance.BonusGoldForRank.Count - 1);
		rewardedGold += Balancing.Instance.BonusGoldForRank [clampedRank];

		if (rank == 1) {
			rewardedGold += Balancing.Instance.BonusGoldForWin;
		}

		if (isOffline) {
			// Offline the reward shrinks but stays between 1 and the online value: 100 with a
			// factor of 0.5 gives 50, and a factor of 0.004 rounds to 0 and is raised to 1.
			int clampedReward = Mathf.RoundToInt (rewardedGold * Balancing.Instance.GoldOfflineMatchFactor);
			rewardedGold = Mathf.Clamp (clampedReward, 1, rewardedGold);
		}

		// The cast truncates: 51 times a factor of 1.5 is 76.5 and becomes 76.
		rewardedGold = (int)(rewardedGold * Player.Instance.GetRewardFactor());

		Player.Instance.AddReward (new Reward (RewardType.Gold, rewardedGold));

		return rewardedGold;
	}

	public int CalcAndGiveBonusGold (int ernedGold)
	{
		// Each multiplier adds only its excess over 1: upgrade 1.1, modifier 1.2 and constant
		// boost 0.05 give 0.35, so 10 gold earns ceil(3.5) = 4 bonus. With neutral values the
		// factor is 0 and a zero reward is still added.
		float bonusFactor = armyUpgradeEffects.Gold - 1 + (BuffController.Instance.GoldModifier - 1) + BuffController.Instance.GetConstantGoldBoost();

		int bonusErnedGold = Mathf.CeilToInt (ernedGold * bonusFactor);

		Player.Instance.AddReward (new Reward (RewardType.Gold, bonusErnedGold));

		return bonusErnedGold;
	}

	#endregion

	#region XP
	//xp

	public int BoidsCollectedInSession { get; private set;}

	public int XpGetSession { get; private set;}

	public int BonusXpGetSession { get; private set;}

	//at the beginning
	public int XpHeroAtMatchStart { get; private set;}

	public int LevelHeroAtMatchStart { get; private set;}

	public int LevelNationAtMatchStart { get; private set;}

	public int XpNationAtMatchStart { get; private set;}

	public void RegisterAndGiveXpGain (int amount)
	{
		// Scaling happens before the bonus, so the bonus is computed from the reduced amount; 10
		// XP with factor 0.5 becomes 5.
		if (isOffline) {
			int clampedReward = Mathf.RoundToInt (amount * Balancing.Instance.XpOfflineCollectFactor);
			amount = Mathf.Clamp (clampedReward, 1, amount);
		}

		XpGetSession += amount;
		int bonusErnedXp = CalcAndGiveBonusXp (amount);
		BonusXpGetSession += bonusErnedXp;

		Player.Instance.AddReward (new Reward (RewardType.XP, amount));
	}

	public void AddCollectedBoids (int amount)
	{
		BoidsCollectedInSession += amount;

		// Converts every full batch and keeps the remainder: with a batch size of 10, holding 7
		// and adding 25 gives 32, three XP grants and 2 left over.
		while (BoidsCollectedInSession >= Balancing.Instance.CollectBoidsForXp) {
			RegisterAndGiveXpGain(Balancing.Instance.XpCollectBoids);
			BoidsCollectedInSession -= Balancing.Instance.CollectBoidsForXp;
		}
	}

	public int CalcRankXp ()
	{
		int rewardedXp = 0;

		if (GameCanceled) {
			return 0;
		}

		int rank = CurrentRank;

		// Same 1-based clamping as CalcRankGold, so ranks beyond the table use its last entry.
		int clampedRank = Mathf.Clamp(rank - 1, 0, Balancing.Instance.XpMatchRanking.Count - 1);
		rewardedXp = Balancing.Instance.XpMatchRanking[clampedRank];

		if(rank == 1){
			rewardedXp += Balancing.Instance.XpMatchWon;
		}

		if (isOffline) {
			int clampedReward = Mathf.RoundToInt (rewardedXp *  Balancing.Instance.XpOfflineMatchFactor);
			rewardedXp = Mathf.Clamp (clampedReward, 1, rewardedXp);
		}

		rewardedXp = (int)(rewardedXp * Player.Instance.GetRewardFactor());

		Player.Instance.AddReward (new Reward (RewardType.XP, rewardedXp));

		return rewardedXp;
	}

	public int CalcAndGiveBonusXp (int ernedXp)
	{
		// Same additive excess-over-1 formula as CalcAndGiveBonusGold, rounded up.
		float bonusFactor = armyUpgradeEffects.Xp - 1 + (BuffController.Instance.XpModifier - 1) + BuffController.Instance.GetConstantXPBoost();

		int bonusErnedXp = Mathf.CeilToInt (ernedXp * bonusFactor);

		Player.Instance.AddReward (new Reward (RewardType.XP, bonusErnedXp));

		return bonusErnedXp;
	}

	#endregion

	#region StatsInMatch

	public int Kills { get; private set;}

	public int Deaths { get; private set;}

	public int ConqueredBuffs { get; private set;}

	public int ConqueredCamps { get; private set;}

	public int ConqueredRunestone { get; private set;}

	public int ConqueredTreasures { get; private set;}

	public void RegisterKill ()
	{
		Kills++;
	}

	public void RegisterDeath ()
	{
		Deaths++;
	}

	#endregion

	/// <summary>
	/// The event reports conquests by every player; only those whose ID matches the local Photon
	/// player are counted.
	/// </summary>
	private void HandleOnObjectSuccessfulConquered (int conquererId, ConquerObject.Type objectType, Vector3 origin)
	{
		if (PhotonNetwork.player.ID != conquererId) {
			return;
		}

		switch (objectType) {
			case ConquerObject.Type.MercenaryCamp:
				ConqueredCamps++;
				break;
			case ConquerObject.Type.RuneStone:
				ConqueredRunestone++;
				break;
			case ConquerObject.Type.Treasure:
				ConqueredTreasures++;
				break;
			case ConquerObject.Type.PowerUp:
				ConqueredBuffs++;
				break;
			// Other object types are only logged and leave every counter unchanged.
			default:
				DebugController.Log(objectType + " not integrated to stats");
				break;
		}
	}

	#endregion

	#region Sync on match start

	private void SendOnStartNewRound ()
	{
		// AllBuffered keeps the call on the server so clients that join later also receive the
		// round start.
		photonView.RpcSecure ("OnStartNewRound", PhotonTargets.AllBuffered, true);
	}

	[PunRPC]
	private void OnStartNewRound ()
	{
		// Set on every client, including those that never called StartNewRound.
		isRoundStarted = true;

		StartCoroutine (SetRoundStartTime ());

		SwarmsController.Instance.FrezzeSwarms (false);
	}

	/// <summary>
	/// Integer division treats a server timestamp below 1000 ms as not yet available, so the master
	/// polls every 0.1 s before storing it in the room properties; every client starts the battle
	/// timer, the master only after that wait.
	/// </summary>
	private IEnumerator SetRoundStartTime ()
	{
		if (PhotonNetwork.isMasterClient) {
			ExitGames.Client.Photon.Hashtable roomHashTable = new ExitGames.Client.Photon.Hashtable ();

			while (PhotonNetwork.ServerTimestamp / 1000 == 0) {
				yield return new WaitForSeconds (0.1f);
			}

			roomHashTable.Add ("OpenRoomServerTimestamp", PhotonNetwork.ServerTimestamp);

			PhotonNetwork.room.SetCustomProperties (roomHashTable);
		}

		TimeController.Instance.StartBattleTimer ();
	}

	#endregion
}
