/*
 * Manages one army in a networked Photon match: the group's active swarms and a pool of inactive
 * ones, its energy, ability cooldowns, temporary buffs, hero boid and score. Most actions run in
 * two steps: a public entry point checks energy or cooldown and sends a message through
 * NetworkSwarmGroup, and the matching Request method applies the change when the message arrives,
 * ignoring any id other than groupID. FixedUpdate reports the group center, syncs and restores
 * energy, ends expired cooldowns and drops expired buffs. Ownership decides roles: the view owner
 * starts cooldowns and sends moves, while the master client broadcasts group packages, books kill
 * scores and enables bot AI.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class SwarmGroupController : Photon.MonoBehaviour {

	/// <summary>
	/// Assigned in OnPhotonInstantiate only when PlayerType is 1 and the view is local, so it
	/// points at the local human player's group; nothing in this class clears it again.
	/// </summary>
	public static SwarmGroupController Instance;

	//Event to detect the end of a Swarm Split
	public static OnGroupSlitEndedHandler OnGroupSplitEnded;

	[SerializeField]
    private GameObject groupCenterGo;

    /// <summary>
    /// Static events are shared by every group instance; most handlers receive a group id and
    /// isMine/isPlayerGroup flags so listeners can filter for the group they care about.
    /// </summary>
    public static event OnSwarmReceiveDamageHandler OnSwarmReceiveDamage;
    public static event OnSwarmDealDamageHandler OnSwarmDealDamage;
    public static event OnSwarmDestoyHandler OnSwarmDeactivate;
    public static event OnSwarmDestroyWithIDHandler OnSwarmDestroyWithID;
    public static event OnPlayerKilledHandler OnPlayerKilled;
    public static event OnZoomOutCameraForRangeAttackHandler OnZoomOutCameraForRangeAttack;
    public static event OnZoomInCameraRangeAttackHandler OnZoomInCameraForRangeAttack;
    public static event OnSwarmGroupSizeChangedHandler OnSwarmGroupSizeChanged;
    public static event OnPlayerSwarmGroupSizeChangedHandler OnPlayerSwarmGroupSizeChanged;
    public static event OnRangeAttackInitializedHandler OnRangeAttackInitialized;
    public static event OnRangeAttackAbortedHandler OnRangeAttackAborted;
    public static event OnRangeAttackFiredHandler OnRangeAttackFired;
    public static event OnHeroSkillUsedHandler OnHeroSkillUsed;
    public static event OnHeroAbilityUsedHandler OnHeroAbilityUsed;
    public static event OnHeroRangeAttackAbortedHandler OnHeroRangeAttackAborted;
    public static event OnHeroRangeAttackInitializedHandler OnHeroRangeAttackInitialized;
    public static event OnHeroRangeAttackFiredHandler OnHeroRangeAttackFired;
    public static event OnNewSwarmGroupMoveOrderHandler OnNewSwarmGroupMoveOrder;
    public static event OnSwarmCenterUpdatedHandler OnSwarmCenterUpdated;
    public static event OnGroupSplitStartedHander OnGroupSplitStarted;
    public static event OnShowHideGroupHandler OnShowHideGroup;
    public static event OnPowerUpAddedHandler OnPowerUpAdded;
    public static event OnPowerUpRemovedHandler OnPowerUpRemoved;
    public static event OnFocusOnDeathPositionHandler OnFocusOnDeathPosition;

    /// <summary>
    /// Per-instance events, so a listener must subscribe on the specific group it wants to observe.
    /// </summary>
    public event OnBorderCollisionDetectedHandler OnBorderCollisionDetected;
    public event OnSwarmGroupStrengthChangedHandler OnSwarmGroupStrengthChanged;
    public event OnEnteredRangeAttackZoneHandler OnEnteredRangeAttackZone;

    /// <summary>
    /// Color slot index into PlayerColors.Colors, chosen in OnPhotonInstantiate and handed back
    /// with FreeColorSlotId in OnDestroy.
    /// </summary>
    public int UsedColorId;
    public Color GroupColor;
    public int HeroId;

    /// <summary>
    /// When false, RequestFightSwarms skips spawning the fight transfer effect; the damage logic
    /// runs either way.
    /// </summary>
    public bool UseFightTransferFx = true;

    private bool isSplitActive;
    /// <summary>
    /// The setter raises OnGroupSplitEnded only on a change from true to false; setting false
    /// twice, or setting true, raises nothing. Within this class only RequestOnSplit writes it,
    /// setting it to true.
    /// </summary>
    public bool IsSplitActive {
        get {
            return isSplitActive;
        }
        set {
            if (value == false && isSplitActive) {
                if (OnGroupSplitEnded != null) OnGroupSplitEnded(groupID);
            }
            isSplitActive = value;
        }
    }

    /// <summary>
    /// Each cooldown flag is set together with a start time by its Start method and cleared by
    /// FixedUpdate once the duration has passed; UpdateGroupEnergy, SetInNoEnergyState, Respawn and
    /// HandleRestart also clear flags directly.
    /// </summary>
    [SerializeField]
    private bool isRangeAttackCooldownActive;
    public bool IsRangeAttackCooldownActive
    {
        get { return isRangeAttackCooldownActive;}
        set { isRangeAttackCooldownActive = value; }
    }

    [SerializeField]
    private bool isHeroAbilityCooldownActive;
    public bool IsHeroAbilityCooldownActive
    {
        get { return isHeroAbilityCooldownActive; }
        set { isHeroAbilityCooldownActive = value; }
    }

    private bool isSplitCooldownActive;
    public bool IsSplitCooldownActive
    {
        get { return isSplitCooldownActive; }
        set { isSplitCooldownActive = value; }
    }

    /// <summary>
    /// Replaced with a new SwarmEnergy in Awake, OnPhotonInstantiate and the public Respawn, so
    /// references held elsewhere may point at an older instance.
    /// </summary>
    public SwarmEnergy CurrentSwarmEnergy;
    /// <summary>
    /// FixedUpdate copies this value into CurrentSwarmEnergy.CurrentEnergy whenever the two differ.
    /// </summary>
    public int TargetSwarmEnergy;

    /// <summary>
    /// Multipliers used for energy costs (EnergyReduce), split cooldown, range attack delay and
    /// power; taken from the owner's custom properties or, for bots, from AI level effects.
    /// Temporary buffs add to and later subtract from its Attack, Defense and Speed in place.
    /// </summary>
    private ArmyUpgradeEffect swarmUpgrades = new ArmyUpgradeEffect(true);
    private List<TempBuff> activeTempBuffs = new List<TempBuff>();
    /// <summary>
    /// Scratch list for CheckTempBuffs, which cannot remove from activeTempBuffs while enumerating
    /// it; emptied at the end of each pass.
    /// </summary>
    private List<TempBuff> expiredBuffs = new List<TempBuff>();

    [SerializeField]
    private GameObject fightTransferFxPrefab;
    [SerializeField]
    private GameObject tombStonePrefab;
    [SerializeField]
    private GameObject swarmTarget;
	/// <summary>
	/// Owner id read from UnitValues.OwnerID; every Request method compares incoming ids against
	/// it, and group packages carry it as OwnerID.
	/// </summary>
	[SerializeField]
	private int groupID;

    [SerializeField]
    private SwarmRangeAttack swarmRangeAttack;
    [SerializeField]
    private AiVision aiVision;
    [SerializeField]
    private SwarmGroupAIController swarmGroupAiController;
    private GameObject botAi;
    private List<GameObject> boids;

    /// <summary>
    /// Sum of the current boid counts of all non-null active swarms, recomputed by
    /// UpdateGroupBoidCount and used to derive groupStength.
    /// </summary>
    [SerializeField]
    private int groupBoidCount;
    private bool isPlayerGroup;
    /// <summary>
    /// Reset to zero on enable and restart; this class only reads it through GetSwarmIdCounter.
    /// </summary>
    private int swarmIDCounter;
    [SerializeField]
    private List<SwarmController> swarms;
    [SerializeField]
    private List<SwarmController> swarmPool;
    /// <summary>
    /// Boids parked per swarm id by AddGroupPoolBoids; GetGroupPoolBoids hands back the stored list
    /// itself, not a copy.
    /// </summary>
    private Dictionary<int, List<Boid>> tmpPoolBoids;

    /// <summary>
    /// In this class it holds Normal, RangeAttack or HeroRangeAttack; MoveToPoint switches on it so
    /// that a tap while an attack is prepared fires the attack instead of moving.
    /// </summary>
    private SwarmController.SwarmState currentSwarmState;
    private Enums.ArmyFormation currentSwarmFormation;
    private Vector3 lastReportedGroupCenterPosition;

    /// <summary>
    /// Accumulates fixed time steps; FixedUpdate spends it in whole EnergyRestoreIntervall chunks.
    /// </summary>
    private float timeInFormation;
    private float splitCoolDownStartTime;
    private float rangeAttackCooldownStartTime;
    private float heroAbilityCooldownStartTime;
    /// <summary>
    /// Duration of the running hero cooldown, stored because hero skills carry their own
    /// CooldownTime while split and range attack read theirs from Balancing.
    /// </summary>
    private float heroAbilityColldownTime;

    private Hero hero;
    private HeroSkill currentHeroSkill;
    private int nationLevel;
    private int heroLevel;

    private int groupStength;
    private Vector3 currentTargetPosition;
    private string playerName;
    /// <summary>
    /// Set by InitGroup and consumed by the first active swarm in HandleOnUnitCreated, so spawn
    /// invincibility is granted once per spawn.
    /// </summary>
    private bool currentlySpawned = false;
    private float nextPosSendTimer;
    public int SoldierUpgrade;
    public AiStrength AiStrength { get; private set; }
    public bool HasOdinsBlessing;
    private Vector3 groupCenter;
    /// <summary>
    /// Reading is a plain field read; the private setter also moves the center GameObject, creating
    /// it on first use.
    /// </summary>
    public Vector3 GroupCenter {
        get {
            return groupCenter;
        }
        private set {
            groupCenter = value;
            GetGroupCenterGo().transform.position = value;
        }
    }

    private NetworkSwarmGroup networkSwarmGroup;

    private Boid groupHero;
    private SpriteRenderer groupHeroSpriteRenderer;
    /// <summary>
    /// Flipped by the owner on each respawn and streamed in OnPhotonSerializeView, so observers see
    /// a changed value after every respawn.
    /// </summary>
    private bool refreshFlag;

    //we need a copy of the name, as it can become instable for offline players
    public string GetPlayerName()
    {
        return playerName;
    }

    /// <summary>
    /// Needs swarmGroupAiController, which only SetBotAiReferences assigns.
    /// </summary>
    public void CopyBotPlayerName()
    {
        playerName = swarmGroupAiController.BotPlayer;
    }

    /// <summary>
    /// Network-destroys every pooled and active swarm object; neither list is cleared, so both
    /// still hold the destroyed references afterwards.
    /// </summary>
    public void PhotonDestroySwarms()
    {
        foreach (SwarmController pooledSwarm in swarmPool)
        {
            PhotonNetwork.Destroy(pooledSwarm.gameObject);
        }
        foreach (SwarmController activeSwarm in swarms)
        {
            PhotonNetwork.Destroy(activeSwarm.gameObject);
        }
    }

    /// <summary>
    /// The first active swarm's direction stands for the whole group; an empty or null list gives
    /// Vector3.zero.
    /// </summary>
    public Vector3 GetSwarmDirection()
    {
        if (swarms != null && swarms.Count > 0)
        {
            return swarms[0].SwarmDirection;
        }
        return Vector3.zero;
    }

    /// <summary>
    /// Runs once per object, so the static OnSwarmCreated subscription made here is paired with the
    /// removal in OnDestroy; every group hears every created swarm and HandleOnUnitCreated filters
    /// by owner id.
    /// </summary>
    private void Awake() {
        networkSwarmGroup = GetComponent<NetworkSwarmGroup>();
        SwarmController.OnSwarmCreated += HandleOnUnitCreated;
        swarmPool = new List<SwarmController>(4);
        // Initial energy uses neutral factors of 1; OnPhotonInstantiate replaces it with
        // upgrade-scaled values once the owner's properties are known.
        CurrentSwarmEnergy = new SwarmEnergy(this, Balancing.Instance.DefaultStartEnergy, 1f, 1f);
        currentSwarmFormation = Enums.ArmyFormation.Circle;
        tmpPoolBoids = new Dictionary<int, List<Boid>>();

    }

    /// <summary>
    /// Runs on each enable: swarms is replaced by a fresh list and the counter and two cooldown
    /// flags are reset. Only the army collision handler is removed again in OnDisable; the restart
    /// and round-finished handlers are removed in OnDestroy.
    /// </summary>
    private void OnEnable() {
        swarmIDCounter = 0;
        swarms = new List<SwarmController>();
        IsRangeAttackCooldownActive = false;
        IsHeroAbilityCooldownActive = false;
        GameController.OnRestart += HandleRestart;
        LeaderboardController.OnRoundFinished += HandleOnRoundFinished;
        SwarmsController.OnEnemyArmyCollision += HandleOnArmyCollision;
    }

    private void OnDisable() {
        SwarmsController.OnEnemyArmyCollision -= HandleOnArmyCollision;
    }

    /// <summary>
    /// Unregisters from SwarmsController and returns the color slot so a later group can reuse it.
    /// </summary>
    private void OnDestroy() {
        SwarmsController.Instance.RemoveGroup(this);
        GameController.OnRestart -= HandleRestart;
        SwarmController.OnSwarmCreated -= HandleOnUnitCreated;
        LeaderboardController.OnRoundFinished -= HandleOnRoundFinished;
        PlayerColors.FreeColorSlotId(UsedColorId);
    }

    private void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
    {
        //not used atm
    }

    /// <summary>
    /// In case the owner of the player disconnects the masterclient swith the ownership of all AIdriven groups to itself
    /// </summary>
    /// <param name="newMasterClient">the local user</param>
    private void OnMasterClientSwitched(PhotonPlayer newMasterClient)
    {
        if (newMasterClient.ID == PhotonNetwork.player.ID)
        {
            //whenever i switch to master client all ai driven groups will be owned by me.
            if (!IsPlayerGroup())
            {
                SetupSwarmForAi();
            }
        }
        else
        {
            //when i dont master client anymore... all ai should stop
            foreach (SwarmGroupController swarmGroup in SwarmsController.Instance.GetAllSwarmGroups())
            {
                if (swarmGroup.AiVision != null)
                {
                    swarmGroup.AiVision.DisableAi();
                }
            }
        }
    }

    /// <summary>
    /// Only the first swarm is consulted; an empty list counts as being at the target.
    /// </summary>
    public bool IsSwarmAtTarget()
    {
        if (swarms.Count > 0 && swarms[0] != null)
        {
            return swarms[0].SwarmAtTarget;
        }
        return true;
    }

    /// <summary>
    /// Order per fixed step: center and indicator report, center event, energy sync, interval-based
    /// energy restore, cooldown expiry, then buff expiry.
    /// </summary>
    private void FixedUpdate() {
        // GetGroupCenter also writes GroupCenter, which moves the center GameObject.
        lastReportedGroupCenterPosition = GetGroupCenter();

        if (SwarmIndicatorController.Instance != null)
        {
            // Throttles indicator reports to about one per UpdateInterval; inside FixedUpdate
            // Time.deltaTime equals the fixed step, and the step that resets the timer adds no
            // time, so the period is slightly longer than the interval.
            if (nextPosSendTimer < SwarmIndicatorController.Instance.UpdateInterval)
            {
                nextPosSendTimer += Time.deltaTime;
            }
            else
            {
                nextPosSendTimer = 0;
                //whatever group triggers it, all indicators are updated
                SwarmIndicatorController.Instance.NewSwarmPositionReported(groupID, SwarmIndicatorController.IndicatorType.Army, GetGroupCenter(), groupBoidCount, IsWholeArmyHiddenInTrees(), GetGroupStrength());
            }
        }

		if (OnSwarmCenterUpdated != null) {
            OnSwarmCenterUpdated.Invoke(groupID, lastReportedGroupCenterPosition);
        }

        // Keeps the energy object in line with TargetSwarmEnergy; the comparison avoids invoking
        // the setter when nothing changed.
        if (TargetSwarmEnergy != CurrentSwarmEnergy.CurrentEnergy) {
            CurrentSwarmEnergy.CurrentEnergy = TargetSwarmEnergy;
        }

        timeInFormation += Time.fixedDeltaTime;
        // A while loop catches up after long frames: with an interval of 1 s and 2.3 s
        // accumulated, the formation cost and no-energy restore run twice and 0.3 s carries over.
        while (timeInFormation >= Balancing.Instance.EnergyRestoreIntervall) {
            timeInFormation -= Balancing.Instance.EnergyRestoreIntervall;
            CurrentSwarmEnergy.UseSpecialFormation(currentSwarmFormation);
            CurrentSwarmEnergy.RestoreEnergyInNoEnergyState();
        }

        if (isSplitCooldownActive) {
            // Split cooldown is scaled by the upgrade factor: a base of 10 s with SplitCoolDown
            // 0.8 ends 8 s after splitCoolDownStartTime.
            if (Time.time >= splitCoolDownStartTime + Balancing.Instance.SplittCoolDown * swarmUpgrades.SplitCoolDown) {
                IsSplitCooldownActive = false;
            }
        }
        if (isRangeAttackCooldownActive) {
            if (Time.time >= rangeAttackCooldownStartTime + Balancing.Instance.RangeAttackCoolDown) {
                IsRangeAttackCooldownActive = false;
            }
        }
        if (isHeroAbilityCooldownActive) {
            // Uses the duration stored by StartHeroAbilityCooldown rather than a Balancing value.
            if (Time.time >= heroAbilityCooldownStartTime + heroAbilityColldownTime) {
                IsHeroAbilityCooldownActive = false;
            }
        }

        CheckTempBuffs();
    }

    /// <summary>
    /// Every non-null swarm is put into its round-finished state when any round ends.
    /// </summary>
    private void HandleOnRoundFinished(PhotonPlayer playerWhoWon) {
        for (int i = 0; i < swarms.Count; i++) {
            if (swarms[i] != null) {
                swarms[i].SetSwarmToRoundFinished();
            }
        }
    }

    /// <summary>
    /// Drops references to active swarms and resets the counter and the range and hero cooldown
    /// flags; the pool and energy are left as they are.
    /// </summary>
    private void HandleRestart() {
        swarms.Clear();
        swarmIDCounter = 0;
        isRangeAttackCooldownActive = false;
        isHeroAbilityCooldownActive = false;
        swarms = new List<SwarmController>();
    }

    /// <summary>
    /// Returns the existing center object or creates it as a child named GroupCenter on first use.
    /// </summary>
    public GameObject GetGroupCenterGo() {
        return groupCenterGo ?? CreateGroupCenterGo();
    }

    private GameObject CreateGroupCenterGo() {
        if (groupCenterGo == null) {
            groupCenterGo = new GameObject("GroupCenter");
            groupCenterGo.transform.SetParent(transform);
        }
        return groupCenterGo;
    }

    /// <summary>
    /// Marks every active, non-null swarm as carrying the hero and reparents the hero to each in
    /// turn, so the hero ends up under the last such swarm in list order, 3 units above that
    /// swarm's origin.
    /// </summary>
    private void TransferGroupHero() {
        for (int i = 0; i < swarms.Count; i++) {
            if (swarms[i] != null && swarms[i].gameObject.activeInHierarchy) {
                swarms[i].HasHero = true;
                if (groupHero != null) {
                    groupHero.transform.SetParent(swarms[i].transform);
                    groupHero.transform.position = swarms[i].transform.position;
                    groupHero.transform.localPosition = new Vector3(0, 3, 0);
                }
            }
        }
    }

    /// <summary>
    /// Called by Photon when this object is network-instantiated. The first instantiation datum
    /// carries serialized UnitValues; InitGroup must run before ownership checks, because
    /// isPlayerGroup and groupID are set there and decide color, properties, bot setup and hero.
    /// </summary>
    private void OnPhotonInstantiate(PhotonMessageInfo info) {
        object[] data = photonView.instantiationData;
        UnitValues unitValues = UnitValues.ReadBytes((byte[])data[0]);
        AiStrength = (AiStrength)unitValues.AiDifficulty;

        InitGroup(unitValues);

        // The local human group uses the player's chosen color; every other group takes a free
        // slot from PlayerColors.
        if (photonView.isMine && isPlayerGroup) {
            UsedColorId = OptionController.Instance.PlayerColorId;
        }
        else {
            UsedColorId = PlayerColors.GetColorSlotId();
        }

        GroupColor = PlayerColors.Colors[UsedColorId];
        if (photonView.owner != null)
        {
            object nationlevel;
            // Missing NationLevel or HeroLevel properties leave the previous values in place.
            photonView.owner.customProperties.TryGetValue("NationLevel", out nationlevel);
            if (nationlevel != null) nationLevel = (int)nationlevel;

            object heroLevelObj;
            photonView.owner.customProperties.TryGetValue("HeroLevel", out heroLevelObj);
            if (heroLevelObj != null) heroLevel = (int)heroLevelObj;

            //for human players we need to know the difficulty and player name
            if (isPlayerGroup)
            {
                // For human groups the owner's AiStrength property replaces the value from
                // UnitValues.
                object aiStrength;
                photonView.owner.customProperties.TryGetValue("AiStrength", out aiStrength);
                if (aiStrength != null)
                {
                    AiStrength = (AiStrength) ((int) aiStrength);
                }

                playerName = photonView.owner.name;
                SetGoPlayerName(playerName,false);

                //Set up the leaderboard if a new human group is spawned
                GameController.Instance.StartNewRound();
            }
                      
            // Start energy scales with the upgrade multiplier: DefaultStartEnergy 100 with
            // EnergyMax 1.2 rounds to 120.
            swarmUpgrades = ArmyUpgradeEffect.DeserializeFromHashtable(photonView.owner.customProperties);
            int startEnegy = Mathf.RoundToInt(Balancing.Instance.DefaultStartEnergy * swarmUpgrades.EnergyMax);
            CurrentSwarmEnergy = new SwarmEnergy(this, startEnegy, swarmUpgrades.EnergyRegeneration, swarmUpgrades.EnergyReduce);

            object soldierUpdate;
            photonView.owner.customProperties.TryGetValue("SoldierUpgrade", out soldierUpdate);
            // Unboxing needs both SoldierUpgrade and OdinsBlessing present in the owner's
            // properties; a missing key leaves null and the cast throws.
            SoldierUpgrade = (int)soldierUpdate;

            object hasOdinsBlessing;
            photonView.owner.customProperties.TryGetValue("OdinsBlessing", out hasOdinsBlessing);
            HasOdinsBlessing = (bool)hasOdinsBlessing;
        }

        // During the tutorial's split step bot groups start with half energy, for example 100
        // becomes 50.
        if (!isPlayerGroup && GetComponent<SwarmGroupAIController>() != null && TutorialController.Instance.CurrentTutorialStep == TutorialController.TutorialStep.Split) {
            CurrentSwarmEnergy.CurrentEnergy = CurrentSwarmEnergy.CurrentEnergy / 2;
        }


        HeroId = unitValues.HeroID;
        // The hero is always looked up in the local player's current nation, for every group.
        hero = Player.Instance.CurrentNation.GetHeroByID(HeroId);

        // Local human branch: this becomes the static Instance and registers as the player group,
        // and the hero's active skill is used as is.
        if (unitValues.PlayerType == 1 && photonView.isMine) {
			Instance = this;
            SwarmsController.Instance.SetPlayerGroup(this);
            if (hero != null) {
                currentHeroSkill = hero.GetCurrentActiveHeroSkill();
            }
        }
        else {
            if (!isPlayerGroup) {
                SetBotDifficulty();
            }

            // All other groups apply AI skill levels to the result of hero.Clone(), and that
            // result then replaces hero for this group.
            Hero aiHero = null;
            if (hero != null) {
                aiHero = hero.Clone();
                aiHero.UnlockHero();
                heroLevel = unitValues.AiHeroUpgradeLevel;
                aiHero.SetSkillsForAiLevel(heroLevel);
                aiHero.UnlockHeroSkillForAi();
                currentHeroSkill = aiHero.GetCurrentActiveHeroSkill();
                hero = aiHero;
            }
            // Bot upgrades come from the AI army level, plus the passive effects of the AI hero
            // when there is one.
            if (!isPlayerGroup) {
                nationLevel = unitValues.AiArmyUpgradeLevel;
                ArmyUpgradeEffect aiLevelEffect = UpgradeController.Instance.GetArmyUpgradeEffectsMaxedToLevelForAi(nationLevel);
                if (aiHero != null) {
                    ArmyUpgradeEffect heroEffect = HeroSkillController.GetAvailableHeroUpgradeEffects(aiHero, Enums.SkillType.Passive);
                    aiLevelEffect.Add(heroEffect);
                }

                Upgrade soldierUpgrade1 = UpgradeController.Instance.GetUpgradeByID(1002);
                Upgrade soldierUpgrade2 = UpgradeController.Instance.GetUpgradeByID(1006);
                Upgrade odinsBlessing = UpgradeController.Instance.GetUpgradeByID(1206);

                // Tier from unlock levels: with unlock levels of 5 for upgrade 1002 and 10 for
                // upgrade 1006, nation level 12 gives 2, level 7 gives 1 and level 3 gives 0.
                SoldierUpgrade = (nationLevel >= soldierUpgrade2.UnlockLevel) 
                    ? 2 
                    : (nationLevel >= soldierUpgrade1.UnlockLevel)
                        ? 1
                        : 0;

                HasOdinsBlessing = nationLevel >= odinsBlessing.UnlockLevel;

                swarmUpgrades = aiLevelEffect;
                // Only the master client prepares bot AI; here it is enabled right away only in
                // the tutorial, otherwise Respawn or SetupSwarmForAi enable it.
                if (PhotonNetwork.isMasterClient) {
                    UnitCreator.Instance.PrepareSwarnGroupForBotAi(this);
                    if (TutorialController.Instance.IsInTutorial)
                    {
                        AiVision.EnableAi();
                    }
                }
            }
        }

        // The hero boid comes from the pool type matching hero id 100, 101 or 102; any other id
        // leaves the group without a hero boid. It is parented, tinted white and deactivated until
        // AddSwarm shows it on respawn.
        if (hero != null) {

            GameObject go = null;
            if (hero.Id == 100) {
                go = BoidPool.Instance.GetPooledObject(BoidPool.PoolType.Hero1);
            }
            if (hero.Id == 101) {
                go = BoidPool.Instance.GetPooledObject(BoidPool.PoolType.Hero2);
            }
            if (hero.Id == 102) {
                go = BoidPool.Instance.GetPooledObject(BoidPool.PoolType.Hero3);
            }
            if (go != null) {
                groupHero = go.GetComponent<Boid>();
                groupHero.gameObject.SetActive(true);
                groupHero.transform.parent = transform;
                groupHeroSpriteRenderer = groupHero.GetComponentInChildren<SpriteRenderer>();
                groupHeroSpriteRenderer.color = new Color(1, 1, 1, 1);
                groupHero.gameObject.SetActive(false);

                // activate and restart fx
                if (HasOdinsBlessing && groupHero.OdinsBlessingFx != null) {
                    ParticleSystem fx = groupHero.OdinsBlessingFx.GetComponent<ParticleSystem>();
                    fx.Play(true);
                    groupHero.OdinsBlessingFx.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// PlayerType 1 marks a human group; type 2 adds an AI controller component and forces
    /// isPlayerGroup false; any other value also leaves isPlayerGroup false but adds no AI
    /// component. The group is then registered and marked as freshly spawned.
    /// </summary>
    public void InitGroup(UnitValues unitValues) {
        groupID = unitValues.OwnerID;
        isPlayerGroup = unitValues.PlayerType == 1;
        HeroId = unitValues.HeroID;

        if (unitValues.PlayerType == 2) {
            gameObject.AddComponent<SwarmGroupAIController>();
            isPlayerGroup = false;
        }

        SwarmsController.Instance.AddGroup(this);

        currentlySpawned = true;
    }

    /// <summary>
    /// Snapshots the group at the current Photon time: one package per non-null active swarm plus
    /// request type and last move target, serialized to bytes.
    /// </summary>
    private byte[] GetGroupPackage(NetworkSwarmGroup.RequestType requestType) {
        GroupPackage groupPackage = new GroupPackage {
            Timestamp = PhotonNetwork.time,
            OwnerID = groupID,
            SwarmPackages = new List<SwarmPackage>()
        };

        for (int i = 0; i < swarms.Count; i++) {
            if (swarms[i] != null) {
                groupPackage.SwarmPackages.Add(swarms[i].GetSwarmDataPackage());
            }
        }
        groupPackage.RequestType = (byte)requestType;
        groupPackage.TargetPoint = currentTargetPosition;

        return groupPackage.WriteBytes();
    }

    /// <summary>
    /// Every group hears every created swarm, so those of other owners are ignored first. The swarm
    /// is parented under this group in all cases.
    /// </summary>
    private void HandleOnUnitCreated(SwarmController swarm, UnitValues unitValues) {
        if (groupID != unitValues.OwnerID) {
            return;
        }

        swarm.transform.parent = transform;

        // On remote copies every swarm goes to the pool inactive; for an active one this player
        // requests a group update addressed to it, which OnInitGroupUpdate later uses to pull the
        // listed swarms out of the pool by id.
        if (!photonView.isMine) {
            swarm.InitSwarm(unitValues, swarmTarget, false);
            AddSwarmToGroupPool(swarm);
            if (unitValues.IsActive == 1) {
                networkSwarmGroup.SendRequestOnGroupInit(unitValues.OwnerID, PhotonNetwork.player.ID);
            }
            return;
        }

        currentSwarmFormation = (Enums.ArmyFormation)unitValues.Formation;
        swarm.InitSwarm(unitValues, swarmTarget, unitValues.IsActive == 1);

        // Vector2.zero means no spawn position was given, and the swarm keeps its current
        // position.
        if (unitValues.SpawnPosition != Vector2.zero) {
            swarm.transform.position = Helpers.Vector2ToVector3(unitValues.SpawnPosition);
        }

        // Inactive swarms go straight to the pool, even on the owner.
        if (unitValues.IsActive == 0) {
            AddSwarmToGroupPool(swarm);
            return;
        }

        if (!swarms.Contains(swarm)) {
            swarms.Add(swarm);
        }

        // Only the first active swarm after InitGroup receives respawn invincibility.
        if (currentlySpawned) {
            swarm.SetInvincible(GetInvincibleTimeForRespawn());
            currentlySpawned = false;
        }

        // A target id of -1 addresses every player, so all clients get the updated group.
        RequestOnGroupUpdateForNewPlayer(groupID, -1);
    }

    /// <summary>
    /// Ignores ids of other groups; targetId is passed through to OnInitGroupUpdate, where -1 means
    /// every player.
    /// </summary>
    public void RequestOnGroupUpdateForNewPlayer(int id, int targetId) {
        if (id != groupID) {
            return;
        }

        networkSwarmGroup.SendInitGroupUpdate(GetGroupPackage(NetworkSwarmGroup.RequestType.Update), targetId);
    }

    /// <summary>
    /// Scheduled by name through Invoke in PlayDeathAnimation, so renaming it breaks bot respawn.
    /// </summary>
    private void DelayedBotRespawn() {
        Respawn(swarmGroupAiController.UsedSlot, true);
    }

    /// <summary>
    /// Picks a spawn position and legion count locally, rebuilds energy from upgrades and
    /// broadcasts the respawn; the swarm itself is rebuilt in the private Respawn when the message
    /// arrives. The three cooldown flags are cleared only on this client.
    /// </summary>
    public void Respawn(int slot, bool isBot = false) {
        Vector2 spawnPosition = Helpers.Vector3ToVector2(UnitCreator.Instance.EvaluateSpawnPosition(slot, isBot));

        byte legions;
        if (isBot) {
            // Random.Range with integer bounds excludes the upper bound, so bots get 1, 2 or 3
            // legions.
            legions = (byte)UnityEngine.Random.Range(1, 4);
        }
        else {
            legions = (byte)LegionController.Instance.SelectedLegionCount;
        }

        if (hero != null) {
            HeroId = (byte)hero.Id;
        }

        if (photonView.owner != null) {
            swarmUpgrades = ArmyUpgradeEffect.DeserializeFromHashtable(photonView.owner.customProperties);
        }
        int startEnergy = Mathf.RoundToInt(Balancing.Instance.DefaultStartEnergy * swarmUpgrades.EnergyMax);
        CurrentSwarmEnergy = new SwarmEnergy(this, startEnergy, swarmUpgrades.EnergyRegeneration, swarmUpgrades.EnergyReduce);

        networkSwarmGroup.SendRespawn(groupID, spawnPosition, legions, (byte)HeroId, isBot);

        IsHeroAbilityCooldownActive = false;
        IsSplitCooldownActive = false;
        IsRangeAttackCooldownActive = false;
    }

    public void RequestRespawn(int id, Vector2 pos, byte legions, byte heroID, bool isBot) {
        if (id != groupID) {
            return;
        }

        Respawn(pos, legions, heroID, isBot);
    }

    /// <summary>
    /// Drops all temporary buffs, resets the state to Normal, empties and deactivates every active
    /// swarm and clears the list before a single new swarm is drawn through AddSwarm.
    /// </summary>
    private void Respawn(Vector2 pos, byte legions, byte heroID, bool isBot = false) {
        activeTempBuffs.Clear();
        currentSwarmState = SwarmController.SwarmState.Normal;

        for (int i = 0; i < swarms.Count; i++) {
            swarms[i].DeactivateBoids();
            swarms[i].DeactivateSpecialBoids();
            swarms[i].gameObject.SetActive(false);
        }
        swarms.Clear();

        // legions must be at least 1, because it indexes PlayerLegionToBoidSize with legions - 1:
        // 3 legions read entry 2. PlayerType becomes 2 for bots and 1 for humans.
        UnitValues unitValues = new UnitValues {
            BoidCount = Balancing.Instance.PlayerLegionToBoidSize[legions - 1],
            PlayerType = isBot ? (byte)2 : (byte)1,
            SpawnPosition = pos,
            HeroID = heroID,
            SwarmState = 4,
            IsActive = 1
        };

        AddSwarm(unitValues, true, true);

        // Only the owner flips the flag; observers receive it through OnPhotonSerializeView.
        if (photonView.isMine) {
            refreshFlag = !refreshFlag;
        }

        // Bot AI restarts only on the master client and only when an AiVision is attached.
        if (isBot && AiVision != null && PhotonNetwork.isMasterClient) {
            AiVision.EnableAi();
        }
    }

    /// <summary>
    /// Recomputes groupBoidCount, raises size events and, for the local human group, keeps the
    /// split button in step; it always ends with UpdateGroupStrength, so strength tracks the new
    /// count.
    /// </summary>
    public void UpdateGroupBoidCount() {
        int oldBoidCount = groupBoidCount;
        groupBoidCount = 0;
        for (int i = 0; i < swarms.Count; i++) {
            if (swarms[i] != null) {
                groupBoidCount += swarms[i].GetCurrentBoidCount();
            }
        }
        if (OnPlayerSwarmGroupSizeChanged != null) {
            // The size event for all groups is raised only when the first swarm slot is non-null.
            if (swarms.Count > 0 && swarms[0] != null) {
                OnPlayerSwarmGroupSizeChanged.Invoke(groupID, groupBoidCount, GroupColor);
            }
        }

        if (photonView.isMine && isPlayerGroup) {
            if (OnSwarmGroupSizeChanged != null) {
                OnSwarmGroupSizeChanged.Invoke(oldBoidCount, groupBoidCount);
            }
            // Cancels any pending delayed check before deciding again, so at most one is queued.
            // Without a split possible, the button is disabled when the army is too small, and a
            // check is queued for after the scaled split cooldown while one is running.
            CancelInvoke("CheckSplitAbilityAfterMerge");
            if (GuiGame.Instance != null) {
                if (CanSwarmBeSplitted()) {
                    if (CanSwarmSplitCoolDownBeStartet()) {
                        StartSplittCoolDown();
                    }
                }
                else {
                    if (!IsSwarmBigEnoughToBeSplitted()) {
                        GuiGame.Instance.SetSplitButtonInActive();
                    }
                    if (IsSplitCooldownActive) {
                        Invoke("CheckSplitAbilityAfterMerge", Balancing.Instance.SplittCoolDown * swarmUpgrades.SplitCoolDown);
                    }
                }
            }

            // Adds the difference, which is negative when boids were lost.
            GameController.Instance.AddCollectedBoids(groupBoidCount - oldBoidCount);
        }

        UpdateGroupStrength();
    }

    /// <summary>
    /// Invoked by name from UpdateGroupBoidCount after a split cooldown, starting a new cooldown
    /// only if a split is possible and the button is inactive.
    /// </summary>
    private void CheckSplitAbilityAfterMerge() {
        if (CanSwarmBeSplitted() && CanSwarmSplitCoolDownBeStartet()) {
            StartSplittCoolDown();
        }
    }

    /// <summary>
    /// Draws the lowest-id inactive swarm from the pool; when none is available it returns
    /// silently. On respawn the hero is shown 3 units above the new swarm and invincibility is
    /// applied.
    /// </summary>
    public void AddSwarm(UnitValues unitValues, bool hasHero, bool respawn = false) {
        SwarmController swarm = GetSwarmFromGroupPool();

        if (swarm == null) {
            return;
        }

        swarm.InitSwarm(unitValues, swarmTarget, true);
        swarm.HasHero = hasHero;

        if (respawn) {
            if (groupHero != null) {
                groupHero.gameObject.SetActive(true);
                groupHero.transform.SetParent(swarm.transform);
                groupHero.transform.position = swarm.transform.position;
                groupHero.transform.localPosition = new Vector3(0, 3, 0);
            }

            swarm.SetInvincible(GetInvincibleTimeForRespawn());
        }
    }

    /// <summary>
    /// In the tutorial the respawn time is scaled: a base of 10 becomes 5 for the player group and
    /// 1 for bots.
    /// </summary>
    private int GetInvincibleTimeForRespawn()
    {
        int invincibleTimeAtRespawn = Balancing.Instance.TimeInInvincibleStateAtRespawn;
        if (TutorialController.Instance != null && TutorialController.Instance.IsInTutorial) {
            invincibleTimeAtRespawn = Mathf.RoundToInt(invincibleTimeAtRespawn*((isPlayerGroup) ? 0.5f : 0.1f) );
        }

        return invincibleTimeAtRespawn;
    }

    public int GetSwarmIdCounter() {
        return swarmIDCounter;
    }

    /// <summary>
    /// The deactivate event is raised only on the owning client; the message is always sent, and
    /// the swarm is actually removed in RequestDeactivateSwarm.
    /// </summary>
    public void DeactivateSwarm(SwarmController swarm) {
	    if(OnSwarmDeactivate != null && photonView.ownerId == PhotonNetwork.player.ID)
        {
		    OnSwarmDeactivate(swarm);
	    }
        networkSwarmGroup.SendDeactivateSwarm(groupID, swarm.GetSwarmId());
    }

    /// <summary>
    /// Merging reaches every client through the network message; RequestMergeSwarms does the work.
    /// </summary>
    public void FinishMergeSwarms(SwarmController swarm1, SwarmController swarm2) {
        SendMergeSwarms(swarm1.GetSwarmId(), swarm2.GetSwarmId());
    }

    /// <summary>
    /// Recounts boids and refreshes swarm UI on every call, but only the master client broadcasts
    /// the group package, and only when sendGroupPackage is true.
    /// </summary>
    public void UpdateGroup(NetworkSwarmGroup.RequestType requestType = NetworkSwarmGroup.RequestType.Update, bool sendGroupPackage = true) {
        UpdateGroupBoidCount();
        UpdateGroupSwarms();
        if(sendGroupPackage && networkSwarmGroup != null && PhotonNetwork.isMasterClient)
            networkSwarmGroup.SendGroupUpdate(GetGroupPackage(requestType), requestType);
    }

    public int GetGroupId() {
        return groupID;
    }

    /// <summary>
    /// Plain average of the swarm positions: swarms at (0,0,0) and (10,0,4) give (5,0,2), which is
    /// also written to GroupCenter. Every list entry must be non-null here. An empty group returns
    /// zero and leaves GroupCenter unchanged.
    /// </summary>
    public Vector3 GetGroupCenter() {
        if (swarms.Count > 0)
        {
            Vector3 tmpGroupCenterPos = Vector3.zero;
            for (int i = 0; i < swarms.Count; i++)
            {
                tmpGroupCenterPos = tmpGroupCenterPos + swarms[i].GetSwarmPosition();
            }
            GroupCenter = tmpGroupCenterPos / swarms.Count;

            return GroupCenter;
        }
        else {
            return Vector3.zero;
        }
    }

    /// <summary>
    /// An empty group divides 0 by 0 and yields NaN.
    /// </summary>
    public float GetAverangeSwarmSpeed() {
        return swarms.Sum(swarm => swarm.SwarmSpeedPerSecond) / swarms.Count;
    }

    public int GetSwarmCount() {
        return swarms.Count;
    }

    public int GetGroupBoidCount() {
        return groupBoidCount;
    }

    /// <summary>
    /// Returns the live list, so callers see and cause later changes; Split copies it before
    /// iterating.
    /// </summary>
    public List<SwarmController> GetSwarms() {
        return swarms;
    }

    public List<SwarmController> GetSwarmPool() {
        return swarmPool;
    }

    /// <summary>
    /// Radius is looked up by group strength, so SwarmRadius needs an entry for every strength
    /// value.
    /// </summary>
    public float GetWholeSwarmGroupRadius() {
        return Balancing.Instance.SwarmRadius[GetGroupStrength()];
    }

    /// <summary>
    /// A split cooldown may only start while a game GUI exists and the split button is inactive.
    /// </summary>
    public bool CanSwarmSplitCoolDownBeStartet() {
        if (GuiGame.Instance == null) {
            return false;
        }
        if (GuiGame.Instance.IsSplitButtonActive) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Checks run in order: input freeze for the player group, running cooldown, energy below split
    /// cost, no-energy state and army size; any one blocks the split.
    /// </summary>
    public bool CanSwarmBeSplitted() {
        if (IsPlayerGroup() && InputController.Instance.ActionFreezeCoolDownIsActive) {
            return false;
        }

        if (IsSplitCooldownActive) {
            return false;
        }

        if (CurrentSwarmEnergy.CurrentEnergy < GetEnergyCostsForSplitAttack()) {
            return false;
        }

        if (CurrentSwarmEnergy.IsInNoEnergyState) {
            return false;
        }

        if (!IsSwarmBigEnoughToBeSplitted()) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Integer division: with MaxSplitAmount 8, more than 4 swarms block a split. Otherwise swarms
    /// under MinSizeForSplit are counted, and splitting is allowed unless every swarm is small:
    /// with a minimum of 10, swarms of 6 and 12 give 1 &lt; 2, so true; an empty group gives 0 &lt;
    /// 0, so false.
    /// </summary>
    public bool IsSwarmBigEnoughToBeSplitted() {
        if (swarms.Count > Balancing.Instance.MaxSplitAmount/2) {
            return false;
        }

        int smallSwarmCount = 0;
	    for (int i = 0; i < swarms.Count; i++) {
		    if (swarms[i] != null) {
			    if(swarms[i].GetCurrentBoidCount() < Balancing.Instance.MinSizeForSplit) {
				    smallSwarmCount++;
			    }
		    }
	    }

	    return smallSwarmCount < swarms.Count;
    }

    /// <summary>
    /// Called with the new energy value. It refreshes every swarm's energy text and then, per
    /// ability, below cost clears the cooldown flag and disables the local player's button;
    /// otherwise a cooldown starts if none runs and the button is inactive, so an ability becomes
    /// usable only after a full cooldown.
    /// </summary>
    public void UpdateGroupEnergy(float energy) {
        if ((this.swarms == null) || (this.swarms.Count <= 0)) {
            return;
        }

        for (int i = 0; i < swarms.Count; i++) {
            if (swarms[i] != null) {
                swarms[i].UpdateEnergyText(CurrentSwarmEnergy.CurrentEnergy, CurrentSwarmEnergy.EnergyMax);
            }
        }

        if (GuiGame.Instance == null) {
            return;
        }
        if (CurrentSwarmEnergy == null) {
            Debug.LogWarning("#### CurrentSwarmEnergy is null");
            return;
        }

        // In the no-energy state buttons are left to SetInNoEnergyState.
        if (CurrentSwarmEnergy.IsInNoEnergyState) {
            return;
        }

        //Split
        if (energy < Balancing.Instance.EnergyCostSplit*swarmUpgrades.EnergyReduce) {
            IsSplitCooldownActive = false;
            if (isPlayerGroup && photonView.isMine) {
                GuiGame.Instance.SetSplitButtonInActive();
            }

        }
        else {
            if ((IsSplitCooldownActive == false) &&
                GuiGame.Instance != null &&
                GuiGame.Instance.IsSplitButtonActive == false &&
                energy > Balancing.Instance.EnergyCostSplit * swarmUpgrades.EnergyReduce) 
            {
                StartSplittCoolDown();
            }
        }

        //Range Attack
        if (UpgradeController.Instance.IsRangAttackEnabled()) {
            if (energy < Balancing.Instance.EnergyCostArrowShot * swarmUpgrades.EnergyReduce) {
                isRangeAttackCooldownActive = false;
                if (isPlayerGroup && photonView.isMine) {
                    GuiGame.Instance.SetRangeAttackButtonInActive();
                }
            }
            else {
                if ((isRangeAttackCooldownActive == false) && GuiGame.Instance != null && GuiGame.Instance.IsRangeAttackButtonActive == false && energy > Balancing.Instance.EnergyCostArrowShot * swarmUpgrades.EnergyReduce) {
                    StartRangeAttackCooldown();
                }
            }
        }

        //Hero Ability 
        if (currentHeroSkill != null && energy < currentHeroSkill.CastEnergyCost * swarmUpgrades.EnergyReduce) {
            isHeroAbilityCooldownActive = false;
            if (isPlayerGroup && photonView.isMine) {
                GuiGame.Instance.SetHeroButtonInActive();
            }
        }
        else {
            if (currentHeroSkill != null && (isHeroAbilityCooldownActive == false) && GuiGame.Instance != null && GuiGame.Instance.IsHeroAbilityButtonActive == false && energy > currentHeroSkill.CastEnergyCost*swarmUpgrades.EnergyReduce) {
                StartHeroAbilityCooldown(currentHeroSkill.CooldownTime);
            }
        }
    }

    /// <summary>
    /// Pushes the group's boid total and color to every swarm's UI.
    /// </summary>
    public void UpdateGroupSwarms() {
        for (int i = 0; i < swarms.Count; i++) {
            if (swarms[i] != null) {
                swarms[i].UpdateSwarmUI(groupBoidCount, GroupColor);
            }
        }
    }

    /// <summary>
    /// True when no non-null swarm is outside trees, which includes an empty group.
    /// </summary>
    public bool IsWholeArmyHiddenInTrees() {
        for (int i = 0; i < swarms.Count; i++) {
            if (swarms[i] != null && !swarms[i].IsHiddenInTrees) {
                return false;
            }
        }
        return true;
    }

    public void CheckShowHideSwarmGroupHidden() {
        if (OnShowHideGroup != null)
            OnShowHideGroup.Invoke(groupID, photonView.isMine, isPlayerGroup, IsWholeArmyHiddenInTrees());
    }

    /// <summary>
    /// Only the owning client books score; a bot group needs a SwarmGroupAIController to get its
    /// bot name, otherwise nothing is recorded.
    /// </summary>
    public void UpdateSwarmScore(int scoreToAdd, LeaderboardController.PointIncreaseSource source = LeaderboardController.PointIncreaseSource.Mercenary) {
        if (photonView.isMine) {
            if (isPlayerGroup) {
                LeaderboardController.Instance.AddScoreToPlayer(GetGroupId(), photonView.ownerId, scoreToAdd, 0, 0, 0, source);
            }
            else {
                if (GetComponent<SwarmGroupAIController>() != null) {
                    LeaderboardController.Instance.AddScoreToBot(GetGroupId(), GetComponent<SwarmGroupAIController>().BotPlayer, scoreToAdd, GroupColor, 0, 0, 0);
                }
            }
        }

    }

    /// <summary>
    /// Acts only for the local human group. All three cooldown flags are cleared; entering the
    /// state disables the buttons, and leaving it restarts every cooldown, so abilities return only
    /// after waiting.
    /// </summary>
    public void SetInNoEnergyState(bool isInNoEnergyState) {
        if (!photonView.isMine || !isPlayerGroup) {
            return;
        }

        for (int i = 0; i < swarms.Count; i++) {
            if (swarms[i] != null) {
                swarms[i].SetIsNoEnergyState(isInNoEnergyState);
            }
        }

        IsSplitCooldownActive = false;
        isRangeAttackCooldownActive = false;
        isHeroAbilityCooldownActive = false;
        if (isInNoEnergyState) {
            GuiGame.Instance.DisableButtons();
        }
        else {
            if (CanSwarmBeSplitted() && CanSwarmSplitCoolDownBeStartet()) {
                StartSplittCoolDown();
            }
            if (UpgradeController.Instance.IsRangAttackEnabled()) {
                StartRangeAttackCooldown();
            }
            if (currentHeroSkill != null) {
                StartHeroAbilityCooldown(currentHeroSkill.CooldownTime);
            }
        }
    }

    /// <summary>
    /// Runs only on the local human group while the tutorial shows the split button and no cooldown
    /// runs; it then starts when the army is big enough or energy exceeds the split cost, and the
    /// button shows the upgrade-scaled duration.
    /// </summary>
    public void StartSplittCoolDown() {
        if (photonView.isMine && isPlayerGroup && TutorialController.Instance.IsShowSplitButton && !IsSplitCooldownActive) {
            if (!isPlayerGroup || IsSwarmBigEnoughToBeSplitted() || CurrentSwarmEnergy.CurrentEnergy > Balancing.Instance.EnergyCostSplit * swarmUpgrades.EnergyReduce) {
                splitCoolDownStartTime = Time.time;
                IsSplitCooldownActive = true;
                if (GuiGame.Instance != null && isPlayerGroup) {
                    GuiGame.Instance.SwitchSplitButton(false, Balancing.Instance.SplittCoolDown * swarmUpgrades.SplitCoolDown, IsSwarmBigEnoughToBeSplitted());
                }
            }
        }
    }

    /// <summary>
    /// Bots skip the energy check; players need more energy than one arrow shot costs.
    /// </summary>
    public void StartRangeAttackCooldown() {
        if (photonView.isMine) {
            if (IsRangeAttackCooldownActive == false) {
                if (!isPlayerGroup || CurrentSwarmEnergy.CurrentEnergy > Balancing.Instance.EnergyCostArrowShot * swarmUpgrades.EnergyReduce) {
                    rangeAttackCooldownStartTime = Time.time;
                    IsRangeAttackCooldownActive = true;
                    if (GuiGame.Instance != null && isPlayerGroup) {
                        GuiGame.Instance.SwitchRangeAttackButton(false, Balancing.Instance.RangeAttackCoolDown);
                    }
                }
            }
        }
    }

    /// <summary>
    /// The duration is stored because FixedUpdate compares against it; bots again skip the energy
    /// check.
    /// </summary>
    public void StartHeroAbilityCooldown(float cooldownTime) {
        if (photonView.isMine) {
            if (IsHeroAbilityCooldownActive == false && currentHeroSkill != null) {
                if (!isPlayerGroup || CurrentSwarmEnergy.CurrentEnergy > currentHeroSkill.CastEnergyCost * swarmUpgrades.EnergyReduce) {
                    heroAbilityColldownTime = cooldownTime;
                    heroAbilityCooldownStartTime = Time.time;
                    IsHeroAbilityCooldownActive = true;
                    if (GuiGame.Instance != null && isPlayerGroup) {
                        GuiGame.Instance.SwitchHeroAbilityButton(false, cooldownTime);
                    }
                }
            }
        }
    }

    public void ShowHideSwarmUI(bool hide) {
        foreach (SwarmController controller in swarms) {
            if (controller != null) {
                controller.HideSwarmUI(hide);
            }
        }
    }

    public bool IsPlayerGroup() {
        return isPlayerGroup;
    }

    /// <summary>
    /// Compares the local player with the view's owner.
    /// </summary>
    public bool IsOwner()
    {
        return PhotonNetwork.player.Equals(photonView.owner);
    }
    
    /// <summary>
    /// Scans thresholds from the top: with MaxCollectableBoids 10, 30, 60, a count of 45 exceeds 30
    /// and gives strength 2, 70 gives 2 as well since the last entry is never tested, and 5 gives
    /// 0. The event fires on every call, even when strength is unchanged.
    /// </summary>
    public void UpdateGroupStrength() {
        int boidCollections = Balancing.Instance.MaxCollectableBoids.Count;
        for (int i = boidCollections - 1; i > 0; i--) {
            if (groupBoidCount > Balancing.Instance.MaxCollectableBoids[i - 1]) {
                groupStength = i;
                if (OnSwarmGroupStrengthChanged != null)
                    OnSwarmGroupStrengthChanged(groupStength);
                return;
            }
        }
        groupStength = 0;
        if (OnSwarmGroupStrengthChanged != null)
            OnSwarmGroupStrengthChanged(0);
    }

    public int GetGroupStrength() {
        return groupStength;
    }

    /// <summary>
    /// Only active, enabled swarms count; with none the result stays positive infinity.
    /// </summary>
    public float GetWeakestSwarmStrength() {
        float temp = float.PositiveInfinity;
        for (int i = 0; i < swarms.Count; i++) {
            if (swarms[i] != null && swarms[i].isActiveAndEnabled) {
                if (swarms[i].GetSwarmStrength() < temp) {
                    temp = swarms[i].GetSwarmStrength();
                }
            }
        }
        return temp;
    }

    /// <summary>
    /// Negative infinity when no active, enabled swarm exists.
    /// </summary>
    public float GetStrongestSwarmStrength() {
        float temp = float.NegativeInfinity;
        for (int i = 0; i < swarms.Count; i++) {
            if (swarms[i] != null && swarms[i].isActiveAndEnabled) {
                if (swarms[i].GetSwarmStrength() > temp) {
                    temp = swarms[i].GetSwarmStrength();
                }
            }
        }
        return temp;
    }

    public ArmyUpgradeEffect GetSwarmUpgrades() {
        return swarmUpgrades;
    }

    public SwarmController.SwarmState GetCurrentSwarmState() {
        return currentSwarmState;
    }

    #region Group Pool Boids

    /// <summary>
    /// Appends to the list for that swarm id, creating it on first use, marks the boid as pooled
    /// and hides it.
    /// </summary>
    public void AddGroupPoolBoids(int swarmID, Boid boid) {
        if (tmpPoolBoids.ContainsKey(swarmID)) {
            tmpPoolBoids[swarmID].Add(boid);
        }
        else {
            List<Boid> temp = new List<Boid>();
            temp.Add(boid);
            tmpPoolBoids.Add(swarmID, temp);
        }
        boid.IsCurrentlyInBoidPool = true;
        if (boid != null) {
            boid.gameObject.SetActive(false);
        }

    }

    /// <summary>
    /// Linear scan over the dictionary; returns the stored list itself, or null when the id has no
    /// entry.
    /// </summary>
    public List<Boid> GetGroupPoolBoids(int swarmID) {
        List<Boid> temp = new List<Boid>();
        foreach (KeyValuePair<int, List<Boid>> pair in tmpPoolBoids) {
            if (pair.Key == swarmID) {
                return pair.Value;
            }
        }

        return null;
    }

    public void RemoveBoidsFromGroupPool(int swarmID) {
        if (tmpPoolBoids.ContainsKey(swarmID)) {
            tmpPoolBoids.Remove(swarmID);
        }
    }

    #endregion Pool Boids

    public Boid GetHero() {
        return groupHero;
    }

    public SpriteRenderer GetHeroSpriteRenderer() {
        return groupHeroSpriteRenderer;
    }

    /// <summary>
    /// Only the owning client acts. In an attack state the tap fires the prepared attack and
    /// freezes input for the player group, which also blocks splitting; otherwise the target is
    /// flattened to y = 0 and broadcast.
    /// </summary>
    public void MoveToPoint(Vector3 tapPosition) {
        if (photonView.isMine) {
            switch (currentSwarmState) {
                case SwarmController.SwarmState.RangeAttack:
                    StartFireRangeAttack(tapPosition);
                    if (IsPlayerGroup()) {
                        InputController.Instance.ActionFreezeCoolDownIsActive = true;
                    }
                    break;
                case SwarmController.SwarmState.HeroRangeAttack:
                    StartFireHeroRangeAttack(tapPosition);
                    if (IsPlayerGroup()) {
                        InputController.Instance.ActionFreezeCoolDownIsActive = true;
                    }
                    break;
                default:
                    tapPosition.y = 0;
                    networkSwarmGroup.SendOnSwarmMove(tapPosition, groupID);
                    break;
            }
        }
    }

    /// <summary>
    /// Stores the target, which later group packages carry as TargetPoint, and moves every swarm.
    /// </summary>
    public void RequestOnMoveToPoint(int id, Vector3 targetPosition) {
        if (id != groupID) {
            return;
        }

        currentTargetPosition = targetPosition;
        Move(targetPosition);
    }

    private void Move(Vector3 targetPoint) {
        for (int i = 0; i < swarms.Count; i++) {
            if (swarms[i] != null) {
                swarms[i].MoveToPoint(targetPoint);
            }
        }

        if (OnNewSwarmGroupMoveOrder != null)
            OnNewSwarmGroupMoveOrder.Invoke(groupID, targetPoint);
    }

    /// <summary>
    /// Broadcasts a stop; each client then runs RequestOnStoppGroupMovement for this group id.
    /// </summary>
    public void MoveToSwarmCenter(Vector3 tapPosition) {
        networkSwarmGroup.SendOnSwarmStop(tapPosition, groupID);
    }

    public void RequestOnStoppGroupMovement(int id, Vector3 tapPosition) {
        if (id != groupID) {
            return;
        }

        StoppGroupMovement(tapPosition);
    }

    private void StoppGroupMovement(Vector3 tapPosition) {
        for (int i = 0; i < swarms.Count; i++) {
            if (swarms[i] != null) {
                swarms[i].MoveToGroupCenter(tapPosition);
            }
        }

    }

    /// <summary>
    /// Order of checks: running cooldown, no-energy state, then energy below the upgrade-scaled
    /// shot cost.
    /// </summary>
    public bool CanFireRangeAttack() {
        if (isRangeAttackCooldownActive) {
            return false;
        }

        if (CurrentSwarmEnergy.IsInNoEnergyState) {
            return false;
        }

        if (CurrentSwarmEnergy.CurrentEnergy < GetEnergyCostsForRangeAttack()) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// EnergyCostArrowShot 20 with EnergyReduce 0.9 costs 18.
    /// </summary>
    public float GetEnergyCostsForRangeAttack() {
        return Balancing.Instance.EnergyCostArrowShot * swarmUpgrades.EnergyReduce;
    }

    /// <summary>
    /// Only the check happens here; every client switches state in PrepareRangeAttack when the
    /// message arrives.
    /// </summary>
    public void StartPrepareRangeAttack() {
        if (CanFireRangeAttack()) {
            networkSwarmGroup.SendPrepareRangeAttack(groupID);
        }
    }

    public void RequestPrepareRangeAttack(int id) {
        if (id != groupID) {
            return;
        }

        PrepareRangeAttack();
    }

    /// <summary>
    /// Acts as a toggle: a second prepare while already in RangeAttack aborts, zooms the local
    /// player's camera back in and returns all swarms to Normal.
    /// </summary>
    private void PrepareRangeAttack() {
        if (currentSwarmState == SwarmController.SwarmState.RangeAttack) {
            currentSwarmState = SwarmController.SwarmState.Normal;
            if (photonView.isMine && isPlayerGroup && OnZoomInCameraForRangeAttack != null) {
                OnZoomInCameraForRangeAttack.Invoke();
            }
            if (OnRangeAttackAborted != null) {
                OnRangeAttackAborted.Invoke(groupID, photonView.isMine, isPlayerGroup);
            }
            for (int i = 0; i < swarms.Count; i++) {
                if (swarms[i] != null) {
                    swarms[i].ChangeState(SwarmController.SwarmState.Normal);
                }
            }
            return;
        }

        currentSwarmState = SwarmController.SwarmState.RangeAttack;
        if (photonView.isMine && isPlayerGroup && OnZoomOutCameraForRangeAttack != null) {
            OnZoomOutCameraForRangeAttack.Invoke(false);
        }
        if (OnRangeAttackInitialized != null) {
            OnRangeAttackInitialized.Invoke(GetGroupId(), photonView.isMine, isPlayerGroup);
        }
        for (int i = 0; i < swarms.Count; i++) {
            if (swarms[i] != null) {
                swarms[i].SwitchRangeAttack(SwarmController.SwarmState.RangeAttack);
            }
        }
    }

    /// <summary>
    /// Spends energy and creates the impact zone with damage values on this client only, then
    /// broadcasts the fire so every client plays the volley. It relies on the check made in
    /// StartPrepareRangeAttack.
    /// </summary>
    public void StartFireRangeAttack(Vector3 targetPos) {
        CurrentSwarmEnergy.UseShootArrows();

        RangeAttackInfo rangeAttackInfo = GetRangeAttackInfo();

        Upgrade explosiveArrowsUpgrade = UpgradeController.Instance.GetUpgradeByID(1106);//Id of explosive arrows
        bool hasExplosiveArrowsEffect = false;
        // Explosive arrows apply once at least one sub-upgrade of that upgrade is done.
        if (explosiveArrowsUpgrade != null) {
            hasExplosiveArrowsEffect = explosiveArrowsUpgrade.GetSubUpgradesDoneCount() > 0;
        }
        UnitCreator.Instance.CreateRangeAttackTargetZone(targetPos, rangeAttackInfo.DamageVitality, rangeAttackInfo.DamageEnergy, rangeAttackInfo.ImpactRadius, rangeAttackInfo.TimeTillImpact, hasExplosiveArrowsEffect, groupID);

        networkSwarmGroup.SendFireRangeAttack(groupID, targetPos);

        // In the tutorial mission whose id is "9" the game UI is hidden after the shot.
        if (TutorialController.Instance.IsInTutorial && MissionController.Instance.GetCurrentMission().MissionID.Equals("9"))
        {
            GUIController.Instance.ShowGameUI(false);
        }
    }

    /// <summary>
    /// All values depend on group strength; the int casts truncate, so a damage of 12.9 becomes 12.
    /// </summary>
    public RangeAttackInfo GetRangeAttackInfo()
    {
        int swarmStrength = GetGroupStrength();
        RangeAttackInfo rangeAttackInfo = new RangeAttackInfo {
            DamageVitality = (int)swarmRangeAttack.GetRangeAttackDamage(swarmStrength, swarmUpgrades),
            DamageEnergy = (int)swarmRangeAttack.GetRangeAttackEnergyDamage(swarmStrength, Balancing.HitIntensity.Regular),
            ImpactRadius = swarmRangeAttack.GetRangeAttackRadius(swarmStrength),
            TimeTillImpact = GetRangeAttackArrowAirTime()
        };
        return rangeAttackInfo;
    }

    /// <summary>
    /// A base delay of 2 s with RangeAttackDelay 0.75 gives 1.5 s until impact.
    /// </summary>
    public float GetRangeAttackArrowAirTime() {
        return Balancing.Instance.RangeAttackDelay * swarmUpgrades.RangeAttackDelay;
    }

    public void RequestFireRangeAttack(int id, Vector3 targetPos) {
        if (id != groupID) {
            return;
        }

        FireRangeAttack(targetPos);
    }

    /// <summary>
    /// Every swarm fires and returns to Normal. The cooldown starts only while energy still exceeds
    /// one shot's cost, and StartRangeAttackCooldown acts only on the owner.
    /// </summary>
    private void FireRangeAttack(Vector3 targetPos) {
        for (int i = 0; i < swarms.Count; i++) {
            if (swarms[i] != null) {
                swarms[i].FireRangeAttack(targetPos);
                swarms[i].ChangeState(SwarmController.SwarmState.Normal);
            }
        }

        if (CurrentSwarmEnergy.CurrentEnergy > Balancing.Instance.EnergyCostArrowShot * swarmUpgrades.EnergyReduce) {
            StartRangeAttackCooldown();
        }

        currentSwarmState = SwarmController.SwarmState.Normal;
        if (photonView.isMine && isPlayerGroup && OnZoomInCameraForRangeAttack != null) {
            OnZoomInCameraForRangeAttack.Invoke();
        }
        if (OnRangeAttackFired != null)
            OnRangeAttackFired.Invoke(GetGroupCenter(), groupID, photonView.isMine, isPlayerGroup);
    }

    /// <summary>
    /// Uses the energy object's reduce factor, the same one CanUseHeroSkill applies; zero when
    /// there is no active skill.
    /// </summary>
    public float GetEnergyCostsForHeroSkillUsage() {
        if (currentHeroSkill == null) {
            return 0;
        }
        return currentHeroSkill.CastEnergyCost * CurrentSwarmEnergy.EnergyReduceFactor;
    }

    /// <summary>
    /// Sends the prepare only outside the no-energy state and when energy covers the scaled cast
    /// cost.
    /// </summary>
    public void StartPrepareHeroRangeAttack(HeroSkill heroSkill) {
        if (CurrentSwarmEnergy.IsInNoEnergyState) {
            return;
        }

        if (CurrentSwarmEnergy.CurrentEnergy >= heroSkill.CastEnergyCost * swarmUpgrades.EnergyReduce) {
            networkSwarmGroup.SendPrepareHeroRangeAttack(groupID, heroSkill.ID);
        }
    }

    public void RequestPrepareHeroRangeAttack(int id, int skillID) {
        if (id != groupID) {
            return;
        }

        PrepareHeroRangeAttack(skillID);
    }

    /// <summary>
    /// Same toggle as PrepareRangeAttack: a second call while in HeroRangeAttack aborts and returns
    /// swarms to Normal.
    /// </summary>
    private void PrepareHeroRangeAttack(int skillID) {
        if (currentSwarmState == SwarmController.SwarmState.HeroRangeAttack) {
            currentSwarmState = SwarmController.SwarmState.Normal;
            if (photonView.isMine && isPlayerGroup && OnZoomInCameraForRangeAttack != null) {
                OnZoomInCameraForRangeAttack.Invoke();
            }
            if (OnHeroRangeAttackAborted != null) {
                OnHeroRangeAttackAborted.Invoke(groupID, photonView.isMine, isPlayerGroup);
            }
            for (int i = 0; i < swarms.Count; i++) {
                if (swarms[i] != null) {
                    swarms[i].ChangeState(SwarmController.SwarmState.Normal);
                }
            }
            return;
        }

        currentSwarmState = SwarmController.SwarmState.HeroRangeAttack;
        if (photonView.isMine && isPlayerGroup && OnZoomOutCameraForRangeAttack != null) {
            OnZoomOutCameraForRangeAttack.Invoke(true);
        }
        if (OnHeroRangeAttackInitialized != null) {
            OnHeroRangeAttackInitialized.Invoke(GetGroupCenter(), photonView.isMine, isPlayerGroup);
        }
        for (int i = 0; i < swarms.Count; i++) {
            if (swarms[i] != null) {
                swarms[i].SwitchRangeAttack(SwarmController.SwarmState.HeroRangeAttack);
            }
        }
    }

    /// <summary>
    /// Falls back to the current skill when none is passed; without any skill the answer is false.
    /// </summary>
    public bool CanUseHeroSkill(HeroSkill skill = null) {
        if(CurrentSwarmEnergy.IsInNoEnergyState)
            return false;
        if(IsHeroAbilityCooldownActive)
            return false;

        // default to current skill if not given
        if (skill == null) {
            skill = currentHeroSkill;
        }

        if (skill == null) {
            return false;
        }

        // check energy cost
        return CurrentSwarmEnergy.CurrentEnergy >= (skill.CastEnergyCost * CurrentSwarmEnergy.EnergyReduceFactor);
    }

    /// <summary>
    /// Spends energy, starts the skill's cooldown and builds the zone from strength tables: damage
    /// 30 at this strength with RangeAttackPower 1.5 rounds to 45. Only the effect type is sent, as
    /// an int that RequestFireHeroRangeAttack casts back.
    /// </summary>
    public bool StartFireHeroRangeAttack(Vector3 targetPos) {
        if (!CanUseHeroSkill(currentHeroSkill)) {
            return false;
        }
        CurrentSwarmEnergy.UserHeroAbility(currentHeroSkill);
        StartHeroAbilityCooldown(currentHeroSkill.CooldownTime);

        Enums.EffectType skillType = currentHeroSkill.GetActiveSkillEffectType();

        int swarmStrength = GetGroupStrength();
        float impactRadius = Balancing.Instance.HeroAttackRadius;
        int dmg=Mathf.RoundToInt(Balancing.Instance.HeroRangeAttackDamage[swarmStrength]*swarmUpgrades.RangeAttackPower);
        int energyDmg = Balancing.Instance.HeroRangeEnergyDamage[swarmStrength];
        bool useFullUpgrade = currentHeroSkill.IsActiveFullUpgrade;

        UnitCreator.Instance.CreateHeroRangeAttackTargetZone(targetPos, dmg, energyDmg, impactRadius, currentHeroSkill.CastTime, skillType, useFullUpgrade, groupID);
        networkSwarmGroup.SendFireHeroRangeAttack(groupID, (int)skillType, useFullUpgrade);

        return true;
    }

    public void RequestFireHeroRangeAttack(int id, int skillID, bool isFullUpgrade) {
        if (id != groupID) {
            return;
        }

        FireHeroRangeAttack((Enums.EffectType)skillID, isFullUpgrade);
    }

    /// <summary>
    /// Plays the skill effect on every swarm with a time of 0, returns them to Normal and zooms the
    /// local player's camera back in.
    /// </summary>
    private void FireHeroRangeAttack(Enums.EffectType skillEffectType, bool isFullUpgrade) {
        for (int i = 0; i < swarms.Count; i++) {
            if (swarms[i] != null) {
                swarms[i].SetHeroSkillFx(skillEffectType,isFullUpgrade,0);
                swarms[i].ChangeState(SwarmController.SwarmState.Normal);
            }
        }

        currentSwarmState = SwarmController.SwarmState.Normal;
        if (photonView.isMine && isPlayerGroup && OnZoomInCameraForRangeAttack != null) {
            OnZoomInCameraForRangeAttack.Invoke();
        }
        if (OnHeroRangeAttackFired != null)
            OnHeroRangeAttackFired.Invoke(GetGroupCenter(), groupID, photonView.isMine, isPlayerGroup);
    }

    /// <summary>
    /// Only the check happens here; the split runs in RequestOnSplit on each client.
    /// </summary>
    public bool SplitSwarm() {
        if(!CanSwarmBeSplitted())
            return false;
        networkSwarmGroup.SendSplit(groupID);
        return true;
    }

    public float GetEnergyCostsForSplitAttack() {
		return Balancing.Instance.EnergyCostSplit * swarmUpgrades.EnergyReduce;
    }

    /// <summary>
    /// Marks the split active and splits locally. The owner restarts the cooldown only while energy
    /// still exceeds the split cost and freezes input for the player group; the master client then
    /// broadcasts a Split group package.
    /// </summary>
    public void RequestOnSplit(int id) {
        if (groupID != id) {
            return;
        }
        IsSplitActive = true;
        Split();

        if (photonView.isMine) {
            if (CurrentSwarmEnergy.CurrentEnergy > Balancing.Instance.EnergyCostSplit* swarmUpgrades.EnergyReduce) {
                StartSplittCoolDown();
            }

	        if (IsPlayerGroup()) {
		        InputController.Instance.ActionFreezeCoolDownIsActive = true;
	        }
        }

        if (PhotonNetwork.isMasterClient)
            networkSwarmGroup.SendGroupUpdate(GetGroupPackage(NetworkSwarmGroup.RequestType.Split), NetworkSwarmGroup.RequestType.Split);

    }

    /// <summary>
    /// Iterates over an array copy, so any change HandleSwarmSplit makes to the live list does not
    /// disturb the loop.
    /// </summary>
    private void Split() {
        SwarmController[] swarmList = GetSwarms().ToArray();
        for (int i = 0; i < swarmList.Length; i++) {
            if (swarmList[i] != null) {
                swarmList[i].HandleSwarmSplit();
            }
        }

        if (OnGroupSplitStarted != null) OnGroupSplitStarted.Invoke(groupID);
    }

    /// <summary>
    /// Takes the victim id and the winner id. The winner's client records the kill, XP and the
    /// victim's name; the master client books kill and death scores for the victim group; the
    /// victim's owner plays the death sequence and removes its indicator. The hero of the group
    /// this runs on is hidden in every case.
    /// </summary>
    public void RequestDestroyOnMerge(int id, int winnerId, Vector3 lastSwarmPositon) {
        //only for kills in normal army vs army fights, NOT for warpaths kills (that are done by traps)
        if (id != winnerId && winnerId == PhotonNetwork.player.ID) {
            GameController.Instance.RegisterKill();

            if (Balancing.Instance.XpForKillActive) {
                GameController.Instance.RegisterAndGiveXpGain(Balancing.Instance.XpKillPlayer);
            }

            // get by id
	        string nameOfKilledPlayer = string.Empty;
            // Looks up the victim's display name: the Photon owner name for humans, the bot name
            // otherwise.
            foreach (SwarmGroupController killedGroup in SwarmsController.Instance.GetAllSwarmGroups()) {
                if (killedGroup.groupID == id) {
                    if (killedGroup.IsPlayerGroup()) {
                        nameOfKilledPlayer = killedGroup.photonView.owner.name;
                    } else {
                        nameOfKilledPlayer = killedGroup.GetComponent<SwarmGroupAIController>().BotPlayer;
                    }
                    break;
                }
            }

            GUIController.Instance.ShowKilledPlayer(nameOfKilledPlayer);
        }
        if (OnPlayerKilled != null) {
            OnPlayerKilled.Invoke(id, winnerId, isPlayerGroup);
        }

        if (id == groupID && PhotonNetwork.isMasterClient) {
            // The winner receives PointsPerKill and one kill; a self-kill, where winnerId equals
            // id, books no kill.
            foreach (SwarmGroupController swarmGroup in SwarmsController.Instance.GetAllSwarmGroups()) {
                if (swarmGroup.groupID == winnerId && winnerId != id) {
                    if (swarmGroup.IsPlayerGroup()) {
                        LeaderboardController.Instance.AddScoreToPlayer(swarmGroup.GetGroupId(), swarmGroup.photonView.ownerId, Balancing.Instance.PointsPerKill, (byte)1, 0, 0, LeaderboardController.PointIncreaseSource.EnemyKilled);
                           
                    }
                    else {
                            LeaderboardController.Instance.AddScoreToBot(swarmGroup.GetGroupId(), swarmGroup.GetComponent<SwarmGroupAIController>().BotPlayer, Balancing.Instance.PointsPerKill, swarmGroup.GroupColor, 1, 0, 0);
                    }

                    break;
                }
            }
            //same here for the deaths
            if (IsPlayerGroup()) {
                    LeaderboardController.Instance.AddScoreToPlayer(GetGroupId(), photonView.ownerId, 0, 0, 1, 0, LeaderboardController.PointIncreaseSource.Mercenary);
                 
            }
            else {
                LeaderboardController.Instance.AddScoreToBot(GetGroupId(), GetComponent<SwarmGroupAIController>().BotPlayer, 0, GroupColor, 0, 1, 0);
            }
        }
       
            if (id == groupID && photonView.isMine) {
            // Defaults to green when no group with that id is registered; otherwise the last
            // matching group's color is used.
            Color killedSwarmColor = Color.green;
            foreach (SwarmGroupController swarmGroup in SwarmsController.Instance.GetAllSwarmGroups()) {
                if (swarmGroup.groupID == id) {
                    killedSwarmColor = swarmGroup.GroupColor;
                }
            }
            StartCoroutine(PlayDeathAnimation(id, winnerId, lastSwarmPositon, winnerId == PhotonNetwork.player.ID, killedSwarmColor));
        }

        if (id == groupID && photonView.isMine && SwarmIndicatorController.Instance) {
            SwarmIndicatorController.Instance.RemoveSwarmInidicator(groupID);
        }

        if (groupHero != null) {
            groupHero.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The camera part runs only for human groups when this client is not the winner or the kill
    /// was self-inflicted. It zooms for 1 s, shows the tombstone for 4 s (5 s for the winner), then
    /// announces the killer; bot groups disable AI and respawn 5 s later.
    /// </summary>
    private IEnumerator PlayDeathAnimation(int id, int winnerId, Vector3 lastSwarmPositon, bool isWinner, Color killedSwarmColor) {
        if ((isPlayerGroup && !isWinner) || (isPlayerGroup && winnerId == id)) {
            CameraController.Instance.ZoomToLastSwarm(lastSwarmPositon);
            if (OnFocusOnDeathPosition != null)
            OnFocusOnDeathPosition.Invoke(true);
            yield return new WaitForSeconds(1);
        }

        GameObject tombStone = Instantiate(tombStonePrefab);
        tombStone.transform.position = lastSwarmPositon;
        tombStone.GetComponent<Tombstone>().Init(killedSwarmColor, (isPlayerGroup && !isWinner) || (isPlayerGroup && winnerId == id));

        if (!isWinner) {
            yield return new WaitForSeconds(4);
        }
        else {
            yield return new WaitForSeconds(5);
        }

        if (tombStone != null) {
            Destroy(tombStone);
        }

        if ((isPlayerGroup && !isWinner) || (isPlayerGroup && winnerId == id)) {
            string killedByName = string.Empty;
            // Walks all groups for the winner's name, using the bot name when the winner has an AI
            // controller and the Photon owner name otherwise; the last match wins.
            for (int i = 0; i < SwarmsController.Instance.GetAllSwarmGroups().Count; i++) {
                if (SwarmsController.Instance.GetAllSwarmGroups()[i].groupID == winnerId) {
                    SwarmGroupController killGroup = SwarmsController.Instance.GetAllSwarmGroups()[i];
                    if (killGroup.GetComponent<SwarmGroupAIController>() != null) {
                        killedByName = killGroup.GetComponent<SwarmGroupAIController>().BotPlayer.ToString();
                    }
                    else {
                        killedByName = SwarmsController.Instance.GetAllSwarmGroups()[i].photonView.owner.name;
                    }
                }
            }
            if (OnFocusOnDeathPosition != null)
                OnFocusOnDeathPosition.Invoke(false);
            GameController.Instance.RegisterDeath();

            GUIController.Instance.ShowKilledByAndRespawnDelayed(killedByName, Balancing.Instance.DeathAnimationTimeToWait);
        }

        //Bot Section
        if (isPlayerGroup == false) {
            if (AiVision != null) {
                AiVision.DisableAi();
            }
            Invoke("DelayedBotRespawn", 5);
        }
    }

    /// <summary>
    /// The destroy-by-id event fires for every group. On the matching group the swarm is pooled and
    /// removed; the loop breaks because the list was modified, and the hero moves to the remaining
    /// swarms.
    /// </summary>
    public void RequestDeactivateSwarm(int id, int swarmID) {
        if (OnSwarmDestroyWithID != null)
            OnSwarmDestroyWithID.Invoke(swarmID);

        if (id == groupID) {
            Vector3 lasSwarmPosition = Vector3.zero;
            for (int i = 0; i < swarms.Count; i++) {
                if (swarms[i] != null) {
                    if (swarms[i].GetSwarmId() == swarmID) {
                        SwarmsController.Instance.RemoveDestroyedSwarmFromStayAwayList(swarms[i]);
                        lasSwarmPosition = swarms[i].transform.position;
                        swarms[i].DeactivateSwarm();
                        AddSwarmToGroupPool(swarms[i]);
                        swarms.Remove(swarms[i]);
                        TransferGroupHero();
						break;
                    }
                }
            }
            // Existing comment applies; the destroy message carries SwarmsController's last
            // winning group and the position of the swarm just removed.
            if (PhotonNetwork.isMasterClient) {
				//a swarm group is only destroyed when it has no swarms left
				if (swarms.Count <= 0)
                {
					networkSwarmGroup.SendDestroyOnMerge(groupID, SwarmsController.Instance.LastWinningSwarmGroup, lasSwarmPosition);
				}
            }
        }
    }

    /// <summary>
    /// Maps hero ids to AI skill types: 101 to InstantRangeAttack, 102 to Shield, 100 to Charge;
    /// any other combination returns false.
    /// </summary>
    public bool HasAiHeroSkill(HasHeroSkill.AiHeroSkill heroSkillType) {
        switch (heroSkillType) {
            case global::HasHeroSkill.AiHeroSkill.InstantRangeAttack:
                if (HeroId == 101) {
                    return true;
                }
                break;
            case global::HasHeroSkill.AiHeroSkill.Shield:
                if (HeroId == 102) {
                    return true;
                }
                break;
            case global::HasHeroSkill.AiHeroSkill.Charge:
                if (HeroId == 100) {
                    return true;
                }
                break;
        }
        return false;
    }

    /// <summary>
    /// Refreshes currentHeroSkill from the hero, then walks its effects. A LightningStrike effect
    /// takes the prepare path and the loop continues; any other effect spends energy, starts the
    /// cooldown while energy still exceeds the cost and broadcasts the skill. Once past the early
    /// checks it returns true and raises OnHeroSkillUsed.
    /// </summary>
    public bool UseHeroSkill() {
        if (CurrentSwarmEnergy.IsInNoEnergyState) {
            return false;
        }
        if (IsHeroAbilityCooldownActive) {
            return false;
        }

        if (hero == null) {
            return false;
        }

        currentHeroSkill = hero.GetCurrentActiveHeroSkill();

        if (currentHeroSkill == null) {
            return false;
        }

        // currentHeroSkill is not null 
        if (currentHeroSkill != null) {

            for (int i = 0; i < currentHeroSkill.SkillEffects.Count; i++) {
                if (currentHeroSkill.SkillEffects[i].EffectType == Enums.EffectType.LightningStrike) {
                    StartPrepareHeroRangeAttack(currentHeroSkill);
                    continue;
                }

                if (!CanUseHeroSkill(currentHeroSkill)) {
		            return false;
	            }

                CurrentSwarmEnergy.UserHeroAbility(currentHeroSkill);
                if (CurrentSwarmEnergy.CurrentEnergy > currentHeroSkill.CastEnergyCost*swarmUpgrades.EnergyReduce) {
                    StartHeroAbilityCooldown(currentHeroSkill.CooldownTime);
                }

                networkSwarmGroup.SendUseHeroSkill(groupID, currentHeroSkill.ID);
            }
        }
        else {
            DebugController.Log("Hero has no active skill");
        }

        if (OnHeroSkillUsed != null) {
            OnHeroSkillUsed.Invoke(hero, GetGroupCenter());
        }

        return true;
    }

    /// <summary>
    /// Looks the skill up by id and applies its effects to every active swarm. ProtectiveShield
    /// plays its effect, grants invincibility for EffectTime and refreshes the group; WildStrike
    /// starts a speed-up and plays its effect for the speed-up time.
    /// </summary>
    public void RequestUseHeroSkill(int id, int heroSkillID) {
        if (groupID != id) {
            return;
        }

        HeroSkill skill = HeroSkillController.Instance.GetSkillByID(heroSkillID);

        if (skill == null) {
            DebugController.LogWarning("heroSkillID " + heroSkillID + " not found");
            return;
        }

        for(int i = 0; i < skill.SkillEffects.Count; i++) {

            if(skill.SkillEffects[i].EffectType == Enums.EffectType.ProtectiveShield) {
                for (int j = 0; j < swarms.Count; j++) {
                    swarms[j].SetHeroSkillFx(skill.SkillEffects[i].EffectType, skill.IsActiveFullUpgrade, skill.SkillEffects[i].EffectTime);
                    swarms[j].SetInvincible(skill.SkillEffects[i].EffectTime);
                    UpdateGroup();
                }
                if (OnHeroAbilityUsed != null)
                    OnHeroAbilityUsed.Invoke(Enums.EffectType.ProtectiveShield, groupID, photonView.isMine, isPlayerGroup);
                
            }

            if (skill.SkillEffects[i].EffectType == Enums.EffectType.WildStrike) {
                for (int j = 0; j < swarms.Count; j++) {
                    swarms[j].StartSpeedUp();
                    swarms[j].SetHeroSkillFx(skill.SkillEffects[i].EffectType, skill.IsActiveFullUpgrade, swarms[j].GetSpeedUpTime());
                }
                if (OnHeroAbilityUsed != null)
                    OnHeroAbilityUsed.Invoke(Enums.EffectType.WildStrike, groupID, photonView.isMine, isPlayerGroup);
            }
        }
    }

    //Syncs all the swarms contained in the group to the player who just joined the game
    public void OnInitGroupUpdate(GroupPackage groupPackage, int targetId) {
        //-1 targets every player
        if (targetId != -1 && PhotonNetwork.player.ID != targetId) {
            return;
        }

        if (groupID == groupPackage.OwnerID) {
            for (int i = 0; i < groupPackage.SwarmPackages.Count; i++) {
                SwarmController swarm = GetSwarmFromGroupPool(groupPackage.SwarmPackages[i].SwarmID);
                if (swarm == null) {
                    Debug.LogWarning("Didn't found a swarm in GetSwarmFromGroupPool(), probably deleted?");
                    continue;
                }

                RemoveSwarmFromGroupPool(swarm);
                swarm.InitPackage(groupPackage.SwarmPackages[i], groupPackage.TargetPoint, (NetworkSwarmGroup.RequestType)groupPackage.RequestType);

            }
        }
    }

    /// <summary>
    /// Only swarms present in both the active list and the package are updated; other swarms keep
    /// their state and unknown package entries are ignored.
    /// </summary>
    public void OnGroupUpdate(GroupPackage groupPackage) {
        if (groupID == groupPackage.OwnerID) {
            for (int i = 0; i < swarms.Count; i++) {
                if (swarms[i] != null) {
                    for (int j = 0; j < groupPackage.SwarmPackages.Count; j++) {
                        if (swarms[i].GetSwarmId() == groupPackage.SwarmPackages[j].SwarmID) {
                            swarms[i].SetSwarmDataPackage(groupPackage.SwarmPackages[j], groupPackage.Timestamp, (NetworkSwarmGroup.RequestType)groupPackage.RequestType);
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Owner writes, observers read; the order bool then int must match on both sides or the stream
    /// desynchronizes.
    /// </summary>
    private void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) {
        if (stream.isWriting) {
            stream.SendNext(refreshFlag);
            stream.SendNext(CurrentSwarmEnergy.CurrentEnergy);
        }
        else {
            refreshFlag = (bool)stream.ReceiveNext();
            CurrentSwarmEnergy.CurrentEnergy = (int)stream.ReceiveNext();
        }
    }

    /// <summary>
    /// Two-phase removal: expired buffs are collected and their effects undone during the first
    /// loop, then removed from the active list afterwards.
    /// </summary>
    void CheckTempBuffs() {
        if (activeTempBuffs.Count == 0) {
            return;
        }

        foreach (TempBuff buff in activeTempBuffs) {
            if (buff.IsExpired()) {
                expiredBuffs.Add(buff);
                RemoveTempBuffEffect(buff);
            }
        }

        foreach (TempBuff expiredBuff in expiredBuffs) {
            activeTempBuffs.Remove(expiredBuff);
        }

        expiredBuffs.Clear();
    }

    /// <summary>
    /// Returns the live list, not a copy.
    /// </summary>
    public List<TempBuff> GetActiveBuffs() {
        return activeTempBuffs;
    }

    /// <summary>
    /// Passes the same upgrades object to every non-null swarm.
    /// </summary>
    public void UpdateSwarmUpgrades() {
        // Update Values for all Swarms
        for (int i = 0; i < swarms.Count; i++) {
            if (swarms[i] != null) {
                swarms[i].UpdateArmyUpgrades(swarmUpgrades);
            }
        }
    }


    /// <summary>
    /// buffValue is a percentage: 25 becomes 0.25. EndTime starts at Photon server time and gets
    /// the type's duration added. A buff of a type already active is not added again; its existing
    /// entry is extended by its own duration, and the new value is ignored. Energy buffs add energy
    /// at once and keep no entry.
    /// </summary>
    public void AddTempBuff(BuffEffect.BuffEffectType buffType, int buffValue) {
        TempBuff tempBuff = new TempBuff {
            Type = buffType,
            BuffValue = buffValue/100f,
            EndTime = Helpers.GetPhotonServerTime()
        };

        switch (buffType) {
            case BuffEffect.BuffEffectType.Attack:
                if (!IsTempBuffActive(buffType)) {
                    swarmUpgrades.Attack += tempBuff.BuffValue;
                }
                tempBuff.Duration = Balancing.Instance.PowerUpAttackDuration;
                tempBuff.EndTime += tempBuff.Duration;
                AddOrUpdateTempBuff(tempBuff);
                break;
            case BuffEffect.BuffEffectType.Defense:
                if (!IsTempBuffActive(buffType)) {
                    swarmUpgrades.Defense += tempBuff.BuffValue;
                }
                tempBuff.Duration = Balancing.Instance.PowerUpDefenseDuration;
                tempBuff.EndTime += tempBuff.Duration;
                AddOrUpdateTempBuff(tempBuff);
                break;
            case BuffEffect.BuffEffectType.Speed:
                if (!IsTempBuffActive(buffType)) {
                    swarmUpgrades.Speed += tempBuff.BuffValue;
                }
                tempBuff.Duration = Balancing.Instance.PowerUpSpeedDuration;
                tempBuff.EndTime += tempBuff.Duration;
                AddOrUpdateTempBuff(tempBuff);
                break;
            case BuffEffect.BuffEffectType.Energy:
                CurrentSwarmEnergy.CurrentEnergy = Mathf.RoundToInt(CurrentSwarmEnergy.CurrentEnergy + buffValue);
                break;
            default:
                DebugController.LogWarning("Unable to add TempBuff, not implemented BuffEffectType." + buffType);
                break;
        }

        UpdateSwarmUpgrades();

        // The power-up event fires only on the owning client of a human group, including for
        // energy pickups.
        if(IsPlayerGroup() && IsOwner())
        if (OnPowerUpAdded != null) OnPowerUpAdded.Invoke(tempBuff);
    }

    /// <summary>
    /// Subtracts the value stored in the entry, which is the value originally added; energy entries
    /// never reach here since they are not stored.
    /// </summary>
    private void RemoveTempBuffEffect(TempBuff tempBuff) {
        switch (tempBuff.Type) {
            case BuffEffect.BuffEffectType.Attack:
                swarmUpgrades.Attack -= tempBuff.BuffValue;
                break;
            case BuffEffect.BuffEffectType.Defense:
                swarmUpgrades.Defense -= tempBuff.BuffValue;
                break;
            case BuffEffect.BuffEffectType.Speed:
                swarmUpgrades.Speed -= tempBuff.BuffValue;
                break;
            default:
                DebugController.LogWarning("Unable to remove TempBuff-Effect, unknown BuffEffectType." + tempBuff.Type);
                break;
        }

        UpdateSwarmUpgrades();

        if (IsPlayerGroup()&& IsOwner())
        if (OnPowerUpRemoved != null) OnPowerUpRemoved.Invoke(tempBuff.Type);
    }

    private bool IsTempBuffActive(BuffEffect.BuffEffectType type) {
        return activeTempBuffs.Any(anActiveTempBuff => anActiveTempBuff.Type == type);
    }

    /// <summary>
    /// Finds the first active buff of the same type: 10 s left on a 15 s attack buff becomes 25 s
    /// after a second pickup.
    /// </summary>
    private void AddOrUpdateTempBuff(TempBuff tempBuff) {
        TempBuff foundTempBuff = null;
        foreach (TempBuff currentlyActiveTempBuff in activeTempBuffs) {
            if (currentlyActiveTempBuff.Type == tempBuff.Type) {
                foundTempBuff = currentlyActiveTempBuff;
                break;
            }
        }

        if (foundTempBuff != null) {
            foundTempBuff.EndTime += foundTempBuff.Duration;
        }
        else {
            activeTempBuffs.Add(tempBuff);
        }
    }

    /// <summary>
    /// A pooled swarm is recognized by its deactivated GameObject.
    /// </summary>
    private void AddSwarmToGroupPool(SwarmController swarm) {
        swarmPool.Add(swarm);
        swarm.gameObject.SetActive(false);
    }

    /// <summary>
    /// When active plus pooled swarms number fewer than four, the hierarchy is scanned with
    /// GetComponentsInChildren and results whose own GameObject is not activeSelf are added. The
    /// inactive pooled swarm with the lowest id is then chosen; a swarm id of 100000 or more is
    /// never picked.
    /// </summary>
    private SwarmController GetSwarmFromGroupPool() {
        SwarmController temp = null;
        if ((swarms.Count + swarmPool.Count) < 4) {
            DebugController.LogWarning("No Swarm in SwarmPool left. Search for SwarmController in GameObject Children.");
            SwarmController[] childSwarms = gameObject.GetComponentsInChildren<SwarmController>();
            foreach (SwarmController swarm in childSwarms) {
                if (!swarm.gameObject.activeSelf) {
                    swarmPool.Add(swarm);
                }
            }
        }

        // search for an inactive swarm with the lowest ID
        int lowestid = 100000;
        for (int i = 0; i < swarmPool.Count; i++)
        {
            if(!swarmPool[i].gameObject.activeSelf)
            {
                if (lowestid > swarmPool[i].GetSwarmId())
                {
                    lowestid = swarmPool[i].GetSwarmId();
                    temp = swarmPool[i];
                }
            }
        }

        // A null result passes through unchanged, so callers must handle an empty pool.
        RemoveSwarmFromGroupPool(temp);

        return temp;
    }

    /// <summary>
    /// Get a swarm from the pool by id
    /// </summary>
    /// <param name="swarmID"></param>
    /// <returns></returns>
    private SwarmController GetSwarmFromGroupPool(int swarmID) {
        for (int i = 0; i < swarmPool.Count; i++) {
            if (swarmPool[i].GetSwarmId() == swarmID) {
                return swarmPool[i];
            }
        }

        // this is a super slow function... dont use it if possible
        SwarmController[] swarms = gameObject.GetComponentsInChildren<SwarmController>();
        foreach (SwarmController swarm in swarms)
        {
            if(swarm.GetSwarmId() == swarmID)
            {
                return swarm;
            }
        }

        return null;
    }

    /// <summary>
    /// Reactivates the swarm, removes it from the pool and adds it to the active list without
    /// duplicates; a null argument does nothing.
    /// </summary>
    private void RemoveSwarmFromGroupPool(SwarmController swarm) {
        if (swarm != null) {
            swarm.gameObject.SetActive(true);
            swarmPool.Remove(swarm);
            if (!swarms.Contains(swarm)) {
                swarms.Add(swarm);
            }
        }
    }

    /// <summary>
    /// Adds the mercenary's boids to the given swarm and recounts, which also updates strength and
    /// the split button.
    /// </summary>
    public void RequestCollectMercenary(Mercenary mercenary, SwarmController swarm) {
        swarm.AddBoidsFromMercenary(mercenary);
        UpdateGroupBoidCount();
    }

    public void SendFightSwarms(int swarmID1, int swarmID2, bool isSwarmStunned) {
        networkSwarmGroup.SendFightSwarms(groupID, swarmID1, swarmID2, isSwarmStunned);
    }

    /// <summary>
    /// Scans every group's active swarms for the winner and loser ids, gives up with a warning when
    /// either is missing, then applies damage, boid transfer, energy costs and events, and
    /// deactivates the loser once empty.
    /// </summary>
    public void RequestFightSwarms(int id, int swarmIDWinning, int swarmIDLosing, bool isSwarmStunned) {
        if (id != groupID) {
            return;
        }

        SwarmController winningSwarm = null;
        SwarmController losingSwarm = null;

        List<SwarmGroupController> swarmGroups = SwarmsController.Instance.GetAllSwarmGroups();
        for (int i = 0; i < swarmGroups.Count; i++) {
            List<SwarmController> swarms = swarmGroups[i].GetSwarms();
            for (int j = 0; j < swarms.Count; j++) {
                if (swarms[j].GetSwarmId() == swarmIDWinning) { // Winning swarm
                    winningSwarm = swarms[j];
                    break;
                }
                if (swarms[j].GetSwarmId() == swarmIDLosing) { //losing swarm
                    losingSwarm = swarms[j];
                    break;
                }
            }
        }

        if (winningSwarm == null || losingSwarm == null) {
            Debug.LogWarning("### RequestFightSwarms - swarm lose or win is null - swarmIDWinning: " + swarmIDWinning + " swarmIDLosing: " + swarmIDLosing);
            return;
        }

        if (UseFightTransferFx && winningSwarm.IsVisible && losingSwarm.IsVisible) {
            GameObject go = Instantiate(fightTransferFxPrefab);
            FightTransferFx fightTransferFx = go.GetComponent<FightTransferFx>();
            fightTransferFx.Init(winningSwarm, losingSwarm);
        }
		winningSwarm.StartFight(false);
		if (isSwarmStunned) {
            losingSwarm.SlowDown();
        }
        int winningBoidCount = winningSwarm.GetCurrentBoidCount();
        int winningStrength = winningSwarm.GetSwarmStrength(winningBoidCount);
        // Base damage comes from the winner's strength, rounded up with a minimum of 1.
        int healthToReduce = (int)Mathf.Ceil(Balancing.Instance.GetSwarmDamage(winningStrength));
        if (healthToReduce < 1) {
            healthToReduce = 1;
        }

        // Attack adds and Defense subtracts percent: 5 with Attack 20 and Defense 10 is 5 * 110 /
        // 100 = 5.5, rounded to 6; it is then floored at 1 and capped at the loser's boid count.
        healthToReduce = Mathf.RoundToInt(healthToReduce*(100f+winningSwarm.SwarmUpgrades.Attack-losingSwarm.SwarmUpgrades.Defense)/100f) ;
        if (healthToReduce < 1) {
            healthToReduce = 1;
        }

        healthToReduce = Mathf.Min(losingSwarm.GetCurrentBoidCount(), healthToReduce);

        //in order to make the tutorial faster and not so souldier wasting
        if (TutorialController.Instance.CurrentTutorialStep == TutorialController.TutorialStep.Intro && losingSwarm.IsPlayerSwarm()) {
            healthToReduce = (losingSwarm.BoidCount>1) ? 1 : 0;
        }

		winningSwarm.ParentGroup.CurrentSwarmEnergy.UseFight();
		losingSwarm.ParentGroup.CurrentSwarmEnergy.UseFight();

        List<Boid> boidsToMove = new List<Boid>();

        if (losingSwarm.GetBoids() != null) {
            // Only boids still visible for the loser's strength are handed to the winner as moving
            // boids.
            int visibleBoids = Mathf.Min(losingSwarm.GetBoids().Count, Balancing.Instance.VisibleStartBoids[losingSwarm.GetSwarmStrength()]);
            boidsToMove = winningSwarm.AddBoidsAfterFight(healthToReduce, losingSwarm.GetBoids(), visibleBoids);
        }

        // Mission progress and damage events are raised only on the client that owns the player
        // swarm involved.
        if (winningSwarm.IsPlayerSwarm() && PhotonNetwork.player.Equals(winningSwarm.photonView.owner)) {
            
            MissionController.Instance.CheckMission(MissionType.Kill, MissionTarget.Soldier, healthToReduce);

            if (OnSwarmDealDamage != null) {
                OnSwarmDealDamage.Invoke(winningSwarm, losingSwarm, healthToReduce);
            }
        }

        if (losingSwarm.IsPlayerSwarm() && PhotonNetwork.player.Equals(losingSwarm.photonView.owner)) {
            if (OnSwarmReceiveDamage != null) {
                OnSwarmReceiveDamage.Invoke(losingSwarm, winningSwarm, healthToReduce);
            }
        }
        
        losingSwarm.RemoveBoidsFromList(boidsToMove);
        losingSwarm.ReduceBoidCount(healthToReduce);

        if (losingSwarm.GetCurrentBoidCount() > 0) {
            losingSwarm.StartFight(true);
        }

        // In the tutorial intro and split steps the player's loss is refunded and taken back from
        // the winner.
        if (losingSwarm.IsPlayerSwarm()) {
            if (TutorialController.Instance.CurrentTutorialStep == TutorialController.TutorialStep.Intro ||
                TutorialController.Instance.CurrentTutorialStep == TutorialController.TutorialStep.Split) {
                losingSwarm.AddBoids(healthToReduce);
                winningSwarm.RemoveBoids(healthToReduce);
            }
        }

        // Both groups recount without broadcasting a package.
        winningSwarm.ParentGroup.UpdateGroup(NetworkSwarmGroup.RequestType.Update, false);
        losingSwarm.ParentGroup.UpdateGroup(NetworkSwarmGroup.RequestType.Update, false);

        // Records the winning group before deactivation, so RequestDeactivateSwarm can name it
        // when the last swarm of the losing group is gone.
        if (losingSwarm.GetCurrentBoidCount() <= 0) {
            SwarmsController.Instance.LastWinningSwarmGroup = winningSwarm.GetGroupId();
            losingSwarm.StopAndDeactivateSwarm();
        }
    }

    public void SendMergeSwarms(int swarmID1, int swarmID2) {
        networkSwarmGroup.SendMergeSwarms(groupID, swarmID1, swarmID2);
    }

    /// <summary>
    /// Finds both swarms in this group; when both exist the second's boids move into the first, the
    /// second is deactivated and the first heads to its destination. The recount runs either way.
    /// </summary>
    public void RequestMergeSwarms(int id, int swarmID1, int swarmID2) {
        if (id != groupID) {
            return;
        }

        SwarmController swarmToMerge1 = null;
        SwarmController swarmToMerge2 = null;

        for (int i = 0; i < swarms.Count; i++) {
            if (swarms[i].GetSwarmId() == swarmID1) {
                swarmToMerge1 = swarms[i];
            }

            if (swarms[i].GetSwarmId() == swarmID2) {
                swarmToMerge2 = swarms[i];
            }
        }

        if (swarmToMerge1 != null && swarmToMerge2 != null) {
            swarmToMerge1.AddBoidsAfterMerge(swarmToMerge2.BoidCount, swarmToMerge2.GetBoids());
            swarmToMerge2.StopAndDeactivateSwarm();
            swarmToMerge1.ChangeState(SwarmController.SwarmState.MoveDestination);
        }

        UpdateGroupBoidCount();
    }

    /// <summary>
    /// Forwards to this group's own listeners.
    /// </summary>
    public void HandleBorderCollision(Vector3 borderNormal)
    {
        if (OnBorderCollisionDetected != null)
            OnBorderCollisionDetected.Invoke(borderNormal);
    }

    public void HandleRangeAttackZoneEntered()
    {
        if (OnEnteredRangeAttackZone != null)
            OnEnteredRangeAttackZone.Invoke();
    }

    public AiVision AiVision {
        get {
            return aiVision;
        }
        set {
            aiVision = value;
        }
    }

    /// <summary>
    /// Sets the difficulty level to the AiVision. Note that there is no public constructor or NewInstance method available, so we need to take the predefined instances.
    /// </summary>
    private void SetBotDifficulty()
    {
        foreach (BotDifficulty instance in Balancing.Instance.BotDifficulties)
        {
            if (AiStrength == instance.Strength)
            {
                if (AiVision != null)
                {
                    AiVision.BotDifficulty = instance.Clone();
                }
                break;
            }
        }
    }

    [ContextMenu("Set AiDriven")]
    public void BecomeAiDriven()
    {
        if (!PhotonNetwork.isMasterClient)
        {
            return;
        }

        //only this time we need to set the bot difficulty, as we did not receive a instantiate call, as we are the one who should launch the ai
        SetBotDifficulty();
        SetIsOfflinePlayer();

        isPlayerGroup = false;
        SetupSwarmForAi(true);
    }

    /// <summary>
    /// Sets up the AiVision If necessary and enables it.
    /// </summary>
    private void SetupSwarmForAi(bool isOfflinePlayerOverride = false)
    {
        
        if (!IsSetUpForAi())
        {
            SwarmGroupAIController groupAiController = UnitCreator.Instance.PrepareSwarnGroupForBotAi(this);
            groupAiController.ManualInit(this, isOfflinePlayerOverride);
        }
        
        if (AiVision != null)
        {
            AiVision.EnableAi();
        }
    }

	/// <summary>
	/// Updates or adds the flag in the local table, then pushes the whole table with
	/// SetCustomProperties so other clients receive it.
	/// </summary>
	public void SetIsOfflinePlayer()
	{
		if (PhotonNetwork.player.customProperties.ContainsKey("IsOfflinePlayer"))
		{
			PhotonNetwork.player.customProperties["IsOfflinePlayer"] = true;
		}
		else
		{
			PhotonNetwork.player.customProperties.Add("IsOfflinePlayer", true);
		}
		PhotonNetwork.player.SetCustomProperties(PhotonNetwork.player.customProperties);
	}

	/// <summary>
	/// Reads the local player's flag; a missing key counts as false.
	/// </summary>
	public bool IsOfflinePlayer()
	{
		object isOfflinePlayer;
		PhotonNetwork.player.customProperties.TryGetValue("IsOfflinePlayer", out isOfflinePlayer);
		if (isOfflinePlayer != null)
		{
			return (bool)isOfflinePlayer;
		}
		return false;
	}

    /// <summary>
    /// use this custom method to set the name in the editor hierarchy.
    /// </summary>
    /// <param name="nameOfPlayer"></param>
    /// <param name="offlinePlayer"></param>
    public void SetGoPlayerName(string nameOfPlayer, bool offlinePlayer)
    {
        var name = "Player(" + groupID + ") " + "'" + nameOfPlayer + "'";
        if (offlinePlayer)
        {
            name += " - Offline";
        }
        if (!isPlayerGroup)
        {
            name += " [" + AiStrength + " Bot]";
        }
        else
        {
            name += " [Human]";
        }

        this.name = name;
    }

    /// <summary>
    /// All three of AiVision, the AI controller and the bot AI object must be set.
    /// </summary>
    public bool IsSetUpForAi()
    {
        if (this.AiVision == null)
        {
            return false;
        }
        if (swarmGroupAiController == null)
        {
            return false;
        }
        if (this.botAi == null)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Assigns the two references IsSetUpForAi and CopyBotPlayerName depend on.
    /// </summary>
    public void SetBotAiReferences(GameObject botAiGo, SwarmGroupAIController aiController)
    {
        botAi = botAiGo;
        swarmGroupAiController = aiController;
    }

    /// <summary>
    /// calculates the difference in percent between two values
    /// </summary>
    /// <returns>positive integer if the new boid count is higher, negative when smaller</returns>
    private float CalcBoidCountDiff(int oldBoidCount, int newBoidCount)
    {
        if (oldBoidCount <= 0)
        {
            return newBoidCount;
        }

        return 100 * newBoidCount / oldBoidCount - 100;
    }

    /// <summary>
    /// Sends the percent change to the bot's behaviour tree; a change of 0 counts as a won fight.
    /// </summary>
    public void ReportSwarmFightResult(SwarmController swarm, int oldBoidCount, int newBoidCount)
    {
        if (this.AiVision != null && this.AiVision.MainAiBehaviorTree != null)
        {
            int winLossDiff = Mathf.RoundToInt(CalcBoidCountDiff(oldBoidCount, newBoidCount));
            string eventKey = winLossDiff < 0 ? "OnLostSwarmFight" : "OnWonSwarmFight";
            this.AiVision.MainAiBehaviorTree.SendEvent<object>(eventKey, winLossDiff);
        }
    }

    /// <summary>
    /// Reacts only when exactly one of the two colliding swarms belongs to this group, passing the
    /// other group's swarm to the behaviour tree.
    /// </summary>
    private void HandleOnArmyCollision(SwarmController swarm1, SwarmController swarm2, Vector3 origin)
    {
        if (swarm1.GetGroupId() == groupID && swarm2.GetGroupId() != groupID) 
        {
            if (this.AiVision != null && this.AiVision.MainAiBehaviorTree != null)
            {
                this.AiVision.MainAiBehaviorTree.SendEvent<object>("OnSwarmCollision", swarm2);
            }
        }
        else if (swarm2.GetGroupId() == groupID && swarm1.GetGroupId() != groupID) 
        {
            if (this.AiVision != null && this.AiVision.MainAiBehaviorTree != null)
            {
                this.AiVision.MainAiBehaviorTree.SendEvent<object>("OnSwarmCollision", swarm1);
            }
        }
    }

    /// <summary>
    /// Bundles the values StartFireRangeAttack passes to CreateRangeAttackTargetZone.
    /// </summary>
    public struct RangeAttackInfo{
        public int DamageVitality;
        public int DamageEnergy;
        public float ImpactRadius;
        public float TimeTillImpact;
    }

    /// <summary>
    /// Delegate types for the events above; parameter names show what each listener receives.
    /// </summary>
    public delegate void OnEnteredRangeAttackZoneHandler();
    public delegate void OnBorderCollisionDetectedHandler(Vector3 borderNormal);
    public delegate void OnFocusOnDeathPositionHandler(bool focusOn);

    public delegate void OnGroupSplitStartedHander(int groupId);
    public delegate void OnHeroAbilityUsedHandler(Enums.EffectType ability, int groupID, bool isMine, bool isPlayerGroup);
    public delegate void OnHeroRangeAttackAbortedHandler(int groupID, bool isMine, bool isPlayerGroup);
    public delegate void OnHeroRangeAttackFiredHandler(Vector3 origin, int groupID, bool isMine, bool isPlayerGroup);
    public delegate void OnHeroRangeAttackInitializedHandler(Vector3 origin, bool isMine, bool isPlayerGroup);
    public delegate void OnHeroSkillUsedHandler(Hero hero, Vector3 origin);
    public delegate void OnNewSwarmGroupMoveOrderHandler(int ownerId, Vector3 targetPoint);
    public delegate void OnPlayerKilledHandler(int victimId, int killerId, bool victimWasPlayer);
    public delegate void OnSwarmGroupStrengthChangedHandler(int newGroupStrength);
    public delegate void OnPlayerSwarmGroupSizeChangedHandler(int playerId, int newAmount, Color color);
    public delegate void OnPowerUpAddedHandler(TempBuff buff);
    public delegate void OnPowerUpRemovedHandler(BuffEffect.BuffEffectType buffEffect);
    public delegate void OnRangeAttackAbortedHandler(int groupID, bool isMine, bool isPlayerGroup);
    public delegate void OnRangeAttackFiredHandler(Vector3 origin, int grouID, bool isMine, bool isPlayerGroup);
    public delegate void OnRangeAttackInitializedHandler(int swarmID, bool isMine, bool isPlayerGroup);
    public delegate void OnShowHideGroupHandler(int groupID, bool isMine, bool isPlayerGroup, bool isHidden);
    public delegate void OnSwarmCenterUpdatedHandler(int groupId, Vector3 swarmCenterPosition);
    public delegate void OnGroupSlitEndedHandler(int groupId);
    public delegate void OnSwarmDealDamageHandler(SwarmController swarm, SwarmController otherSwarm, int dmg);
    public delegate void OnSwarmDestoyHandler(SwarmController swarmController);
    public delegate void OnSwarmDestroyWithIDHandler(int swarmID);
    public delegate void OnSwarmGroupSizeChangedHandler(int oldAmount, int newAmount);
    public delegate void OnSwarmReceiveDamageHandler(SwarmController swarm, SwarmController otherSwarm, int dmg);
    public delegate void OnZoomInCameraRangeAttackHandler();
    public delegate void OnZoomOutCameraForRangeAttackHandler(bool isHeroRangeAttack);
}
