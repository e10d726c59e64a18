/*
 * Spawns player and bot armies over Photon and holds the binary packet structs that carry their
 * setup and movement data. For each army it builds a UnitValues payload, then instantiates a swarm
 * group, one active swarm and three empty, inactive swarms that all carry that payload. Spawn
 * points are chosen by rotating the name-sorted points by slot and then picking one that is far
 * enough from existing groups. Bots get a difficulty drawn from a weighted random over strengths,
 * built once from the player's level, and a count per strength decides which hero each new bot
 * receives. The static Instance is set in Awake and OnEnable and cleared in OnDisable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BehaviorDesigner.Runtime;
using ExitGames.Client.Photon;
using UnityEngine;
using System.Linq;
using WeightedRandom;
using Random = UnityEngine.Random;

public struct UnitValues {
  public int OwnerID;
  public int SwarmID;
  public ushort BoidCount;
  public ushort StartIndex;
  public byte Formation;
  public byte SwarmState;
  public Vector2 SpawnPosition;
  public Vector2 SwarmDirection;
  public byte PlayerType;
  public ushort HeroID;
  public byte IsActive;
  public byte AiDifficulty;
  public byte AiHeroUpgradeLevel;
  public byte AiArmyUpgradeLevel;


  public override string ToString() {
    string str = "swarmID: " + SwarmID + " Position: " + SpawnPosition + " Direction: " + SwarmDirection +
                 " SwarmState: " + SwarmState + " Boids: " + BoidCount + " HeroID: " + HeroID + " IsActive: " + IsActive;
    return str;
  }

  /// <summary>
  /// Writes the fields in a fixed order and width, 36 bytes in total; ReadBytes must read them back
  /// in the same order. GetBuffer returns the stream's whole buffer, which can be longer than the
  /// written bytes, and ReadBytes stops after the last field.
  /// </summary>
  public byte[] WriteBytes() {
    var ms = new MemoryStream(37);
    var bw = new BinaryWriter(ms);
    bw.Write(OwnerID);
    bw.Write(SwarmID);
    bw.Write(BoidCount);
    bw.Write(StartIndex);
    bw.Write(Formation);
    bw.Write(SwarmState);
    bw.Write(SpawnPosition.x);
    bw.Write(SpawnPosition.y);
    bw.Write(SwarmDirection.x);
    bw.Write(SwarmDirection.y);
    bw.Write(PlayerType);
    bw.Write(HeroID);
    bw.Write(IsActive);
    bw.Write(AiDifficulty);
    bw.Write(AiHeroUpgradeLevel);
    bw.Write(AiArmyUpgradeLevel);
    return ms.GetBuffer();
  }

  public static UnitValues ReadBytes(byte[] bytes) {
    var unitValues = new UnitValues();
    var ms = new MemoryStream(bytes);
    var br = new BinaryReader(ms);
    unitValues.OwnerID = br.ReadInt32();
    unitValues.SwarmID = br.ReadInt32();
    unitValues.BoidCount = br.ReadUInt16();
    unitValues.StartIndex = br.ReadUInt16();
    unitValues.Formation = br.ReadByte();
    unitValues.SwarmState = br.ReadByte();
    unitValues.SpawnPosition.x = br.ReadSingle();
    unitValues.SpawnPosition.y = br.ReadSingle();
    unitValues.SwarmDirection.x = br.ReadSingle();
    unitValues.SwarmDirection.y = br.ReadSingle();
    unitValues.PlayerType = br.ReadByte();
    unitValues.HeroID = br.ReadUInt16();
    unitValues.IsActive = br.ReadByte();
    unitValues.AiDifficulty = br.ReadByte();
    unitValues.AiHeroUpgradeLevel = br.ReadByte();
    unitValues.AiArmyUpgradeLevel = br.ReadByte();
    return unitValues;
  }
}

public struct GroupPackage {
  public int OwnerID;
  public double Timestamp;
  public byte RequestType;
  public Vector2 TargetPoint;
  public List<SwarmPackage> SwarmPackages;

  public byte[] WriteBytes() {
    // The header is 22 bytes (int 4, double 8, byte 1, two floats 8, count byte 1) and each swarm
    // takes 8 bytes, so three swarms make 46 bytes.
    var ms = new MemoryStream(22 + SwarmPackages.Count * 8);
    var bw = new BinaryWriter(ms);
    bw.Write(OwnerID);
    bw.Write(Timestamp);
    bw.Write(RequestType);
    bw.Write(TargetPoint.x);
    bw.Write(TargetPoint.y);
    // The count is stored as a single byte, so it can hold 0 to 255.
    bw.Write((byte) SwarmPackages.Count);
    for (int i = 0; i < SwarmPackages.Count; i++) {
      SwarmPackages[i].WriteBytes(ref bw);
    }

    return ms.GetBuffer();
  }

  public static GroupPackage ReadBytes(byte[] bytes) {
    var ms = new MemoryStream(bytes);
    var br = new BinaryReader(ms);
    var groupPackage = new GroupPackage();
    groupPackage.OwnerID = br.ReadInt32();
    groupPackage.Timestamp = br.ReadDouble();
    groupPackage.RequestType = br.ReadByte();
    groupPackage.TargetPoint = new Vector2(br.ReadSingle(), br.ReadSingle());
    byte swarmPackagesCount = br.ReadByte();
    groupPackage.SwarmPackages = new List<SwarmPackage>();
    for (int i = 0; i < swarmPackagesCount; i++) {
      groupPackage.SwarmPackages.Add(SwarmPackage.ReadBytes(ref br));
    }

    return groupPackage;
  }
}

public struct SwarmPackage {
  public int SwarmID;
  public bool SwarmAtTarget;
  public ushort BoidCount;
  public byte SubSwarmState;

  /// <summary>
  /// The write order is SwarmID, BoidCount, SwarmAtTarget, SubSwarmState, which is not the
  /// declaration order; ReadBytes follows this write order.
  /// </summary>
  public void WriteBytes(ref BinaryWriter binaryWriter) {
    binaryWriter.Write(SwarmID);
    binaryWriter.Write(BoidCount);
    binaryWriter.Write(SwarmAtTarget);
    binaryWriter.Write(SubSwarmState);
  }

  public static SwarmPackage ReadBytes(ref BinaryReader binaryReader) {
    SwarmPackage swarmPackage = new SwarmPackage();
    swarmPackage.SwarmID = binaryReader.ReadInt32();
    swarmPackage.BoidCount = binaryReader.ReadUInt16();
    swarmPackage.SwarmAtTarget = binaryReader.ReadBoolean();
    swarmPackage.SubSwarmState = binaryReader.ReadByte();
    return swarmPackage;
  }
}

public class UnitCreator : Photon.MonoBehaviour {
  public static UnitCreator Instance;

  [SerializeField] private GameObject FreeBoid;
  [SerializeField] private GameObject RangeAttackTargetZonePref;
  [SerializeField] private GameObject HeroRangeAttackTargetZonePref;
  [SerializeField] private GameObject botAi;
  [SerializeField] private GameObject tutorialAi;
  PhotonPlayer player;
  private List<GameObject> spawnPoints;

  public List<Mercenary> Mercenaries = new List<Mercenary>(180);

  public delegate void OnUnitCreatedHandler(GameObject unit, UnitValues unitValues, bool putToPool);

  public static event OnUnitCreatedHandler OnUnitCreated;
  
  private void Awake() {
    Instance = this;
  }

  private void OnEnable() {
    Instance = this;
  }

  private void OnDisable() {
    Instance = null;
  }

  private float minDistanceToSpawn = 100f;
  private bool iAmMasterClient;
  private float currentMinDistanceToSpawn;

  /// <summary>
  /// With exactly two spawn points, bots take the first one found and players the second, with no
  /// sorting. Otherwise the points are sorted by name and rotated left by the slot, plus 8 for
  /// bots. For example, with points A to E and player slot 2 the order becomes C D E A B.
  /// </summary>
  public Vector3 EvaluateSpawnPosition(int slot, bool isBot) {
    spawnPoints = GameObject.FindGameObjectsWithTag("SpawnPoint").ToList();
    if (spawnPoints.Count == 0) {
      return Vector3.zero;
    }

    if (spawnPoints.Count == 2) {
      if (isBot) {
        return spawnPoints[0].transform.position;
      }
      return spawnPoints[1].transform.position;
    }

    DebugController.Log("EvaluateSpawnPosition, Used Slot: " + slot + " isBot: " + isBot);

    spawnPoints.Sort(SortByName);
    for (int i = 0; i < (slot + (isBot ? 8 : 0)); i++) {
      var tempspawnpoint = spawnPoints[0];
      spawnPoints.RemoveAt(0);
      spawnPoints.Add(tempspawnpoint);
    }

    List<SwarmGroupController> groups = new List<SwarmGroupController>();
    groups.AddRange(SwarmsController.Instance.GetAllSwarmGroups());
    int closestSpawnPoint = 0;
    // Bots check even indices and players odd ones in the rotated order, which keeps them on
    // separate sets of points.
    int startIndex = isBot ? 0 : 1;
    currentMinDistanceToSpawn = minDistanceToSpawn;
    if (groups.Count == 0) {
      // When no groups exist yet, no distance check applies and any point may be chosen.
      closestSpawnPoint = Random.Range(0, spawnPoints.Count);
    }
    else {
      bool foundSpawn = false;
      // Each pass that finds no point lowers the required distance by 10. Once it drops to zero or
      // below, the distance check always passes and the first candidate is taken. This needs at
      // least one candidate index, so with a single spawn point the search starts at index 0.
      while (!foundSpawn) {
        for (int i = Mathf.Min(startIndex, spawnPoints.Count - 1); i < spawnPoints.Count; i = i + 2) {
          var allEnemiesToFarAway = true;
          for (int j = 0; j < groups.Count; j++) {
            if (groups[j] == null) {
              continue;
            }
            var groupPos = groups[j].GetGroupCenter();
            // A group with no active swarms has its position taken from its swarm pool; the
            // foreach keeps only the last pooled swarm's position.
            if (groups[j].GetSwarms().Count < 1) {
              foreach (SwarmController sc in groups[j].GetSwarmPool()) {
                groupPos = sc.GetSwarmPosition();
              }
            }
            if ((Vector3.Distance(spawnPoints[i].transform.position, groupPos) < currentMinDistanceToSpawn)) {
              allEnemiesToFarAway = false;
              break;
            }
          }

          if (allEnemiesToFarAway) {
            foundSpawn = true;
            closestSpawnPoint = i;
            break;
          }
        }

        if (!foundSpawn) {
          currentMinDistanceToSpawn -= 10;
        }
      }
    }

    return spawnPoints[closestSpawnPoint].transform.position;
  }

  public void StartCreatePlayer(bool instant = false) {
    if (instant) {
      CreatePlayer();
    }
    else {
      Invoke("CreatePlayer", 1f);
    }
  }

  private int SortByName(GameObject go1, GameObject go2) {
    return go1.name.CompareTo(go2.name);
  }


  [ContextMenu("CreatePlayer")]
  void CreatePlayer() {
    player = PhotonNetwork.player;
    // BoidCount comes from the Balancing table indexed by selected legions minus one, clamped to 0
    // to 2, so 1 legion uses index 0 and 5 legions use index 2.
    var spawnPosition = EvaluateSpawnPosition(NetworkController.Instance.UsedSlot, false);
    UnitValues unitValues = new UnitValues() {
      OwnerID = player.ID, BoidCount = Balancing.Instance.PlayerLegionToBoidSize[Mathf.Clamp(LegionController.Instance.SelectedLegionCount - 1, 0, 2)],
      PlayerType = (byte) Hero.Team.Player,
      SpawnPosition = Helpers.Vector3ToVector2(spawnPosition),
      HeroID = Player.Instance.CurrentNation.GetCurrentHero() != null
        ? (ushort) Player.Instance.CurrentNation.GetCurrentHero().Id
        : (ushort) 0,
      IsActive = 1
    };

    // The group and its first swarm receive the same serialized payload. The groups passed in
    // through OwnerID are the player's Photon ID.
    PhotonNetwork.Instantiate("SwarmGroup", Vector3.zero, transform.rotation, 0, new object[] {unitValues.WriteBytes()});
    PhotonNetwork.Instantiate("Swarm", Vector3.zero, transform.rotation, 0, new object[] {unitValues.WriteBytes()});

    // Zero boids and IsActive 0 mark these swarms as empty. They share the owner and spawn
    // position of the main swarm.
    UnitValues unitValuesSwarms = new UnitValues() {
      OwnerID = player.ID,
      BoidCount = 0,
      PlayerType = (byte)Hero.Team.Player,
      SpawnPosition = Helpers.Vector3ToVector2(spawnPosition),
      HeroID = 0,
      IsActive = 0
    };
    //create fake swarms
    for (int i = 0; i < 3; i++) {
      PhotonNetwork.Instantiate("Swarm", Vector3.zero, transform.rotation, 0, new object[] {unitValuesSwarms.WriteBytes()});
    }
  }

  /// <summary>
  /// A strength is drawn by weight and mapped to its configured BotDifficulty, which is returned
  /// through Clone. When no entry matches, a VeryHard difficulty with zero upgrade ranges is built
  /// instead.
  /// </summary>
  private BotDifficulty GetNextBotDifficulty() {
    InitializeBotAiStrengthWeightedRandom();
    var nextAiStrength = weightedRandom.Next();
    var botDifficulty = GetBotDifficulty(nextAiStrength);
    if (botDifficulty == null) {
      return new BotDifficulty() {
        Strength = AiStrength.VeryHard, SkillSet = new AiSkillSet(), HeroUpgradeMinMaxLevel = Vector2.zero, NationUpgradeMinMaxLevel = Vector2.zero
      }; //Default to the hardest difficulty.
    }
    
    return botDifficulty.Clone();
  }
  /// <summary>
  /// Built only once per UnitCreator. Later changes to the player's level do not rebuild the
  /// weights. A probability of 0.35 becomes an integer weight of 35.
  /// </summary>
  private void InitializeBotAiStrengthWeightedRandom() {
    if (weightedRandom != null) {
      return;
    }

    var aiStrengthProbabilities = GetBotAiProbabilitiesForPlayerLevel(Player.Instance.CurrentNation.Level);
    weightedRandomItems = new WeightedRandomItem<AiStrength>[aiStrengthProbabilities.Length];
    for (int i = 0; i < aiStrengthProbabilities.Length; i++) {
      var botAiLevelProbability = aiStrengthProbabilities[i];
      var probability = Mathf.RoundToInt(botAiLevelProbability.Probability * 100f);
      weightedRandomItems[i] = new WeightedRandomItem<AiStrength>(botAiLevelProbability.Level, probability);
    }

    weightedRandom = new WeightedRandom<AiStrength>(weightedRandomItems);
  }

  /// <summary>
  /// Walks down from the highest entry while the player level is below that entry's Level. With
  /// Levels [1, 5, 10], level 7 stops at index 1 and level 0 ends at index 0.
  /// </summary>
  private BotAiLevelProbability[] GetBotAiProbabilitiesForPlayerLevel(int playerLevel) {
    int clostestPlayerLevel = Balancing.Instance.PlayerLevels.Length - 1;
    for (int i = Balancing.Instance.PlayerLevels.Length - 1; i > 0; i--) {
      var playerLevelBalancing = Balancing.Instance.PlayerLevels[i];
      if (playerLevel < playerLevelBalancing.Level && i - 1 >= 0) {
        clostestPlayerLevel = i - 1;
      }
      else {
        break;
      }
    }

    var aiProbabilities = Balancing.Instance.PlayerLevels[clostestPlayerLevel].AvailableAis;
    return aiProbabilities;
  }

  /// <summary>
  /// Same downward walk, keyed on NationUpgradeMinMaxLevel.x. Because the step needs i - 1 &gt; 0,
  /// the result does not go below index 1 when there are two or more entries: with x values [0, 3,
  /// 6], level 1 gives index 1.
  /// </summary>
  public static AiStrength GetAiStrengthOfPlayer(int playerLevel) {
    int clostestPlayerLevel = Balancing.Instance.BotDifficulties.Length - 1;
    for (int i = Balancing.Instance.BotDifficulties.Length - 1; i > 0; i--) {
      var botDiff = Balancing.Instance.BotDifficulties[i];
      if (playerLevel < botDiff.NationUpgradeMinMaxLevel.x && i - 1 > 0) {
        clostestPlayerLevel = i - 1;
      }
      else {
        break;
      }
    }

    return Balancing.Instance.BotDifficulties[clostestPlayerLevel].Strength;
  }

  private BotDifficulty GetBotDifficulty(AiStrength aiStrength) {
    return Balancing.Instance.BotDifficulties.FirstOrDefault(aBotDifficulty => aBotDifficulty.Strength == aiStrength);
  }

  /// <summary>
  /// Sums the per-strength counts kept by RegisterSpawnedBot; GetNextRandomHeroId uses this to
  /// choose the hero index.
  /// </summary>
  private int GetNumberOfSpawnedBots() {
    return initialSpawnedBots.Values.Sum();
  }

  private void RegisterSpawnedBot(BotDifficulty botDifficulty) {
    if (!initialSpawnedBots.ContainsKey(botDifficulty.Strength)) {
      initialSpawnedBots.Add(botDifficulty.Strength, 1);
    }
    else {
      initialSpawnedBots[botDifficulty.Strength]++;
    }
  }

  private void RemoveRegisteredSpawnedBot(BotDifficulty botDifficulty) {
    if (initialSpawnedBots.ContainsKey(botDifficulty.Strength)) {
      initialSpawnedBots[botDifficulty.Strength]--;
    }
  }

  private Dictionary<AiStrength, int> initialSpawnedBots = new Dictionary<AiStrength, int>();
  private WeightedRandomItem<AiStrength>[] weightedRandomItems;
  private WeightedRandom<AiStrength> weightedRandom;

  /// <summary>
  /// Runs only on the master client. Each bot is placed with EvaluateSpawnPosition using its loop
  /// index as the slot.
  /// </summary>
  public void CreateBots(int count, int boids = 0, int heroID = 0) {
    if (!PhotonNetwork.isMasterClient) {
      return;
    }

    if (count == 0) {
      return;
    }

    var botHeroId = (int[]) Enum.GetValues(typeof(Hero.HeroIds));
    for (int i = 0; i < count; i++) {
      var spawnPosition = EvaluateSpawnPosition(i, true);
      var botDifficulty = new BotDifficulty();
      // Inside the tutorial the difficulty stays a freshly constructed BotDifficulty, and no
      // weighted draw is made.
      if (TutorialController.Instance == null || !TutorialController.Instance.IsInTutorial) {
        botDifficulty = GetNextBotDifficulty();
      }

      // Random.Range with ints excludes its upper bound. Adding 1 lets the max level come up.
      // For example, 2..4 gives values 2 through 4.
      var armyUpgradeLevel = Random.Range(Mathf.RoundToInt(botDifficulty.NationUpgradeMinMaxLevel.x), Mathf.RoundToInt(botDifficulty.NationUpgradeMinMaxLevel.y) + 1);
      var heroUpgradeLevel = Random.Range(Mathf.RoundToInt(botDifficulty.HeroUpgradeMinMaxLevel.x), Mathf.RoundToInt(botDifficulty.HeroUpgradeMinMaxLevel.y) + 1);
      // Registered before the hero is chosen below, so the count read there already includes this
      // bot.
      RegisterSpawnedBot(botDifficulty);

      // The random 20 to 39 count is stored back into boids, so every later bot in the same call
      // reuses it.
      if (boids == 0) {
        boids = Random.Range(20, 40);
      }

      UnitValues unitValues = new UnitValues {
        OwnerID = PhotonNetwork.AllocateViewID(),
        BoidCount = (ushort) boids,
        PlayerType = (byte) Hero.Team.Npc,
        SwarmState = (byte) BasicSwarmState.SpawnedByAi,
        SpawnPosition = Helpers.Vector3ToVector2(spawnPosition),
        HeroID = (ushort) GetNextRandomHeroId(heroID, botHeroId),
        IsActive = 1,
        AiDifficulty = (byte) botDifficulty.Strength,
        AiHeroUpgradeLevel = (byte) heroUpgradeLevel,
        AiArmyUpgradeLevel = (byte) armyUpgradeLevel
      };

      UnitValues baseUnitValues = new UnitValues {
        OwnerID = unitValues.OwnerID,
        BoidCount = 0,
        PlayerType = unitValues.PlayerType,
        SpawnPosition = unitValues.SpawnPosition,
        HeroID = 0,
        IsActive = 0
      };

      // Created as scene objects, which Photon ties to the room rather than to the master client.
      // The group is placed at the origin and the active swarm at the spawn point.
      PhotonNetwork.InstantiateSceneObject("SwarmGroup", new Vector3(0, 0, 0), transform.rotation, 0,
        new object[] { unitValues.WriteBytes() });
      PhotonNetwork.InstantiateSceneObject("Swarm", Helpers.Vector3ToVector2(spawnPosition), transform.rotation, 0,
        new object[] { unitValues.WriteBytes() });

      //create fake swarms
      for (int j = 0; j < 3; j++) {
        PhotonNetwork.InstantiateSceneObject("Swarm", Vector3.zero, transform.rotation, 0,
          new object[] { baseUnitValues.WriteBytes() });
      }
    }
  }

  /// <summary>
  /// A non-zero heroID passed in is returned unchanged. In the tutorial a zero heroID stays 0.
  /// </summary>
  private int GetNextRandomHeroId(int heroID, int[] botHeroId) {
    if (heroID == 0) {
      if (TutorialController.Instance == null || !TutorialController.Instance.IsInTutorial) {
        if (GetNumberOfSpawnedBots() < botHeroId.Length) {
          return botHeroId[GetNumberOfSpawnedBots()]; //Ensure every hero shows up at least once for AI when possible
        }
        
        return botHeroId[Random.Range(0, botHeroId.Length)]; //Otherwise choose random.
      }
    }

    return heroID;
  }

  public void CreateFreeBoid(Vector3 pos) {
    var spawnedObject = Instantiate(FreeBoid, pos, FreeBoid.transform.rotation);
    spawnedObject.transform.SetParent(transform);
  }

  public void CreateRangeAttackTargetZone(Vector3 pos, int damage, int energyDmg, float size, float delay, bool isFullUpgraded,
    int groupID) {
    // Height is forced to 0.05 whatever the caller passes. The object array is sent as
    // instantiation data in this order.
    pos.y = 0.05f;
    PhotonNetwork.Instantiate(RangeAttackTargetZonePref.name, pos, RangeAttackTargetZonePref.transform.rotation, 0,
      new object[] {
        damage, energyDmg, size, delay, isFullUpgraded, groupID
      });
  }

  public void CreateHeroRangeAttackTargetZone(Vector3 pos, int damage, int energyDmg, float size,
    float delay, Enums.EffectType effectType, bool isFullUpgraded, int groupID) {
    pos.y = 0.05f;
    PhotonNetwork.Instantiate(HeroRangeAttackTargetZonePref.name, pos, HeroRangeAttackTargetZonePref.transform.rotation, 0,
      new object[] {
        damage, energyDmg, size, delay, (byte) effectType, isFullUpgraded, groupID
      });
  }

  public void FillRoomWithBots() {
    // Fills the room's open player slots. Swarms are frozen even when SpawnBots is off and no bots
    // are created.
    int slotsToFill = NetworkController.Instance.GetMaxPlayerInRoom() - PhotonNetwork.room.playerCount;
    if (SwarmSpawnController.Instance.SpawnBots)
      CreateBots(slotsToFill);
    SwarmsController.Instance.FrezzeSwarms(true);
  }

  private GameObject GetAiPrefab() {
    return TutorialController.Instance != null && TutorialController.Instance.IsInTutorial ? tutorialAi : botAi;
  }

  /// <summary>
  /// Uses the tutorial AI prefab during the tutorial and the bot AI prefab otherwise, parenting it
  /// under the group. An existing SwarmGroupAIController is reused before a new one is added.
  /// </summary>
  public SwarmGroupAIController PrepareSwarnGroupForBotAi(SwarmGroupController swarmGroupController) {
    GameObject newAi = Instantiate(GetAiPrefab());
    if (newAi != null) {
      newAi.transform.SetParent(swarmGroupController.transform);
      var behaviorTree = newAi.GetComponent<BehaviorTree>();
      if (swarmGroupController.AiVision != null && swarmGroupController.AiVision.MainAiBehaviorTree == null) {
        swarmGroupController.AiVision.MainAiBehaviorTree = behaviorTree; //Vision needs core AI Behavior Tree to init
      }
    }

    var newAiController = swarmGroupController.GetComponent<SwarmGroupAIController>() ?? swarmGroupController.gameObject.AddComponent<SwarmGroupAIController>();
    swarmGroupController.SetBotAiReferences(newAi, newAiController);
    return newAiController;
  }
}
