/*
 * Names an AI-controlled swarm group and keeps its place in the room. Awake claims a slot in the
 * Photon room's "Slots" custom property, a JSON array of strings holding each bot's negated photon
 * view id. It then derives the bot's name from that slot and the room's shared "Seed", so every
 * client computes the same name, and OnDisable empties the slot again. ManualInit can replace that
 * name with the controller's own player name. AddScore keeps a running score and broadcasts it
 * through a static event.
 */
using UnityEngine;
using System.Collections.Generic;


public class SwarmGroupAIController : MonoBehaviour
{

	public delegate void OnGamePointsBotsChangedHandler(string botName, int points, Color botColor);
	public static event OnGamePointsBotsChangedHandler OnGamePointsBotsChanged;

	private string botPlayer;
	/// <summary>
	/// The setter also pushes the name to the controller, along with whether this is an offline
	/// player run by the AI.
	/// </summary>
	public string BotPlayer
	{ 
		get{
			return botPlayer;
		}
		private set{
			botPlayer = value;
			if (swarmGroupController != null) {
				swarmGroupController.SetGoPlayerName(botPlayer, isOfflinePlayerControlledByAi);
			}
		}
	}
	public int UsedSlot;

	/// <summary>
	/// The event carries the running total, not the increment.
	/// </summary>
	public void AddScore(int scoreToAdd)
	{
		score += scoreToAdd;
		if (OnGamePointsBotsChanged != null)
			OnGamePointsBotsChanged (BotPlayer, score, swarmGroupController.GroupColor);
	}

	private float nextTimeForDirectionChange = 0f;
	private float nextTimeForStateChange = 0f;
	private float nextTimeForFormationChange = 0f;

	private float minTimeForStateChange = 2f;
	private float maxTimeStateChange = 5f;
	private float minOffset = 2f;
	private float maxOffset = 9f;

	private float time = 0f;
	private float targetSizeBorder = 0f;
	private Behaviour swarmBehaviour;
	[SerializeField]
	private Enums.AIMoveState moveState;
	private Enums.AIMoveState prefferedMoveState;

	private SwarmGroupController swarmGroupController;
	private GameObject target;
	private int score = 0;

	private bool isOfflinePlayerControlledByAi;

	/// <summary>
	/// If the controller's name is empty, the name chosen in Awake stays and CopyBotPlayerName is
	/// called instead.
	/// </summary>
	public void ManualInit(SwarmGroupController sgc, bool isOfflinePlayerOverride)
	{
		swarmGroupController = sgc;
		isOfflinePlayerControlledByAi = isOfflinePlayerOverride || sgc.IsOfflinePlayer();
		string botName = swarmGroupController.GetPlayerName ();
		if (!string.IsNullOrEmpty (botName)) {
			BotPlayer = botName;
		} else {
			sgc.CopyBotPlayerName ();
		}
	}

	void Awake () 
	{
		swarmGroupController = GetComponent<SwarmGroupController> ();

		List<Color32> colors = new List<Color32> ();
		colors.AddRange (PlayerColors.Colors);
		int slot = 0;
		JSONObject slots = new JSONObject(JSONObject.Type.ARRAY);
		object slotsRaw;
		PhotonNetwork.room.customProperties.TryGetValue ("Slots", out slotsRaw);
		if (slotsRaw != null) {
			slots = new JSONObject ((string)slotsRaw);
		}

		bool reconect = false;
		// A matching entry means this bot already held a slot, for example after reconnecting, and
		// it takes that slot back.
		for (int i = 0;  i < slots.list.Count; i++) 
		{
			if (slots.list [i].str == (-swarmGroupController.photonView.viewID).ToString ()) 
			{
				slot = i;
				reconect = true;
				break;
			}
		}
		// Otherwise the first empty entry is claimed; with no free entry, slot stays 0.
		if (!reconect) {
			for (int i = 0;  i < slots.list.Count; i++) 
			{
				if (string.IsNullOrEmpty (slots.list [i].str)) 
				{
					slot = i;
					slots.list [i] = JSONObject.StringObject ((-swarmGroupController.photonView.viewID).ToString ());
					break;
				}
			}
		}
		// Only the master client publishes the updated array; other clients use their local copy
		// just to find the slot.
		if (PhotonNetwork.isMasterClient) {
			PhotonNetwork.room.customProperties ["Slots"] = slots.ToString ();
			PhotonNetwork.room.SetCustomProperties (PhotonNetwork.room.customProperties);
		}
		int seed = 0;
		object RAW;
		PhotonNetwork.room.customProperties.TryGetValue ("Seed", out RAW);
		if (RAW != null) {
			// The seed is stored as a string, parsed as a long and cast to int.
			seed = (int)(long.Parse ((string)RAW));
		}
		System.Random rnd = new System.Random (seed);
		List<int> listRnd = new List<int> ();
		// Draws distinct numbers from 0 to 99 until there is one per player color, so the loop can
		// end only with at most 100 colors. The same seed gives each client the same order, so a
		// slot maps to the same number everywhere.
		while (listRnd.Count < PlayerColors.Colors.Count) 
		{
			int rnRnd = rnd.Next (0, 100);
			if (!listRnd.Contains (rnRnd)) {
				listRnd.Add (rnRnd);
			}
		}
		UsedSlot = slot;
		// The number at the slot's index is cast to the BotPlayers enum, and its name becomes the
		// bot name.
		BotPlayer = ((BotData.BotPlayers)listRnd [slot]).ToString ();
	}

	/// <summary>
	/// Skips cleanup when the controller is missing or no room is joined.
	/// </summary>
	void OnDisable()
	{
		if (swarmGroupController == null || PhotonNetwork.room == null) {
			return;
		}

		JSONObject slots = new JSONObject(JSONObject.Type.ARRAY);
		object slotsRaw;
		PhotonNetwork.room.customProperties.TryGetValue ("Slots", out slotsRaw);
		if (slotsRaw != null) {
			slots = new JSONObject ((string)slotsRaw);
		}
		for (int i = 0;  i < slots.list.Count; i++) 
		{
			if (slots.list [i].str == (-swarmGroupController.photonView.viewID).ToString ()) 
			{
				// Resets this bot's entry to an empty string so that a later bot can claim it.
				slots.list [i] = JSONObject.StringObject (string.Empty);
				break;
			}
		}
		if (PhotonNetwork.isMasterClient) {
			PhotonNetwork.room.customProperties ["Slots"] = slots.ToString ();
			PhotonNetwork.room.SetCustomProperties (PhotonNetwork.room.customProperties);
		}
	}

	private enum Behaviour
	{
		Aggressive,
		Average,
		Passive
	}
}
