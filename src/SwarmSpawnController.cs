/*
 * Populates the map with free boids and bot swarms. Init runs two seconds after enabling or a
 * restart, collects spawn-point objects, shrinks the environment bounds and scatters
 * MaxFreeSoldiers free boids using a generator seeded from the room's "Seed" property. On the
 * master client, FixedUpdate then adds a bot swarm every two to five seconds while bots plus
 * players stay below the room maximum. When the player list changes and that sum exceeds the
 * maximum, the locally owned bot group with the highest view ID is destroyed and removed from the
 * leaderboard.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class SwarmSpawnController : MonoBehaviour {

    public static SwarmSpawnController Instance;

    /// <summary>
    /// Number of free boids scattered by each Init.
    /// </summary>
    public int MaxFreeSoldiers = 496;

    public int FreeSoldierCount = 0;
    public bool SpawnBots;

    private List<GameObject> spawnPoints;
    private int spawnPointCount;
    private float spawnOffsetFreeBoid;
    /// <summary>
    /// spawnOffsetOpponent holds the value of time at which the next bot spawn is due, and time
    /// counts seconds accumulated by FixedUpdate since the last restart.
    /// </summary>
    private float spawnOffsetOpponent;
    private float time;

    private bool spawnNewSwarms;

    Vector2 environmentDimension;

    void Awake() {
        Instance = this;
    }

    void OnEnable() {
        // Init is called after a two-second delay, and it reads EnvironmentController.Instance and
        // the tagged spawn points at that moment.
        Invoke("Init", 2);
        GameController.OnRestart += HandleOnRestart;
        NetworkController.OnUpdatePlayersInRoom += OnUpdatePlayersInRoom;
    }

    private void OnDisable() {
        GameController.OnRestart -= HandleOnRestart;
        NetworkController.OnUpdatePlayersInRoom -= OnUpdatePlayersInRoom;
    }

    private void OnUpdatePlayersInRoom(PhotonPlayer[] players) {
        // Acts only inside a room, where over capacity means locally owned bots plus connected
        // players exceed the room maximum.
        if (PhotonNetwork.room != null && PhotonNetwork.playerList != null) {
            if (GetNumberOfBots() + PhotonNetwork.playerList.Length > NetworkController.Instance.GetMaxPlayerInRoom()) {
                SwarmGroupController swarmGroupControllerToRemove = null;
                // Picks the locally owned non-player group with the highest view ID, so with bot
                // groups 1003 and 2001, group 2001 is removed; each call removes at most one
                // group.
                int maxGroupId = int.MinValue;
                for (int i = 0; i < SwarmsController.Instance.GetAllSwarmGroups().Count; i++) {
                    SwarmGroupController swarmGroupController = SwarmsController.Instance.GetAllSwarmGroups()[i];
                    if (swarmGroupController.photonView.isMine && !swarmGroupController.IsPlayerGroup() && maxGroupId < swarmGroupController.photonView.viewID) {
                        maxGroupId = swarmGroupController.photonView.viewID;
                        swarmGroupControllerToRemove = swarmGroupController;
                    }
                }

                if (swarmGroupControllerToRemove != null) {
                    // The swarms are destroyed first, then the group object, then its bot's
                    // leaderboard entry.
                    swarmGroupControllerToRemove.PhotonDestroySwarms();
                    PhotonNetwork.Destroy(swarmGroupControllerToRemove.gameObject);
                    LeaderboardController.Instance.RemoveBot(swarmGroupControllerToRemove.GetComponent<SwarmGroupAIController>().BotPlayer);
                }
            }
        }
    }

    void SpawnFreeBoids(int count) {
        int seed = 0;
        // Without a room nothing spawns and rnd stays unset.
        if (PhotonNetwork.room == null) {
            return;
        }
        object seedObject;
        // A missing seed leaves 0, and the stored string is parsed as a long and cast to int, so
        // clients with the same room seed and bounds draw the same positions.
        PhotonNetwork.room.customProperties.TryGetValue("Seed", out seedObject);
        if (seedObject != null) {
            seed = (int)long.Parse((string)seedObject);
        }
        rnd = new System.Random(seed);

        for (int i = 0; i < count; i++) {
            SpawnFreeBoid(i);
        }
    }

    void SpawnOpponentSwarm() {
        InitSwarm(false);
    }

    void FixedUpdate() {
        // Bot swarms are created only by the master client, and only after Init has found at least
        // one spawn point.
        if (!PhotonNetwork.isMasterClient) {
            return;
        }
        if (!spawnNewSwarms) {
            return;
        }
        // Inside FixedUpdate, Time.deltaTime gives the fixed step; for example, at time 10.0 the
        // next spawn is scheduled somewhere between 12.0 and 15.0.
        time += Time.deltaTime;
        if (time > spawnOffsetOpponent) {
            float offset = UnityEngine.Random.Range(2.0f, 5.0f);
            spawnOffsetOpponent = time + offset;
            // The timer advances even when no bot is added because the room is full or SpawnBots
            // is off.
            if (PhotonNetwork.room != null && GetNumberOfBots() + PhotonNetwork.playerList.Length < NetworkController.Instance.GetMaxPlayerInRoom() && SpawnBots) {
                SpawnOpponentSwarm();
            }
        }
    }

    /// <summary>
    /// Counts groups that are not player groups and whose view this client owns.
    /// </summary>
    private int GetNumberOfBots() {
        int botsCount = 0;
        for (int i = 0; i < SwarmsController.Instance.GetAllSwarmGroups().Count; i++) {
            SwarmGroupController swarmGroupController = SwarmsController.Instance.GetAllSwarmGroups()[i];
            if (!swarmGroupController.IsPlayerGroup() && swarmGroupController.photonView.isMine) {
                botsCount++;
            }
        }
        return botsCount;
    }

    void HandleOnRestart() {
        time = 0f;

        FreeSoldierCount = 0;
        Invoke("Init", 2);
    }

    void Init() {
        spawnPoints = GameObject.FindGameObjectsWithTag("SpawnPoint").ToList();
        spawnPointCount = spawnPoints.Count;
        spawnOffsetFreeBoid = 0;
        spawnOffsetOpponent = 0;
        // Spawn points are only counted here; with none, bot spawning stays off, while free boids
        // still spawn.
        if (spawnPointCount > 0) {
            spawnNewSwarms = true;
        }
        // Subtracting 30 leaves a 15-unit margin on each side, so a 200×100 environment gives x in
        // [-85, 85) and z in [-35, 35), because System.Random.Next excludes its upper bound.
        environmentDimension = EnvironmentController.Instance.GetEnvironmentDimension() - UnityEngine.Vector2.one * 30;
        SpawnFreeBoids(MaxFreeSoldiers);
    }

    void InitSwarm(bool spawnSingle) {
        // Bot swarms get 20 to 39 boids, because UnityEngine.Random.Range excludes the integer
        // maximum.
        int swarmLength = spawnSingle ? 1 : UnityEngine.Random.Range(20, 40);
        UnitCreator.Instance.CreateBots(1, swarmLength, 0);
    }

    /// <summary>
    /// Created in SpawnFreeBoids, so SpawnFreeBoid must not run before it.
    /// </summary>
    System.Random rnd;
    void SpawnFreeBoid(int count) {
        Vector3 spawnPosition = new Vector3(rnd.Next(-(int)environmentDimension.x / 2, (int) environmentDimension.x / 2), 0f, rnd.Next(-(int)environmentDimension.y / 2, (int) environmentDimension.y / 2));
        UnitCreator.Instance.CreateFreeBoid(spawnPosition);
    }
}
