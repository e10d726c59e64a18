/*
 * Runs one networked army swarm. A large integer boid count is shown by a smaller set of pooled
 * boids that follow the swarm center. FixedUpdate moves the center each step through SetPosition,
 * and Update blends the transform between the last two fixed-step positions. Most ways of adding,
 * removing, merging, fighting or receiving a network package end by assigning BoidCount. That
 * setter refreshes the strength UI, the catapult boids, the formation scale and the parent group's
 * total. The whole-swarm collider decides whether boids are parented, animated and moved under
 * this transform or parked inactive under the parent group, and static events report spawns,
 * splits, hiding, strength changes and destruction.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using ExitGames.Client.Photon;
using Valkyrie;

/// <summary>
/// Photon.MonoBehaviour supplies photonView, which is used here for ownership checks, the swarm ID
/// and state serialization.
/// </summary>
[System.Serializable]
public class SwarmController : Photon.MonoBehaviour
{
	/// <summary>
	/// Visible ordinary soldiers. Its size follows GetVisibleBoidCountOfGivenBoidCount(BoidCount),
	/// not BoidCount itself. Removal paths take boids from the front of this list.
	/// </summary>
	[SerializeField]
	private List<Boid> boids = new List<Boid>();
	/// <summary>
	/// Catapult boids, kept at Balancing.SpecialBoids[strength] entries by CheckSpecialBoids
	/// whenever BoidCount is assigned.
	/// </summary>
	private List<Boid> specialBoids = new List<Boid>();
	/// <summary>
	/// Union of boids, specialBoids and, when HasHero, the group's hero. It is rebuilt by
	/// UpdateCompleteBoidList and drives the animation, movement, parenting and position-check
	/// loops, so edits to boids or specialBoids only reach those loops after a rebuild.
	/// </summary>
	private List<Boid> completeBoidList = new List<Boid>();

	/// <summary>
	/// Child object rotated by the lerp in FixedUpdate. Its SwarmCenter component is rescaled to
	/// the strength radius by MoveBoidsIntoFormation.
	/// </summary>
	public GameObject SwarmCenter;

	private Enums.ArmyFormation currentSwarmFormation;

	/// <summary>
	/// InitSwarm appends SwarmCenter here. GetSwarmCenter reads it with a 1-based group ID.
	/// </summary>
	public List<GameObject> SwarmCenterList;
	private SwarmCenter swarmCenterScript;

	[SerializeField]
	private IngameGameFeedback ingameGameFeedback;

	// StayAwayFromThisSwarms

	public List<SwarmController> StayAwayFromThisSwarms = new List<SwarmController>();

	// Delegates

	public delegate void OnSwarmCenterArrivedHandler(int swarmID);

	public static event OnSwarmCenterArrivedHandler OnSwarmCenterArrived;

	//**********************************************************************

	public delegate void OnSwarmIsSpawnedHandler();

	/// <summary>
	/// Raised from ActivateSwarm only for a control swarm whose Photon owner is the local player.
	/// </summary>
	public static event OnSwarmIsSpawnedHandler OnSwarmIsSpawned;

	//**********************************************************************

	public delegate void OnSwarmRotateHandler(int swarmID, int groupId, Vector3 swarmRotation);

	public static event OnSwarmRotateHandler OnSwarmRotate;

	//**********************************************************************

	public delegate void OnSwarmSplittedHandler(SwarmController swarm);

	/// <summary>
	/// Raised by SplitSwarm after the new half has been handed to the parent group.
	/// </summary>
	public static event OnSwarmSplittedHandler OnSwarmSplit;

	//**********************************************************************

	public delegate void OnPlayerSwarmBoidCountChangedHandler(SwarmController swarm);

	/// <summary>
	/// Raised by the BoidCount setter only for a control swarm owned by the local Photon player.
	/// </summary>
	public static event OnPlayerSwarmBoidCountChangedHandler OnPlayerSwarmBoidCountChanged;

	//**********************************************************************

	public delegate void OnSwarmCreatedHandler(SwarmController swarm, UnitValues unitValues);

	/// <summary>
	/// Raised from OnPhotonInstantiate with the decoded spawn data, after its SwarmID has been
	/// replaced by the Photon view ID.
	/// </summary>
	public static event OnSwarmCreatedHandler OnSwarmCreated;

	//**********************************************************************

	public delegate void OnShowHideSwarmHandler(SwarmController swarm, bool isHidden);

	/// <summary>
	/// The flag is true when raised from HideSwarm and false when raised from ShowSwarm.
	/// </summary>
	public static event OnShowHideSwarmHandler OnShowHideSwarm;

	public delegate void OnSwarmBecameHiddenByTreesHandler(int swarmOwnerId, Vector3 origin);

	/// <summary>
	/// Raised by AddHideInThisTree only when a tree ID is added for the first time, so it fires
	/// once per tree entered rather than on repeat calls.
	/// </summary>
	public static event OnSwarmBecameHiddenByTreesHandler OnSwarmBecameHiddenByTrees;

	public delegate void OnSwarmExitHiddenByTreesHandler(int swarmOwnerId, Vector3 origin);

	/// <summary>
	/// Raised by ShowSwarmAfterHiddenInTrees with photonView.ownerId, while the entry event above
	/// passes groupID.
	/// </summary>
	public static event OnSwarmExitHiddenByTreesHandler OnSwarmExitHiddenByTrees;

	public delegate void OnSwarmPickedUpMercenariesHandler(int swarmOwnerId, Vector3 origin);

	/// <summary>
	/// Raised at the end of each call to the three-argument AddBoidsFromMercenary overload.
	/// </summary>
	public static event OnSwarmPickedUpMercenariesHandler OnSwarmPickedUpMercenaries;

	//**********************************************************************

	public delegate void OnWholeSwarmGroupStoppedHandler(int ownerId);

	/// <summary>
	/// Raised in SetPosition when this swarm reaches its center target while being its group's only
	/// swarm.
	/// </summary>
	public static event OnWholeSwarmGroupStoppedHandler OnWholeSwarmGroupStopped;

	public delegate void OnSlowDownSwarmHandler(SwarmController swarm, bool slowDown);

	/// <summary>
	/// The flag is true when a slowdown window opens and false once SetPosition sees that the
	/// window has expired.
	/// </summary>
	public static event OnSlowDownSwarmHandler OnSlowDown;

	public delegate void OnInvincibleSwarmHandler(SwarmController swarm, bool isInvicible);

	/// <summary>
	/// Fired only on transitions between Normal and Invincible in the CurrentSubSwarmState setter.
	/// </summary>
	public static event OnInvincibleSwarmHandler OnInvincibleSwarm;

	//**********************************************************************

	public delegate void OnSwarmDestroyedHandler(int swarmId, Vector3 origin);

	/// <summary>
	/// Raised by DeactivateSwarm with the swarm ID and the last simulated position.
	/// </summary>
	public static event OnSwarmDestroyedHandler OnSwarmDestroyed;

	//**********************************************************************

	public delegate void OnSwarmStrengthChangedHandler(int ownerId, bool increased, int newStrength);

	/// <summary>
	/// Raised on every BoidCount assignment, even when the strength is unchanged. In that case the
	/// increased flag is false.
	/// </summary>
	public static event OnSwarmStrengthChangedHandler OnSwarmStrengthChanged;

	//**********************************************************************

	public SwarmStrength SwarmStrength;
	/// <summary>
	/// Ground marker under the swarm. It is tinted, rotated, resized and faded along with the
	/// boids.
	/// </summary>
	public SwarmBottom SwarmBottom;

	/// <summary>
	/// Per-swarm multipliers. Speed is treated as a percentage in SetPosition (divided by 100).
	/// Attack, Defense and Speed are rebuilt from the group's upgrades times the circle formation
	/// bonuses.
	/// </summary>
	public ArmyUpgradeEffect SwarmUpgrades;

	/// <summary>
	/// Heading of movement. SetPosition normalizes a copy before use, so values received from the
	/// network with another length do not change speed.
	/// </summary>
	public Vector3 SwarmDirection;

	/// <summary>
	/// While true, SetPosition leaves the position where it is and SwarmSpeedPerSecond reports
	/// zero.
	/// </summary>
	public bool SwarmAtTarget;

	/// <summary>
	/// Gate for MoveToPoint, MoveToCenter and the movement step in SetPosition. ActivateSwarm sets
	/// it; it is cleared on deactivation and at round end.
	/// </summary>
	public bool CanMoveSwarm;

	public SwarmGroupController ParentGroup;

	/// <summary>
	/// Mirrors the whole-swarm collider's visibility. It decides whether boids are moved, animated
	/// and parented under this transform.
	/// </summary>
	public bool IsVisible;

	public bool HasHero { get; set; }

	public SwarmState CurrentSwarmState
	{
		get { return currentSwarmState; }
		set 
		{
			currentSwarmState = value;
		}
	}

	/// <summary>
	/// Alpha last applied by either fade callback, so a new tween starts from wherever the previous
	/// one stopped.
	/// </summary>
	private float currentAlpha = 1f;

	[SerializeField]
	private SwarmState currentSwarmState;

	[SerializeField]
	private SubSwarmState currentSubSwarmState;
	public SubSwarmState CurrentSubSwarmState
	{
		get { return currentSubSwarmState; }
		set 
		{
			// The event fires before the field is assigned, so listeners that read
			// CurrentSubSwarmState still see the old value.
			if (currentSubSwarmState == SubSwarmState.Normal && value == SubSwarmState.Invincible
				&& OnInvincibleSwarm != null)
			{
				OnInvincibleSwarm(this, true);
			}
			if (currentSubSwarmState == SubSwarmState.Invincible && value == SubSwarmState.Normal
				&& OnInvincibleSwarm != null)
			{
				OnInvincibleSwarm(this, false);
			}

			currentSubSwarmState = value;
			// Every assignment is forwarded to SwarmBottom, including assignments of an unchanged
			// value.
			SwarmBottom.SetSubSwarmState(currentSubSwarmState);
		}
	}

	public int BoidCount
	{
		get { return boidCount; }
		set
		{
			// Strength is read before the field changes so the LevelUp and LevelDown checks and
			// strengthIncreased can compare old against new.
			int oldStrength = GetSwarmStrength();
			int oldBoidCount = boidCount;

			boidCount = value;
			// targetBoidCount is kept equal to boidCount here. SetPosition applies targetBoidCount
			// whenever the two differ, so writing only targetBoidCount defers the change to the
			// next fixed step.
			targetBoidCount = value;

			int newStrength = GetSwarmStrength();
			global::SwarmStrength.SwarmStrengthChangeType changeType = global::SwarmStrength.SwarmStrengthChangeType.None;

			swarmCounterText.SetCounterText(boidCount);

			// The progress bar covers one strength band. Mathf.Max keeps the index at zero for
			// strength 0. With MaxCollectableBoids of 30 and 60, a count of 45 at strength 1
			// starts at 30 and spans 30, so the bar shows 15 of 30. At strength 0 the band starts
			// at a fixed 10, so 20 boids show 10 of 20.
			int lowerStrengthLimit = Balancing.Instance.MaxCollectableBoids[Mathf.Max(0, newStrength - 1)];
			int upperStrengthLimit = Balancing.Instance.MaxCollectableBoids[newStrength];
			int boidsAtStrengthStart = newStrength == 0 ? 10 : lowerStrengthLimit;
			int boidsInStrength = newStrength == 0 ? upperStrengthLimit - 10 : upperStrengthLimit - lowerStrengthLimit;
			swarmBoidCount.SetBoidCount(boidCount - boidsAtStrengthStart, boidsInStrength);

			// Level-change visuals apply only to visible swarms that are not splitting. LevelDown
			// also needs a previous count above zero.
			if (IsVisible && currentSwarmState != SwarmState.Split)
			{
				if (oldStrength < newStrength)
					changeType = global::SwarmStrength.SwarmStrengthChangeType.LevelUp;
				if (oldBoidCount > 0 && oldStrength > newStrength)
					changeType = global::SwarmStrength.SwarmStrengthChangeType.LevelDown;
			}

			SwarmStrength.SetSwarmStrength(boidCount, oldBoidCount, changeType);

			if (isControlSwarm && photonView.ownerId == PhotonNetwork.player.ID && OnPlayerSwarmBoidCountChanged != null)
			{
				OnPlayerSwarmBoidCountChanged(this);
			}

			// The catapult count is matched to the new strength before the formation is rescaled.
			CheckSpecialBoids(newStrength);

			bool strengthIncreased = oldStrength < newStrength;
			if (OnSwarmStrengthChanged != null)
			{
				OnSwarmStrengthChanged(groupID, strengthIncreased, newStrength);
			}

			// MoveBoidsIntoFormation resizes the center collider and the bottom sprite to the
			// radius of the new strength. The parent group then re-sums its total.
			MoveBoidsIntoFormation();
			ParentGroup.UpdateGroupBoidCount();

			if (IsVisible)
			{
				// When the strength did not grow, boids now outside the possibly smaller radius
				// are snapped back in. The shrink effect plays only when the strength actually
				// dropped, boids remain and the swarm is not splitting.
				if (!strengthIncreased)
				{
					CheckVisibleBoidPositions();
					if (oldStrength != newStrength && boidCount > 0 && currentSwarmState != SwarmState.Split)
						swarmFx.SetArmyShrinkFx(newStrength);
				}
				else
				{
					swarmFx.SetArmyGrowFx();
				}
			}
		}
	}

	/// <summary>
	/// newSwarmSpeed is a distance per fixed step, so multiplying by 1/fixedDeltaTime gives units
	/// per second. For example, 0.2 per step at 0.02 s steps is 10 per second. The value comes from
	/// the last movement step.
	/// </summary>
	public float SwarmSpeedPerSecond
	{
		get
		{
			if (SwarmAtTarget)
				return 0f;

			return newSwarmSpeed * (1f / Time.fixedDeltaTime);
		}
	}

	/// <summary>
	/// Seconds of invincibility left. FixedUpdate counts it down and resets the sub-state to Normal
	/// when it reaches zero.
	/// </summary>
	private float invincibleTimer;

	// Effects

	[SerializeField]
	private ParticleSystem RunningFx;

	[SerializeField]
	private SwarmFX swarmFx;

	// Text

	[SerializeField]
	private SetSwarmPlayerName swarmPlayerNameText;

	[SerializeField]
	private SwarmEnergyText swarmEnergyText;

	[SerializeField]
	private SwarmCounterText swarmCounterText;

	[SerializeField]
	private SwarmBoidCount swarmBoidCount;

	[SerializeField]
	private SwarmDamageText swarmDamageText;

	[SerializeField]
	private SwarmStateText swarmStateText;

	// Swarm state

	[SerializeField]
	private GameObject swarmUI;
	[SerializeField]
	private GameObject boidsParent;

	/// <summary>
	/// Marker placed at each new destination. SwitchRangeAttack hides its renderer when it toggles
	/// the attack off.
	/// </summary>
	private GameObject swarmTarget;

	private int boidCount;
	private int swarmID; 
	private int groupID;

	/// <summary>
	/// Pending count that SetPosition applies through the BoidCount setter on the next fixed step
	/// if it differs.
	/// </summary>
	[SerializeField]
	private int targetBoidCount;

	// Arrays, Lists

	private List<int> boidPositionXList;
	private List<int> boidPositionZList;

	// SwarmController-specific fields

	private bool isControlSwarm;

	/// <summary>
	/// Distance covered in the last fixed step after all speed factors have been applied.
	/// </summary>
	private float newSwarmSpeed;
	private Vector3 newSwarmTargetPosition;

	private Vector3 currentSwarmPosition; 

	private Vector3 speedUpTargetPosition;

	private Vector3 speedUpStartPosition;

	/// <summary>
	/// While Time.time is before slowDownStartTime + slowDownTime, SetPosition divides speed by
	/// slowDownFactor. isSlowedDown makes the end-of-slowdown event fire once.
	/// </summary>
	private bool isSlowedDown;
	private float slowDownFactor;
	private float slowDownStartTime;
	private float slowDownTime;

	/// <summary>
	/// Rotation lerp state for SwarmCenter. SetRotation fills it in and FixedUpdate consumes it
	/// until the angle is within half a degree.
	/// </summary>
	private bool isRotationActive;
	private Quaternion targetQuaternion;
	private float targetQuaternionSpeed;

	private bool moveHost;

	/// <summary>
	/// True during the burst after a split. Move tasks wait for it to clear before taking a new
	/// target.
	/// </summary>
	private bool speedUp;

	/// <summary>
	/// Remaining and total burst time. Their difference gives the elapsed part that samples
	/// SplitSpeedUpBehaviour.
	/// </summary>
	private float speedUpTime;
	private float speedUpTimeMax;

	/// <summary>
	/// True when this swarm was created as the second half of a split (UnitValues.SwarmState == 1).
	/// Such a swarm adopts boids from the group pool instead of building new ones.
	/// </summary>
	private bool isSwarmInSplitState;

	[SerializeField]
	private CanvasGroup uiCanvasGroup;

	/// <summary>
	/// Map bounds centered on the origin, half the environment dimension on each side. For example,
	/// a width of 200 gives -100 to 100.
	/// </summary>
	private Vector2 movementLimitX;
	private Vector2 movementLimitZ;

	/// <summary>
	/// Set while heading to a group-center tap. SetPosition stops the swarm within 0.5 units of
	/// moveSwarmToCenterPosition.
	/// </summary>
	private bool moveSwarmToCenter;
	private Vector3 moveSwarmToCenterPosition;

	/// <summary>
	/// IDs of the tree areas currently overlapping the swarm. Its count decides hiding and forest
	/// slowdown.
	/// </summary>
	private List<int> hideInThisTrees;

	[SerializeField]
	private bool isHidden;
	public bool IsHiddenInTrees
	{
		get { return isHidden; }
		private set { isHidden = value; }
	}

	[SerializeField]
	private GameObject ui;

	[SerializeField]
	private WholeSwarmCollider wholeSwarmCollider;

	// Misc

	private Color tempColor;

	public float IdleSpeed = 0.01f;
	public float IdleMultSeparation = 0.5f;
	public float IdleMultCohesion = 0.01f;
	public float IdleMultAlignment = 0.125f;

	public float Neighborhood = 5f;

	public float MinDistanceToNeighbor = 2.5f;
	public float BoidTargetingFactor = 1.0f;

	public float BoidInitBoundary = 3f;

	private float minSwarmXPos = 1000f;
	private float maxSwarmXPos = -1000f;
	private float minSwarmZPos = 1000f;
	private float maxSwarmZPos = -1000f;
	private SwarmAnimation currentSwarmAnimation;

	/// <summary>
	/// When true, positions received in OnPhotonSerializeView overwrite currentPosition directly.
	/// </summary>
	private bool sync;
	/// <summary>
	/// Positions at the previous and current fixed step, blended in Update for a smooth transform.
	/// </summary>
	private Vector3 lastPosition;
	private Vector3 currentPosition;

	/// <summary>
	/// Last position received from the network, or the local position at the last EnableSync call.
	/// </summary>
	private Vector3 correctPlayerPos = Vector3.zero;

	private bool checkVisibility = true;

	/// <summary>
	/// Scratch vectors reused by the add-boid paths. Each loop iteration overwrites them.
	/// </summary>
	private Vector3 newBoidPosition = Vector3.zero;
	private Vector3 newBoidLocalPosition = Vector3.zero;

	private Transform myTransform;

	/// <summary>
	/// Countdown that spreads transform writes of invisible swarms across fixed steps, offset per
	/// group.
	/// </summary>
	private int updatePositionIn;

	/// <summary>
	/// Resets per-activation state. Sync follows whether a parent group is already assigned, and
	/// InitSwarm later turns it on in either case.
	/// </summary>
	void OnEnable()
	{
		myTransform = transform;
		hideInThisTrees = new List<int>();
		CurrentSwarmState = SwarmState.Normal;
		SwarmUpgrades = new ArmyUpgradeEffect(true);

		swarmUI.SetActive(false);
		wholeSwarmCollider.CurrentSwarmController = this;

		EnableSync(ParentGroup != null);

		completeBoidList = new List<Boid>();

		if (StayAwayFromThisSwarms != null)
			StayAwayFromThisSwarms.Clear();
	}

	/// <summary>
	/// Stops position sync and any pending reveal from the tree-hiding Invoke.
	/// </summary>
	void OnDisable()
	{
		EnableSync(false);
		CancelInvoke("ShowSwarmAfterHiddenInTrees");
	}

	/// <summary>
	/// Returns soldiers to the pool, reparents catapults to the group and cancels a pending tree
	/// reveal.
	/// </summary>
	void OnDestroy()
	{
		DeactivateBoids();
		DeactivateSpecialBoids();
		CancelInvoke("ShowSwarmAfterHiddenInTrees");
	}

	/// <summary>
	/// The order matters. ParentGroup is resolved before any boid is built, because boids are
	/// parented to it and the hero and pooled halves come from it. The complete list is rebuilt
	/// before BoidCount so the setter's effects reach the new boids. BoidCount is assigned before
	/// isControlSwarm, so the setter still sees the flag's previous value.
	/// </summary>
	public void InitSwarm(UnitValues unitValues, GameObject sTarget, bool isActive)
	{
		isSwarmInSplitState = unitValues.SwarmState == 1;
		moveSwarmToCenter = false;

		CurrentSwarmState = SwarmState.Normal;
		CurrentSubSwarmState = SubSwarmState.Normal;
		currentSwarmFormation = (Enums.ArmyFormation)unitValues.Formation;

		// Spawn data stores a 2D position. It is lifted into 3D and applied to both the simulated
		// position and the transform.
		currentPosition = Helpers.Vector2ToVector3(unitValues.SpawnPosition);
		myTransform = transform;
		myTransform.position = currentPosition;

		ParentGroup = transform.parent.GetComponent<SwarmGroupController>();

		boids = new List<Boid>();
		specialBoids = new List<Boid>();

		// Switch between spawn selection and ingame

		if (!isSwarmInSplitState)
		{
			InitHeroAndBoids(unitValues.BoidCount);

			CancelInvoke("ShowSwarmAfterHiddenInTrees");

			hideInThisTrees.Clear();
			IsHiddenInTrees = false;
		}
		else
		{
			SwarmAtTarget = false;

			List<Boid> newBoids = ParentGroup.GetGroupPoolBoids(unitValues.SwarmID);

			if (newBoids != null)
			{
				// Each adopted boid leaves pool bookkeeping, is reactivated and is pointed at this
				// swarm before it joins the visible list.
				for (int i = 0; i < newBoids.Count; i++)
				{
					newBoids[i].IsCurrentlyInBoidPool = false;
					newBoids[i].gameObject.SetActive(true);
					newBoids[i].SetParentSwarm(this);
					boids.Add(newBoids[i]);
				}
			}

			ParentGroup.RemoveBoidsFromGroupPool(unitValues.SwarmID);
		}
			
		UpdateCompleteBoidList();

		BoidCount = unitValues.BoidCount;

		// The pool can hold more boids than this half's count calls for, so trimming sheds the
		// surplus. CheckVisibleBoidCount without arguments only removes.
		if (isSwarmInSplitState)
			CheckVisibleBoidCount();

		// A fresh swarm idles. A split half starts moving in the direction carried by the spawn
		// data.
		if (!isSwarmInSplitState)
			SetAnimationToBoids(SwarmAnimation.Idle, SwarmDirection);
		else
			SetAnimationToBoids(SwarmAnimation.Move, Helpers.Vector2ToVector3(unitValues.SwarmDirection));

		isControlSwarm = unitValues.PlayerType == 1;

		swarmTarget = sTarget;

		swarmEnergyText.SetEnergy(ParentGroup.CurrentSwarmEnergy.CurrentEnergy);
		swarmEnergyText.SetEnergyText(ParentGroup.CurrentSwarmEnergy.CurrentEnergy, ParentGroup.CurrentSwarmEnergy.EnergyMax);

        // Tutorial steps 0 and 2 use localized labels. Otherwise the label is the owner's Photon
        // name or the AI bot's name, with a marker added in debug builds.
        if (isControlSwarm)
        {
            if (TutorialController.Instance.CurrentTutorialStep == 0 || TutorialController.Instance.CurrentTutorialStep == 2)
            {
                swarmPlayerNameText.SetPlayerName(global::I2.Loc.ScriptLocalization.Get("Tutorial.Army"));
            }
            else
            {
                swarmPlayerNameText.SetPlayerName(ParentGroup.photonView.owner.name);
            }
        }
        else
        {
            if (TutorialController.Instance.CurrentTutorialStep == 0)
            {
                swarmPlayerNameText.SetPlayerName(global::I2.Loc.ScriptLocalization.Get("Tutorial.EnemyArmy"));
            }
            else if (TutorialController.Instance.CurrentTutorialStep == 2)
            {
                // Only the first space-separated word of the localized string is shown.
                swarmPlayerNameText.SetPlayerName(global::I2.Loc.ScriptLocalization.Get("Tutorial.Hunir").Split(' ')[0]);
            }
            else
            {
                string botName = ParentGroup.GetComponent<SwarmGroupAIController>().BotPlayer;
                if(Debug.isDebugBuild)
                    botName += " [AI]";
                swarmPlayerNameText.SetPlayerName(botName);
            }
        }

		// Add Swarm Center

		swarmCenterScript = SwarmCenter.GetComponent<SwarmCenter>();
		swarmCenterScript.SetGroupID(1);

		SwarmCenterList.Add(SwarmCenter);

		ShowSwarmUI(true);

		// ActivateSwarm stores the parent's position, not the spawn position, in
		// currentSwarmPosition. It ends by forcing ChangeVisible(false), so boids start parked
		// until FixedUpdate's collider check reports the swarm as visible.
		ActivateSwarm(transform.parent.position, Helpers.Vector2ToVector3(unitValues.SwarmDirection));

		// The X limits come from the environment's x dimension and the Z limits from its y
		// dimension.
		float envDimension = EnvironmentController.Instance.GetEnvironmentDimension().x;

		movementLimitX = new Vector2(-envDimension / 2, envDimension / 2);

		envDimension = EnvironmentController.Instance.GetEnvironmentDimension().y;

		movementLimitZ = new Vector2(-envDimension / 2, envDimension / 2);

		// Fades the swarm in over 0.75 s under the tween ID fadeIn. StopAndDeactivateSwarm kills
		// that ID.
		DOTween.To(new DG.Tweening.Core.DOSetter<float>(FadeAlphaIn), 0f, 1f, 0.75f).SetId("fadeIn").SetEase(Ease.OutQuint);

		EnableSync(true);
	}

	public int GetSwarmId()
	{
		return swarmID;
	}

	public int GetGroupId()
	{
		return groupID;
	}

	public Vector3 GetSwarmDirection()
	{
		return SwarmDirection;
	}

	/// <summary>
	/// Only the simulated position changes. The transform catches up through Update or the
	/// staggered write in FixedUpdate.
	/// </summary>
	public void SetPosition(Vector3 newPosition)
	{
		currentPosition = newPosition;
	}

	//Add boids after mercenary win
	public void AddBoidsFromMercenary(Mercenary mercenary)
	{
		List<Vector3> mercenaryBoidPositions = mercenary.DisableMercenaryAndReturnPositions();
		for (int i = 0; i < mercenaryBoidPositions.Count; i++)
		{
			AddBoidsFromMercenary(1, mercenaryBoidPositions[i], false);
		}
		ParentGroup.UpdateGroupBoidCount();
	}

	//Add boids after mercenary goes to captostrophe-attack
	public void AddBoidsFromMercenary(int boidCountToAdd, Vector3 mercenaryPosition, bool getRandomPositionsFromMercenaryCampCenter)
	{
		// Target total with the added amount capped at MaxBoidAmount. For example, with a cap of
		// 500, a count of 495 and 10 to add, the target is 5 + 495 = 500.
		int tempBoidCount = GetTempBoidCountToAdd(boidCountToAdd) + BoidCount;

		//Mercenaries spawned from special mercenary spawners may have a position different to the camp center
		if (getRandomPositionsFromMercenaryCampCenter)
		{
			int additionalCountOfBoidsNotMoveTogether = GetVisibleBoidCountOfGivenBoidCount(tempBoidCount) - boids.Count;

			for (int i = 0; i < additionalCountOfBoidsNotMoveTogether; i++)
			{
				newBoidLocalPosition = GetRandomBoidLocalPosition(tempBoidCount);

				newBoidPosition = mercenaryPosition + newBoidLocalPosition;
				AddVisibleBoid(tempBoidCount, newBoidPosition, newBoidLocalPosition);
			}
		}
		else
		{
			for (int i = 0; i < boidCountToAdd; i++)
			{
				newBoidLocalPosition = mercenaryPosition - currentPosition;
				newBoidPosition = mercenaryPosition;
				AddVisibleBoid(tempBoidCount, newBoidPosition, GetRandomBoidLocalPosition( tempBoidCount));
			}
		}

		// Only the master client commits the new count. In the tutorial, AI swarms keep their
		// previous count.
		if (PhotonNetwork.isMasterClient)
		{
			//Update Group only when swarmstrength changes, otherwise the gamesystem will tell the swarms the new count
			bool updateGroup = GetSwarmStrength(tempBoidCount) != GetSwarmStrength(BoidCount);
			if (!TutorialController.Instance.IsInTutorial || IsPlayerSwarm())
				BoidCount = tempBoidCount;
			if (updateGroup)
				ParentGroup.UpdateGroup(NetworkSwarmGroup.RequestType.Update);
		}

		// Score, mission and damage text go only to the owning client's control swarm. The group
		// update is not sent from here.
		if (IsMine() && IsPlayerSwarm())
			UpdateGroupAndCheckMission(boidCountToAdd, false, LeaderboardController.PointIncreaseSource.Mercenary);

		CheckVisibleBoidCount();

		if (OnSwarmPickedUpMercenaries != null)
			OnSwarmPickedUpMercenaries(groupID, GetSwarmPosition());
	}

	/// <summary>
	/// Caps the gain at MaxBoidAmount and adopts at most that many of the given boids as visible
	/// soldiers. The caller's list is then cleared.
	/// </summary>
	public void AddBoidsAfterMerge(int boidCountToAdd, List<Boid> boidsToAdd)
	{
		if (BoidCount + boidCountToAdd > Balancing.Instance.MaxBoidAmount)
			boidCountToAdd = Balancing.Instance.MaxBoidAmount - BoidCount;

		for (int i = 0; i < boidsToAdd.Count; i++)
		{
			if (i == boidCountToAdd)
				break;

			Boid boidToAdd = boidsToAdd[i];

			newBoidPosition = boidToAdd.transform.position;
			newBoidLocalPosition = boidToAdd.transform.position - currentPosition;

			boidToAdd.transform.parent = ParentGroup.transform;
			
			// Each adopted boid keeps its world position and gets a random slot sized for the
			// combined count, without an init delay.
			InitVisibleBoid(boidToAdd, BoidCount + boidCountToAdd, newBoidPosition, GetRandomBoidLocalPosition(BoidCount + boidCountToAdd), false);

			boidToAdd.SetAnimation(currentSwarmAnimation, SwarmDirection);
		}

		boidsToAdd.Clear();

		// The count is committed after the boids are adopted, so the setter's formation and
		// position checks include them.
		BoidCount = BoidCount + boidCountToAdd;

		CheckVisibleBoidCount();

		ui.GetComponent<SetAlphaUI>().FadeInUI();

		// The hero is not in boids, so it is synced to the current animation separately.
		if (HasHero && ParentGroup.GetHero() != null)
			ParentGroup.GetHero().SetAnimation(currentSwarmAnimation, SwarmDirection);
	}

	/// <summary>
	/// Winner side of a fight. The total is capped at MaxBoidAmount and only enough of the loser's
	/// boids to fill the visible shortfall are taken. With 10 offered and 4 to keep, taking stops
	/// after 6, because 10 - 6 = 4 is no longer above the minimum. The taken boids are returned to
	/// the caller.
	/// </summary>
	public List<Boid> AddBoidsAfterFight(int boidCountToAdd, List<Boid> boidsToAdd, int minAmountWhichSwarmLosingShouldKeep)
	{
		int tempCount = BoidCount + boidCountToAdd;

		if (tempCount > Balancing.Instance.MaxBoidAmount) {
			tempCount = Balancing.Instance.MaxBoidAmount;
		}

		int visibleCountAfterFihgt = GetVisibleBoidCountOfGivenBoidCount(tempCount);

		// How many boids must be added to reach visibleCountAfterFight
		int additionalCountOfBoidsToPool = Mathf.Max (0, visibleCountAfterFihgt - boids.Count);

		List<Boid> boidsCollected = new List<Boid> ();

		for (int i = 0; i < additionalCountOfBoidsToPool; i++) {
			if (i >= boidsToAdd.Count)
				break;

			//Assume that swarm was too low before and had no more boids saved in the pool, that should not happen, but just in case
			if (boidsToAdd.Count - boidsCollected.Count <= minAmountWhichSwarmLosingShouldKeep) {
				break;
			}

			Boid boidToAdd = boidsToAdd [i];

			boidsCollected.Add (boidToAdd);

			newBoidPosition = boidToAdd.transform.position;
			newBoidLocalPosition = boidToAdd.transform.position - currentPosition;

			boidToAdd.transform.parent = ParentGroup.transform;

			InitVisibleBoid (boidToAdd, BoidCount + boidCountToAdd, newBoidPosition, GetRandomBoidLocalPosition (BoidCount + boidCountToAdd), false);

			boidToAdd.SetAnimation (currentSwarmAnimation, SwarmDirection);
		}

		BoidCount = tempCount;

		// The reported count before the gain is derived as the new count minus boidCountToAdd.
		ParentGroup.ReportSwarmFightResult(this, BoidCount - boidCountToAdd, BoidCount);

		UpdateGroupAndCheckMission(boidCountToAdd, true, LeaderboardController.PointIncreaseSource.MeleeAttack);

		CheckVisibleBoidCount();

		return boidsCollected;
	}

	/// <summary>
	/// Capped add. Visible boids are spawned around the current position only when the visible
	/// target exceeds the list size. A merge sends a Merge group update in place of score, mission
	/// and damage text.
	/// </summary>
	public void AddBoids(int boidCountToAdd, bool isFromMerge = false)
	{
		int tempCount = GetTempBoidCountToAdd(boidCountToAdd) + BoidCount;

		int visibleCount = GetVisibleBoidCountOfGivenBoidCount(tempCount);

		int additionalCountOfBoidsNotMoveTogether = visibleCount - boids.Count;

		if (additionalCountOfBoidsNotMoveTogether > 0)
		{
			newBoidPosition = Vector3.zero;
			newBoidLocalPosition = Vector3.zero;

			for (int i = 0; i < additionalCountOfBoidsNotMoveTogether; i++)
			{
				newBoidLocalPosition = GetRandomBoidLocalPosition(tempCount);

				newBoidPosition = currentPosition + newBoidLocalPosition;
				AddVisibleBoid(tempCount, newBoidPosition, newBoidLocalPosition);
			}
		}

		BoidCount = tempCount;

		if (!isFromMerge)
			UpdateGroupAndCheckMission(boidCountToAdd);
		else
			ParentGroup.UpdateGroup(NetworkSwarmGroup.RequestType.Merge);

		CheckVisibleBoidCount();
	}

	/// <summary>
	/// Drops the given boids from the visible list without deactivating them or changing BoidCount,
	/// then clears the caller's list.
	/// </summary>
	public void RemoveBoidsFromList(List<Boid> boidsToRemoveFromList)
	{
		for (int i = 0; i < boidsToRemoveFromList.Count; i++)
		{
			boids.Remove(boidsToRemoveFromList[i]);
		}
		boidsToRemoveFromList.Clear();
	}

	/// <summary>
	/// Count-only reduction clamped at zero. Surplus visible boids fade out through
	/// CheckVisibleBoidCount rather than playing the kill animation.
	/// </summary>
	public void ReduceBoidCount(int reduceCount)
	{
		int count = Mathf.Max (0, BoidCount - reduceCount);
		ParentGroup.ReportSwarmFightResult(this, BoidCount, count);
		BoidCount = count;
		CheckVisibleBoidCount ();
	}

	/// <summary>
	/// Kills the surplus visible boids at the front of the list, with the balancing death delay
	/// unless splitting, then removes them. It shows negative damage text and forces the swarm out
	/// of tree hiding.
	/// </summary>
	public void RemoveBoids(int boidCountToRemove)
	{
		int tempCount = Mathf.Max(0, BoidCount - boidCountToRemove);

		int visibleCount = GetVisibleBoidCountOfGivenBoidCount(tempCount);

		int visibleBoidsToRemove = boids.Count - visibleCount;

		if (visibleBoidsToRemove > 0)
		{
			for (int i = 0; i < visibleBoidsToRemove; i++)
			{
				if (CurrentSwarmState != SwarmState.Split)
					boids[i].Kill(SwarmDirection, Balancing.Instance.DeathAnimationTimeToWait);
				else
					boids[i].Kill(SwarmDirection, 0f);
			}

			// All kills run before any removal, so the indexes used in the kill loop stay valid.
			for (int i = 0; i < visibleBoidsToRemove; i++)
			{
				boids.RemoveAt(0);
			}

			UpdateCompleteBoidList();
		}

		BoidCount = tempCount;

		swarmDamageText.SetDamageText(-boidCountToRemove);

		// Taking damage empties the tree set and reveals the swarm at once instead of after the
		// usual delay.
		hideInThisTrees.Clear();
		ShowSwarmAfterHiddenInTrees();
	}

	/// <summary>
	/// Acts only while the swarm UI is active. Strength is redrawn with change type None, so no
	/// level animation plays.
	/// </summary>
	public void UpdateSwarmUI(int groupBoidCount, Color groupColor)
	{
		if (swarmUI.activeInHierarchy)
		{
			SwarmStrength.gameObject.SetActive(true);
		
			SwarmStrength.SetSwarmStrength(BoidCount, BoidCount, global::SwarmStrength.SwarmStrengthChangeType.None);
		
			SwarmBottom.gameObject.SetActive(true);

			SwarmBottom.SetSwarmBottomColor(groupColor);
		}
	}

	public void UpdateEnergyText(int energy, int energyMax)
	{
		swarmEnergyText.SetEnergyText(energy, energyMax);
	}

	public void SetIsNoEnergyState(bool isInNoEnergyState)
	{
		swarmEnergyText.SetIsNoEnergyState(isInNoEnergyState);
	}

	public void HandleSwarmSplit()
	{
		SplitSwarm();
	}
		
	/// <summary>
	/// Only the Circle formation rescales; any other formation leaves SwarmUpgrades as it is.
	/// </summary>
	public void UpdateArmyUpgrades(ArmyUpgradeEffect armyUpgrades)
	{
		switch (currentSwarmFormation)
		{
			case Enums.ArmyFormation.Circle:
				SwarmUpgrades.Attack = armyUpgrades.Attack * Balancing.Instance.FormationBonusAttackCircle;
				SwarmUpgrades.Defense = armyUpgrades.Defense * Balancing.Instance.FormationBonusDefenseCircle;
				SwarmUpgrades.Speed = armyUpgrades.Speed * Balancing.Instance.FormationBonusSpeedCircle;
				break;
			default:
				break;
		}
	}

	// Change to a different Formation
	public void ChangeFormation(Enums.ArmyFormation formation)
	{
		ArmyUpgradeEffect armyUpgrades = ParentGroup.GetSwarmUpgrades();

		SwarmUpgrades.Attack = armyUpgrades.Attack * Balancing.Instance.FormationBonusAttackCircle;
		SwarmUpgrades.Defense = armyUpgrades.Defense * Balancing.Instance.FormationBonusDefenseCircle;
		SwarmUpgrades.Speed = armyUpgrades.Speed * Balancing.Instance.FormationBonusSpeedCircle;

		currentSwarmFormation = formation;
		MoveBoidsIntoFormation();
	}

	public void ChangeState(SwarmState state)
	{
		CurrentSwarmState = state;
	}

	/// <summary>
	/// Works as a toggle. Calling again with the state already active hides the target marker and
	/// returns to Normal.
	/// </summary>
	public void SwitchRangeAttack(SwarmState setToState)
	{
		if (CurrentSwarmState != setToState)
		{
			CurrentSwarmState = setToState;
		}
		else
		{
			swarmTarget.GetComponent<Renderer>().enabled = false;
			CurrentSwarmState = SwarmState.Normal;
		}
	}

	/// <summary>
	/// Stops movement and the fade-in, parks the UI under the group, releases all boids, and then
	/// asks the parent group to deactivate this swarm.
	/// </summary>
	public void StopAndDeactivateSwarm()
	{
		DOTween.Kill("fadeIn");
		CanMoveSwarm = false;
		checkVisibility = false;
		IsVisible = false;
		ui.transform.parent = ParentGroup.transform;
		ui.SetActive(false);
		DeactivateBoids();
		DeactivateSpecialBoids();

		StayAwayFromThisSwarms.Clear();

        // Unity's overloaded equality makes this true for a destroyed object, which skips the
        // group call.
        if (gameObject == null)
			return;

		ParentGroup.DeactivateSwarm(this);
    }

    /// <summary>
    /// Same teardown as StopAndDeactivateSwarm, but it stops coroutines, including pending move
    /// tasks, and raises OnSwarmDestroyed instead of calling the group.
    /// </summary>
    public void DeactivateSwarm()
	{
		checkVisibility = false;
		IsVisible = false;
		ui.transform.parent = ParentGroup.transform;
		ui.SetActive(false);
		DeactivateBoids();
		DeactivateSpecialBoids();
		StopAllCoroutines();

		StayAwayFromThisSwarms.Clear();

        OnSwarmDestroyed?.Invoke(GetSwarmId(), GetSwarmPosition());
	}

	public List<Boid> GetBoids()
	{
		return boids;
	}

	public int GetCurrentBoidCount()
	{
		return BoidCount;
	}

	public Vector3 GetSwarmPosition()
	{
		return currentPosition;
	}

	public Vector3 GetCorrectedSwarmPosition()
	{
		return correctPlayerPos;
	}

	/// <summary>
	/// groupId is 1-based, so 1 reads index 0. An ID outside the list throws
	/// ArgumentOutOfRangeException.
	/// </summary>
	public GameObject GetSwarmCenter(int groupId)
	{
		int index = groupId - 1;
		return SwarmCenterList[index];
	}

	//The calculated swarmstrength corresponding to boidcount
	public int GetSwarmStrength()
	{
		return GetSwarmStrength(BoidCount);
	}

	//The calculated swarmstrength corresponding to currentBoidCount
	public int GetSwarmStrength(int currentBoidCount)
	{
		return SwarmStrength.GetSwarmStrength(currentBoidCount);
	}

	/// <summary>
	/// Removes the center and also deactivates its object.
	/// </summary>
	public void RemoveSwarmCenter(GameObject swarmCenter)
	{
		SwarmCenterList.Remove(swarmCenter);
		swarmCenter.SetActive(false);
	}

	/// <summary>
	/// Removes by ID without deactivating. The null check covers only a null entry, since an
	/// out-of-range ID throws in GetSwarmCenter.
	/// </summary>
	public void RemoveSwarmCenter(int swarmCenterId)
	{
		GameObject swarmCenter = GetSwarmCenter(swarmCenterId);
		if (swarmCenter != null)
		{
			SwarmCenterList.Remove(swarmCenter);
		}
	}

	/// <summary>
	/// Ignored for the player's control swarm, which is steered by other calls.
	/// </summary>
	public void MoveAiSwarmToPoint(Vector3 goal)
	{
        if (isControlSwarm)
		    return;
        MoveToPoint(goal);
	}

	public bool IsPlayerSwarm()
	{
		return isControlSwarm;
	}

	public bool IsMine ()
	{
		return photonView.isMine;
	}

	/// <summary>
	/// The losing side becomes invincible for TimeSwarmsStaysInvincibleIfHit seconds; the winning
	/// side plays the fight animation.
	/// </summary>
	public void StartFight(bool lostFight)
	{
		if (lostFight)
		{
			CurrentSubSwarmState = SubSwarmState.Invincible;
			invincibleTimer = Balancing.Instance.TimeSwarmsStaysInvincibleIfHit;
		}
		else
		{
			SetAnimationToBoids(SwarmAnimation.Fight, SwarmDirection);
		}
	}

	/// <summary>
	/// Zero or negative seconds return the swarm to Normal. The timer then holds a value the
	/// countdown in FixedUpdate skips, because it only runs above zero.
	/// </summary>
	public void SetInvincible(int timeInSeconds)
	{
		if (timeInSeconds > 0)
		{
			CurrentSubSwarmState = SubSwarmState.Invincible;
		}
		else
		{
			CurrentSubSwarmState = SubSwarmState.Normal;
		}
		invincibleTimer = timeInSeconds;
	}
	public bool IsInvincible()
	{
		return CurrentSubSwarmState == SubSwarmState.Invincible;
	}

	public void MoveToGroupCenter(Vector3 tapPosition)
	{
		MoveToCenter(tapPosition);
	}

	/// <summary>
	/// Restarts the move task so only the latest target applies. A call while inactive or unable to
	/// move is dropped.
	/// </summary>
	public void MoveToPoint(Vector3 targetPosition)
	{
		if (!CanMoveSwarm || !gameObject.activeInHierarchy)
			return;

		if (MoveToPointTaskEnumerator != null)
		{
			StopCoroutine(MoveToPointTaskEnumerator);
		}

		MoveToPointTaskEnumerator = MoveToPointTask(targetPosition);
		StartCoroutine(MoveToPointTaskEnumerator);
	}

	public void SetHeroSkillFx(Enums.EffectType effectType, bool isFullUpgrade, float duration = 0f)
	{
		swarmFx.SetHeroSkillFx(effectType, HasHero, isFullUpgrade, duration);
	}

	private IEnumerator MoveToPointTaskEnumerator;

	/// <summary>
	/// Waits one fixed step at a time until any split burst has ended. StopSpeedUp then resets the
	/// state to Normal. SetPosition has no arrival check on this path, so the swarm keeps heading
	/// along SwarmDirection until something else sets SwarmAtTarget.
	/// </summary>
	private IEnumerator MoveToPointTask(Vector3 targetPosition)
	{
		while (speedUp)
		{
			yield return new WaitForFixedUpdate();
		}
		StopSpeedUp();
		moveSwarmToCenter = false;
		SwarmDirection = targetPosition - currentPosition;
		SwarmDirection.Normalize();
		swarmTarget.transform.position = targetPosition;
		SwarmAtTarget = false;
		SetRotation();
		SetAnimationToBoids(SwarmAnimation.Move, SwarmDirection);
	}
	#region slowestdown
	/// <summary>
	/// Opens a slowdown window from the current time with the attack balancing values and notifies
	/// listeners.
	/// </summary>
	public void SlowDown()
	{
		slowDownStartTime = Time.time;
		slowDownTime = Balancing.Instance.SlowDownTimeOnAttack;
		slowDownFactor = Balancing.Instance.SlowDownFactorOnAttack;
		isSlowedDown = true;
		if (OnSlowDown != null)
		{
			OnSlowDown(this, true);
		}
	}

	/// <summary>
	/// Energy is drained only while the swarm still has energy. The range-hit slowdown window is
	/// opened. In the tutorial the player's swarm keeps at least one boid: 5 boids hit for 8 take 4
	/// damage.
	/// </summary>
	public void HitByRangeAttack(int attackerSwarmGroupID, int boidDamage, int energyDamage)
	{
		if (!ParentGroup.CurrentSwarmEnergy.IsInNoEnergyState)
			ParentGroup.CurrentSwarmEnergy.LoseEnergy(energyDamage);

		slowDownStartTime = Time.time;
		slowDownTime = Balancing.Instance.SlowDownTimeOnRangeAttackHit;
		slowDownFactor = Balancing.Instance.SlowDownFactorOnRangeAttackHit;
		isSlowedDown = true;
		if (OnSlowDown != null)
		{
			OnSlowDown(this, true);
		}

        if (TutorialController.Instance != null && TutorialController.Instance.IsInTutorial)
        {
            if (IsPlayerSwarm() && BoidCount - boidDamage <= 0)
            {
                boidDamage = BoidCount - 1;
            }
        }

        // Damage below the count removes boids. Otherwise the master client records the attacker
        // as the last winner and tears the swarm down. Kill missions are credited only when the
        // local player hit someone else's swarm.
        if (BoidCount > boidDamage)
        {
            if (attackerSwarmGroupID == PhotonNetwork.player.ID && attackerSwarmGroupID != GetGroupId())
                MissionController.Instance.CheckMission(MissionType.Kill, MissionTarget.Soldier, boidDamage);
            RemoveBoids(boidDamage);
        }
        else
        {
            if (attackerSwarmGroupID == PhotonNetwork.player.ID && attackerSwarmGroupID != GetGroupId())
                MissionController.Instance.CheckMission(MissionType.Kill, MissionTarget.Soldier, BoidCount);
            if (PhotonNetwork.isMasterClient)
            {
                SwarmsController.Instance.LastWinningSwarmGroup = attackerSwarmGroupID;
                StopAndDeactivateSwarm();
            }
        }
    }

	/// <summary>
	/// The stronger arrow effect is used once the upgrade looked up by ID has any sub-upgrade done.
	/// A null from the effect pool shows nothing.
	/// </summary>
	public void FireRangeAttack(Vector3 target)
	{
		SetAnimationToBoids(SwarmAnimation.RangeAttack, SwarmDirection);
		Upgrade sharpendFeathersUpgrade = UpgradeController.Instance.GetUpgradeByID (1106);
		GameObject arrowFireFx = null;
		if (sharpendFeathersUpgrade != null) {
			if (sharpendFeathersUpgrade.GetSubUpgradesDoneCount() > 0) {
				arrowFireFx = FXPool.Instance.GetPooledObject (FXPool.PoolType.ArrowFireFX_2);
			} else {
				arrowFireFx = FXPool.Instance.GetPooledObject(FXPool.PoolType.ArrowFireFX_1);
			}
		} else {
			arrowFireFx = FXPool.Instance.GetPooledObject(FXPool.PoolType.ArrowFireFX_1);	
		}

		if (arrowFireFx != null)
		{
			arrowFireFx.transform.position = myTransform.position;
			arrowFireFx.SetActive(true);
		}
	}
	#endregion

	/// <summary>
	/// The tree's hide call runs on every entry, including repeat IDs. The swarm hides when the
	/// tree count exceeds strength^1.25: strength 0 needs one tree, and strength 2 (about 2.38)
	/// needs three.
	/// </summary>
	public void AddHideInThisTree(int treeId, HideSwarmInTree tree)
	{
		if (!hideInThisTrees.Contains(treeId))
		{
			hideInThisTrees.Add(treeId);
			if (OnSwarmBecameHiddenByTrees != null)
			{
				OnSwarmBecameHiddenByTrees(groupID, GetSwarmPosition());
			}
		}

        tree.HideTree(photonView.isMine && isControlSwarm);

		if (hideInThisTrees.Count > Mathf.Pow(GetSwarmStrength(BoidCount), 1.25f))
		{
			CancelInvoke("ShowSwarmAfterHiddenInTrees");
			// Above MaxSwarmStrengthToHideInForest the swarm cannot hide. A reveal is queued
			// instead.
			if(GetSwarmStrength(BoidCount) > Balancing.Instance.MaxSwarmStrengthToHideInForest)
			{
				Invoke("ShowSwarmAfterHiddenInTrees", 0.25f);
				return;
			}
			IsHiddenInTrees = true;
			HideSwarm();
		}
	}

	/// <summary>
	/// A reveal is queued 0.25 s later whenever the count is at or below the threshold. Extra
	/// queued calls do nothing once the hidden flag is cleared.
	/// </summary>
	public void RemoveHideInThisTree(int treeId, HideSwarmInTree tree)
	{
		hideInThisTrees.Remove(treeId);
		if (hideInThisTrees.Count <= Mathf.Pow(GetSwarmStrength(BoidCount), 1.25f))
		{

			Invoke("ShowSwarmAfterHiddenInTrees", 0.25f);
		}

		tree.ShowTree(photonView.isMine && isControlSwarm);
	}

	private void ShowSwarmAfterHiddenInTrees()
	{
		if (IsHiddenInTrees)
		{
			IsHiddenInTrees = false;
			if (OnSwarmExitHiddenByTrees != null)
			{
				OnSwarmExitHiddenByTrees(photonView.ownerId, GetSwarmPosition());
			}
			ShowSwarm();
		}
	}

	/// <summary>
	/// Enters the Split state and starts a burst lasting GetSpeedUpTime seconds, which SetPosition
	/// counts down.
	/// </summary>
	public void StartSpeedUp()
	{
		speedUp = true;
		SwarmAtTarget = false;
		CurrentSwarmState = SwarmState.Split;

		speedUpTime = GetSpeedUpTime();
		speedUpTimeMax = speedUpTime;

		SetAnimationToBoids(SwarmAnimation.Move, SwarmDirection);
	}

	/// <summary>
	/// SplitTime for the current strength times the group's SplitTime upgrade. For example, 2 s
	/// times 1.5 gives 3 s.
	/// </summary>
	public float GetSpeedUpTime()
	{
		return Balancing.Instance.SplitTime[GetSwarmStrength(BoidCount)] * ParentGroup.GetSwarmUpgrades().SplitTime;
	}

	public void SetSwarmToRoundFinished()
	{
		HideSwarmUI(true);
		CanMoveSwarm = false;
	}

	public void HideSwarmUI (bool hide)
	{
		ShowSwarmUI(!hide);
	}

	/// <summary>
	/// Does nothing without a pool instance. Otherwise each non-null soldier goes back to the pool
	/// and the list is emptied.
	/// </summary>
	public void DeactivateBoids()
	{
		if (BoidPool.Instance == null)
			return;

		for (int i = 0; i < boids.Count; i++)
		{
			if (boids[i] != null)
			{
				BoidPool.Instance.FreePooledObject(boids[i]);
			}
		}
		boids.Clear();
	}

	/// <summary>
	/// Catapults are not freed to the pool here. Each one is activated, reparented to the group and
	/// then deactivated.
	/// </summary>
	public void DeactivateSpecialBoids()
	{
		for (int i = 0; i < specialBoids.Count; i++)
		{
			if (specialBoids [i] != null) {
				specialBoids [i].gameObject.SetActive (true);
				specialBoids [i].transform.parent = ParentGroup.transform;
				specialBoids [i].gameObject.SetActive (false);
			}
		}
		specialBoids.Clear();
	}

	/// <summary>
	/// The Became methods run first, and the flag is then set to the new value.
	/// </summary>
	public void ChangeVisible(bool isNowVisible)
	{
		if (isNowVisible)
		{
			BecameVisible();
		}
		else
		{
			BecameInvisible();
		}
		IsVisible = isNowVisible;
	}

	public SwarmAnimation GetCurrentSwarmAnimation()
	{
		return currentSwarmAnimation;
	}

	private int GetAmountOfAllVisibleBoids()
	{
		return boids.Count + specialBoids.Count;
	}

	/// <summary>
	/// Caps the amount to add at the room left under MaxBoidAmount. For example, with a cap of 500
	/// and a count of 490, adding 20 yields 10.
	/// </summary>
	private int GetTempBoidCountToAdd(int boidCountToAdd)
	{
		int maxBoidsPossible = Balancing.Instance.MaxBoidAmount - BoidCount;
		int tempCount = boidCountToAdd;
		if (boidCountToAdd >= maxBoidsPossible)
		{
			tempCount = maxBoidsPossible;
		}
		return tempCount;
	}

	private Vector3 GetRandomBoidLocalPosition(int currentBoidCount)
	{
		// The square root of a uniform value spreads points evenly over the disc's area rather
		// than bunching them at the center.
		float angle = UnityEngine.Random.value * Mathf.PI * 2;

		float radius = Mathf.Sqrt(UnityEngine.Random.value) * Balancing.Instance.SwarmRadius[GetSwarmStrength(currentBoidCount)];

		// Offsets never fall within 4 units of the center, and every slot sits 3 units above the
		// ground.
		radius = Mathf.Max(4f, radius);

		Vector3 offset = Vector3.zero;
		offset.x = radius * Mathf.Cos(angle);
		offset.y = 3f;
		offset.z = radius * Mathf.Sin(angle);

		return offset;
	}

	/// <summary>
	/// Adds to the group score, optionally syncs the group, shows positive damage text, and credits
	/// the collect mission only to the local control swarm.
	/// </summary>
	private void UpdateGroupAndCheckMission(int boidCountToAdd, bool updateGroup = true, LeaderboardController.PointIncreaseSource source = LeaderboardController.PointIncreaseSource.Mercenary)
	{
		ParentGroup.UpdateSwarmScore(boidCountToAdd, source);

		if (updateGroup)
			ParentGroup.UpdateGroup(NetworkSwarmGroup.RequestType.Update);

		swarmDamageText.SetDamageText(boidCountToAdd);

		if (photonView.isMine && isControlSwarm)
			MissionController.Instance.CheckMission(MissionType.Collect, MissionTarget.Soldier, boidCountToAdd);
	}

	/// <summary>
	/// The alpha tween runs only while the swarm UI is active, but listeners and the group's hidden
	/// check run in either case.
	/// </summary>
	private void ShowSwarm()
	{
		if (swarmUI.activeInHierarchy)
		{
			DOTween.To(new DG.Tweening.Core.DOSetter<float>(FadeAlphaIn), currentAlpha, 1f, 0.75f).SetId("fadeIn").SetEase(Ease.OutQuint);
		}
		if (OnShowHideSwarm != null)
		{
			OnShowHideSwarm(this, false);
		}

		if (ParentGroup != null)
			ParentGroup.CheckShowHideSwarmGroupHidden();
	}

	/// <summary>
	/// Mirror of ShowSwarm, fading to 0 under the tween ID fadeOut.
	/// </summary>
	private void HideSwarm()
	{
		if (swarmUI.activeInHierarchy)
		{
			DOTween.To(new DG.Tweening.Core.DOSetter<float>(FadeAlphaOut), currentAlpha, 0f, 0.75f).SetId("fadeOut").SetEase(Ease.OutQuint);
		}
		if (OnShowHideSwarm != null)
		{
			OnShowHideSwarm(this, true);
		}

		if (ParentGroup != null)
			ParentGroup.CheckShowHideSwarmGroupHidden();
	}

	/// <summary>
	/// Tween callback. Soldiers, catapults and the hero map alpha 0..1 to 0.75..1 and the bottom
	/// maps it to 0.2..1. The local player's own UI never drops below 0.8. The object is put on the
	/// Swarm layer at each tick.
	/// </summary>
	private void FadeAlphaIn(float alpha)
	{
		if (!swarmUI.activeInHierarchy)
			return;

		currentAlpha = alpha;

		if (gameObject == null)
			return;

		SetAlphaValueOfSpriteRenderers(boids, 0.75f, alpha);
		SetAlphaValueOfSpriteRenderers(specialBoids, 0.75f, alpha);

		if (ParentGroup.GetHeroSpriteRenderer() != null)
		{
			SetAlphaValueOfSpriteRenderer(ParentGroup.GetHeroSpriteRenderer(), 0.75f, alpha);
		}

		SwarmBottom.SetSwarmAlpha(Mathf.Lerp(0.2f, 1f, alpha));

		if (photonView.isMine && IsPlayerSwarm())
		{
			uiCanvasGroup.alpha = Mathf.Lerp(0.8f, 1f, alpha);
		}
		else
		{
			uiCanvasGroup.alpha = alpha;
		}

		gameObject.layer = LayerMask.NameToLayer("Swarm");
	}

	/// <summary>
	/// Hidden version of FadeAlphaIn. Boids map alpha to 0.8..1 and the local player's UI to
	/// 0.75..1, so an own hidden swarm stays readable. The object moves to the TransparentSwarm
	/// layer.
	/// </summary>
	private void FadeAlphaOut(float alpha)
	{
		if (!swarmUI.activeInHierarchy)
			return;

		currentAlpha = alpha;

		if (gameObject == null)
			return;

		SwarmBottom.SetSwarmAlpha(Mathf.Lerp(0.2f, 1f, alpha));

		SetAlphaValueOfSpriteRenderers(boids, 0.8f, alpha);
		SetAlphaValueOfSpriteRenderers(specialBoids, 0.8f, alpha);

		if (ParentGroup.GetHeroSpriteRenderer() != null)
		{
			SetAlphaValueOfSpriteRenderer(ParentGroup.GetHeroSpriteRenderer(), 0.8f, alpha);
		}

		if (photonView.isMine && IsPlayerSwarm())
		{
			uiCanvasGroup.alpha = Mathf.Lerp(0.75f, 1f, alpha);
		}
		else
		{
			uiCanvasGroup.alpha = alpha;
		}

		gameObject.layer = LayerMask.NameToLayer("TransparentSwarm");
	}

	private void SetAlphaValueOfSpriteRenderers(List<Boid> theBoids, float minAlpha, float alpha)
	{
		for (int i = 0; i < theBoids.Count; i++)
		{
			if (theBoids[i] != null)
			{
				SetAlphaValueOfSpriteRenderer(theBoids[i].BoidSpriteRenderer, minAlpha, alpha);
			}
		}
	}

	/// <summary>
	/// Only the alpha channel changes. The 0..1 fade value is lerped into the minAlpha..1 range.
	/// </summary>
	private void SetAlphaValueOfSpriteRenderer(SpriteRenderer spriteRenderer, float minAlpha, float alpha)
	{
		if (spriteRenderer == null)
			return;
		
		tempColor = spriteRenderer.color;
		tempColor.a = Mathf.Lerp(minAlpha, 1f, alpha);
		spriteRenderer.color = tempColor;
	}

	private void ShowSwarmUI(bool showSwarmUI)
	{
		swarmUI.SetActive(showSwarmUI);
	}

	/// <summary>
	/// Only Circle rotates. A near-zero direction keeps the previous target. The turn speed comes
	/// from boid-count tiers, so 150 boids use RotationSpeedTill200.
	/// </summary>
	private void SetRotation()
	{
		switch (currentSwarmFormation)
		{
			case Enums.ArmyFormation.Circle:
				{
					if (SwarmDirection.magnitude > .001f)
					{
						targetQuaternion = Quaternion.LookRotation(SwarmDirection, Vector3.up);
						
						if (boidCount < 20)
							targetQuaternionSpeed = Balancing.Instance.RotationSpeedTill20;
						else if (boidCount < 40)
							targetQuaternionSpeed = Balancing.Instance.RotationSpeedTill40;
						else if (boidCount < 80)
							targetQuaternionSpeed = Balancing.Instance.RotationSpeedTill80;
						else if (boidCount < 120)
							targetQuaternionSpeed = Balancing.Instance.RotationSpeedTill120;
						else if (boidCount < 200)
							targetQuaternionSpeed = Balancing.Instance.RotationSpeedTill200;
						else if (boidCount < 300)
							targetQuaternionSpeed = Balancing.Instance.RotationSpeedTill300;
						else if (boidCount < 400)
							targetQuaternionSpeed = Balancing.Instance.RotationSpeedTill400;
						else if (boidCount < 500)
							targetQuaternionSpeed = Balancing.Instance.RotationSpeedTill500;
						else
							targetQuaternionSpeed = Balancing.Instance.RotationSpeedOver500;

						isRotationActive = true;
					}

					break;
				}
			default:
				{
					break;
				}
		}
	}

	public void OnPhotonSerializeView (PhotonStream stream, PhotonMessageInfo info)
    {

	    // Three items are sent: the 2D position, the 2D direction and the state as one byte.
	    if (stream.isWriting)
	    {
	         
			// Send position, direction, and state
	        stream.SendNext(Helpers.Vector3ToVector2(currentPosition));
			stream.SendNext (Helpers.Vector3ToVector2 (SwarmDirection));
	        stream.SendNext((byte)CurrentSwarmState);
	    }

		else if (stream.Count >= stream.currentItem + 3)
	    {
	        // Receive position, direction, and state
	        correctPlayerPos = Helpers.Vector2ToVector3((Vector2) stream.ReceiveNext());
			SwarmDirection = Helpers.Vector2ToVector3 ((Vector2)stream.ReceiveNext ());
			CurrentSwarmState = (SwarmState)(byte)stream.ReceiveNext();

			// With sync on, the simulated position jumps to the received one. Update then blends
			// toward it from lastPosition.
			if (sync)
			{
				currentPosition = correctPlayerPos;
				SetRotation();
			}
	    }
		else
		{
			DebugController.LogWarning ("Swarmcontroller has used stream " + GetSwarmId ());
			StopAndDeactivateSwarm ();
		}
    }

	/// <summary>
	/// Null entries are skipped. The running dust emits boidCount / 4 particles (80 boids give 20)
	/// and only while the animation is Move.
	/// </summary>
	public void SetAnimationToBoids(SwarmAnimation swarmAnimation, Vector3 swarmDirection)
	{
		
			for (int i = 0; i < completeBoidList.Count; i++)
			{
				if (completeBoidList[i] == null)
					continue;

				completeBoidList[i].SetAnimation(swarmAnimation, swarmDirection);
			}

		if (RunningFx != null) {
			ParticleSystem.EmissionModule em = RunningFx.emission;
			em.rate = new ParticleSystem.MinMaxCurve (boidCount / 4f);
			em.enabled = swarmAnimation == SwarmAnimation.Move;
		}

		currentSwarmAnimation = swarmAnimation;
	}

	/// <summary>
	/// Resets correctPlayerPos to the current position so GetCorrectedSwarmPosition does not report
	/// an old network value.
	/// </summary>
	private void EnableSync(bool isActive)
	{
		correctPlayerPos = currentPosition;
		sync = isActive;
	}

	void Update()
	{
		if (IsVisible)
		{
			// The blend factor is the share of the fixed step already elapsed. With 0.02 s steps
			// and 0.01 s elapsed, the transform sits halfway between lastPosition and
			// currentPosition.
			myTransform.localPosition = Vector3.Lerp(lastPosition, currentPosition, (Time.time - Time.fixedTime) / Time.fixedDeltaTime);
		}
	}

	//Behaviour-relevant fields should be changed in fixedUpdate for framerate independent behaviour
	void FixedUpdate()
	{
		//Store last position for position interpolation in update
		lastPosition = currentPosition;

		// Set new position
		currentPosition = SetPosition(1, lastPosition);

		// Visibility is polled every fixed step, and the parenting work runs only on a change.
		bool isNowVisible = wholeSwarmCollider.IsVisible();
		if (isNowVisible != IsVisible)
		{
			ChangeVisible(isNowVisible);
		}

		if (isRotationActive)
		{
			// Each step moves fixedDeltaTime * speed of the remaining angle. At speed 5 and 0.02 s
			// steps, that is 10 percent of what is left.
			Quaternion newRotation = Quaternion.Lerp(SwarmCenter.transform.rotation, targetQuaternion, Time.fixedDeltaTime * targetQuaternionSpeed);
			if (Quaternion.Angle(newRotation, targetQuaternion) < 0.5f)
			{
				isRotationActive = false;
			}
			SwarmCenter.transform.localEulerAngles = newRotation.eulerAngles;
			if (IsVisible)
			{
				SwarmBottom.SetSwarmBottomRotation(newRotation.eulerAngles);
			}
		}

		// Circle to circle boid avoidance

		float minDistance = 0;

		// Only the smaller or equal swarm gives way. It is pushed directly away until the centers
		// are at least ownRadius + theirRadius - 1 apart. With radii 6 and 8 at distance 10, it
		// moves 3 units back.
		if (StayAwayFromThisSwarms.Count > 0) {

			minDistance = GetRadius();
		}

		foreach (SwarmController swarmController in StayAwayFromThisSwarms) {
			if (BoidCount <= swarmController.BoidCount) {
				float theirRadius = Balancing.Instance.SwarmRadius [swarmController.GetSwarmStrength (swarmController.BoidCount)];
				if (Vector3.Distance (swarmController.GetSwarmPosition (), currentPosition) < minDistance + theirRadius - 1f) {
					Vector3 direction = swarmController.GetSwarmPosition () - currentPosition;
					direction.Normalize ();
					currentPosition = currentPosition - direction * (minDistance + theirRadius - 1f - Vector3.Distance (swarmController.GetSwarmPosition (), currentPosition));
				}
			}
		}

		// The swarm is kept on the ground plane after all movement and pushes.
		currentPosition.y = 0f;

		// Set invincible counter
		if (invincibleTimer > 0f)
		{
			// When the timer runs out, the swarm returns to Normal and the group is resent.
			invincibleTimer -= Time.fixedDeltaTime;
			if(invincibleTimer <= 0f)
			{
				CurrentSubSwarmState = SubSwarmState.Normal;
				ParentGroup.UpdateGroup(NetworkSwarmGroup.RequestType.Update);
			}
		}

		// Set transform positions of each boid
		if (IsVisible)
		{
			// Each visible boid steers toward the new center within the collider radius.
			float swarmRadius = swarmCenterScript.GetSwarmRadius();

			for (int i = 0; i < completeBoidList.Count; i++)
			{
				if (completeBoidList[i] == null)
					continue;
		
				completeBoidList[i].Move(currentPosition, swarmRadius);
			}
		}

		// Update not visible boids

		if (!IsVisible) {
			// Invisible swarms write their transform only when the countdown equals their group's
			// index. The countdown cycles through N-1..0 for N groups, so each writes once every N
			// steps at an offset.
			if (updatePositionIn == SwarmsController.Instance.GetAllSwarmGroups ().IndexOf (ParentGroup)) {
				myTransform.localPosition = currentPosition;
			}

			if (updatePositionIn <= 0)
				updatePositionIn = SwarmsController.Instance.GetAllSwarmGroups ().Count;
			
			updatePositionIn--;
		}
	}

	public float GetRadius() {
		return Balancing.Instance.SwarmRadius [GetSwarmStrength ()];
	}

	/// <summary>
	/// A margin of 3 beyond the center radius, the same margin CheckVisibleBoidPositions allows
	/// before snapping boids back.
	/// </summary>
	public float GetSwarmColliderSize()
	{
		return swarmCenterScript.GetSwarmRadius() + 3f;
	}

	/// <summary>
	/// Returns the next position without writing the transform. FixedUpdate calls it for a single
	/// frame.
	/// </summary>
	private Vector3 SetPosition(int frames, Vector3 curPosition)
	{
		Vector3 futurePosition = curPosition;

		int swarmSpeed = Balancing.Instance.SwarmSpeedDependingOnSwarmStrength[GetSwarmStrength(BoidCount)];

		for (int i = 0; i < frames; i++)
		{
			// A deferred count change is applied here, and the group is resent.
			if (targetBoidCount != BoidCount)
			{
				//Change boidcount
				BoidCount = targetBoidCount;

				if (ParentGroup != null)
				{
					ParentGroup.UpdateGroup(NetworkSwarmGroup.RequestType.Update);
				}
			}

			// Arrival at a center target is ignored during a split burst.
			if (moveSwarmToCenter && !SwarmAtTarget &&
				Vector3.Distance(futurePosition, moveSwarmToCenterPosition) < 0.5f &&
				!speedUp)
			{
				SwarmAtTarget = true;

				// Did whole group already stop?
				if (ParentGroup != null
				    && ParentGroup.GetSwarmCount() == 1
				    && OnWholeSwarmGroupStopped != null)
				{
					OnWholeSwarmGroupStopped(photonView.ownerId);
				}
				moveSwarmToCenter = false;
				StopSpeedUp();
				// Halves gathered at the center merge (SwarmsController.FinishMerge).
				CurrentSwarmState = SwarmState.MoveDestination;
				SetAnimationToBoids(SwarmAnimation.Idle, SwarmDirection);
			}


			// Change position and reset animation only for visible boids
			if (CanMoveSwarm && !SwarmAtTarget)
			{
				// A split burst starts from a base speed of 50 rather than the strength-based
				// speed.
				if (!speedUp)
					newSwarmSpeed = swarmSpeed;
				else
					newSwarmSpeed = 50;

				// is Under Attack
				if (Time.time < slowDownStartTime + slowDownTime)
				{
					newSwarmSpeed = newSwarmSpeed / slowDownFactor;
				}
				else if(isSlowedDown)
				{
					isSlowedDown = false;
					if (OnSlowDown != null)
					{
						OnSlowDown(this, false);
					}
				}


				// Range attacks divide speed by the balancing factor times the group's
				// RangeAttackSpeed upgrade.
				if (CurrentSwarmState == SwarmState.RangeAttack)
					newSwarmSpeed /= Balancing.Instance.RangeAttackSlowDown * ParentGroup.GetSwarmUpgrades().RangeAttackSpeed;

				float moveSpeedFactor = 1;
				// The forest slows the swarm only once the tree count exceeds the threshold for
				// its strength.
				if (hideInThisTrees.Count > Balancing.Instance.TreeCountForSpeedDecreaseSwarmStrength[GetSwarmStrength(BoidCount)])
				{
					moveSpeedFactor = Balancing.Instance.ForestSpeedDecrease[GetSwarmStrength(boidCount)];
				}
				
				// For example, a base of 40 with Speed 100 stays 40. Multiplying by 0.25 and by
				// 0.02 s gives 0.2 units per step, and a forest factor of 0.5 halves that to 0.1.
				newSwarmSpeed = newSwarmSpeed * SwarmUpgrades.Speed / 100;
				newSwarmSpeed = newSwarmSpeed * 0.25f * Time.fixedDeltaTime;
				newSwarmSpeed *= moveSpeedFactor;

				Vector3 speedUpDir = Vector3.zero;

				// Normal Movement

				if (!speedUp)
				{
					speedUpDir = SwarmDirection;
					speedUpDir.Normalize();
				}
				else
				{
					// The elapsed part of the burst, passed to Helpers.FXLinear with the ranges
					// 0..speedUpTimeMax and 0..1, samples SplitSpeedUpBehaviour. This scales the
					// burst speed over its lifetime together with the per-strength and upgrade
					// factors.
					newSwarmSpeed *= ParentGroup.GetSwarmUpgrades().SplitSpeedUp * Balancing.Instance.SplitSpeedUp[GetSwarmStrength(BoidCount)] * Balancing.Instance.SplitSpeedUpBehaviour.Evaluate(Helpers.FXLinear(speedUpTimeMax - speedUpTime, 0f, speedUpTimeMax, 0, 1));
					speedUpTime -= Time.fixedDeltaTime;
					speedUpDir = SwarmDirection;
					speedUpDir.Normalize();
					// Calc speedup Direction

					if (speedUpTime < 0f)
						StopSpeedUp();
				}


				newSwarmTargetPosition = curPosition + speedUpDir * newSwarmSpeed;

				// The group handles the border reaction. The position is still clamped to the map
				// limits below.
				if (EnvironmentController.Instance != null)
				{
					Vector3 normalFromBorder = EnvironmentController.Instance.GetEnvironemtBorderCollisionNormal(newSwarmTargetPosition);
					if (normalFromBorder != Vector3.zero)
					{
						ParentGroup.HandleBorderCollision(normalFromBorder);
					}
				}



				newSwarmTargetPosition = new Vector3(Mathf.Clamp(newSwarmTargetPosition.x, movementLimitX.x, movementLimitX.y), newSwarmTargetPosition.y, Mathf.Clamp(newSwarmTargetPosition.z, movementLimitZ.x, movementLimitZ.y));


				// The local player's swarms are leashed to a square around the group center. With
				// the center at x = 50 and a limit of 20, x stays in 30..70.
				if (IsMine() && IsPlayerSwarm())
				{
					newSwarmTargetPosition = new Vector3(Mathf.Clamp(newSwarmTargetPosition.x,
						ParentGroup.GetGroupCenter().x - Balancing.Instance.MaxDistanceFromCenter[SwarmStrength.GetSwarmStrength(ParentGroup.GetGroupBoidCount())],
						ParentGroup.GetGroupCenter().x + Balancing.Instance.MaxDistanceFromCenter[SwarmStrength.GetSwarmStrength(ParentGroup.GetGroupBoidCount())]),
						newSwarmTargetPosition.y,
						Mathf.Clamp(newSwarmTargetPosition.z,
							ParentGroup.GetGroupCenter().z - Balancing.Instance.MaxDistanceFromCenter[SwarmStrength.GetSwarmStrength(ParentGroup.GetGroupBoidCount())],
							ParentGroup.GetGroupCenter().z + Balancing.Instance.MaxDistanceFromCenter[SwarmStrength.GetSwarmStrength(ParentGroup.GetGroupBoidCount())]));
				}

				futurePosition = newSwarmTargetPosition;
			}
		}

		return futurePosition;
	}

	/// <summary>
	/// Resets the state to Normal whatever it was, and clears the group's split flag.
	/// </summary>
	private void StopSpeedUp()
	{
		speedUp = false;
		CurrentSwarmState = SwarmState.Normal;
		ParentGroup.IsSplitActive = false;
	}

	// Boid base methods

	private void BecameVisible()
	{
		// Reattaches the UI to this transform and resizes the bottom. Hidden or full alpha is
		// applied immediately rather than tweened, then the boids are scattered to fresh slots
		// around the current position.
		IsVisible = true;

		swarmUI.SetActive(true);

		ui.transform.parent = transform;
		ui.SetActive(true);

		ui.transform.localPosition = Vector3.zero;

		SwarmBottom.SetSwarmBottomSprite(Balancing.Instance.SwarmRadius[GetSwarmStrength()]);

		if (ParentGroup != null)
		{
			ParentGroup.UpdateGroupSwarms();
		}

		SwarmBottom.SetSwarmBottomRotation (SwarmCenter.transform.rotation.eulerAngles);

		if (IsHiddenInTrees)
			FadeAlphaOut(0f);
		else
			FadeAlphaIn(1f);

		if (RunningFx != null)
			RunningFx.gameObject.SetActive (true);

		SetParentingToBoids(true);
	}

	private void BecameInvisible()
	{
		// An inactive object is left alone, so a disabled swarm keeps its previous flags.
		if (gameObject.activeSelf)
		{
			IsVisible = false;

			if (swarmUI != null)
			{
				swarmUI.SetActive(false);
				ui.transform.parent = ParentGroup.transform;
				ui.SetActive(false);
			}

			if (RunningFx != null)
				RunningFx.gameObject.SetActive (false);

			SetParentingToBoids(false);
		}
	}

	private void SetParentingToBoids(bool setToActive)
	{
		for (int i = 0; i < completeBoidList.Count; i++)
		{
			if (completeBoidList[i] == null)
				continue;

			// The visible case places each boid instantly at a random slot under this transform.
			// The invisible case disables the animator and parks the boid under the group,
			// activating it only for the reparent.
			completeBoidList[i].gameObject.SetActive(setToActive);

			// Set parent transform

			if (!setToActive)
			{
				completeBoidList[i].DisableAnimator();
			}
			if (setToActive)
			{
				Vector3 randomBoidLocalPosition = GetRandomBoidLocalPosition(BoidCount);
				completeBoidList[i].SetPositionInstantly(currentPosition + randomBoidLocalPosition, randomBoidLocalPosition, transform, true);
			}
			else
			{
				completeBoidList[i].gameObject.SetActive(true);
				completeBoidList[i].IsParented = false;
				completeBoidList[i].transform.parent = ParentGroup.transform;
				completeBoidList[i].gameObject.SetActive(false);
			}

			// In both cases the hero is flagged as parented and its local position is set to (0,
			// 3, 0).
			if (completeBoidList[i].CurrentBoidType == Boid.BoidType.Hero)
			{
				completeBoidList[i].IsParented = true;
				completeBoidList[i].transform.localPosition = new Vector3(0f, 3f, 0f);
			}
		}
	}

	private Transform GetBoidParentTransform()
	{
		return IsVisible ? ParentGroup.transform : transform;
	}

	// Movement-relevant methods

	private void ActivateSwarm(Vector3 spawnPosition)
	{
		ActivateSwarm(spawnPosition, Vector3.zero);
	}

	/// <summary>
	/// The formation is applied and the center scaled, and the swarm starts invisible until
	/// FixedUpdate's collider check says otherwise.
	/// </summary>
	private void ActivateSwarm(Vector3 spawnPosition, Vector3 direction)
	{
		currentSwarmPosition = spawnPosition;

		SwarmDirection = direction;

		SetRotation();

		CanMoveSwarm = true;

		if (OnSwarmIsSpawned != null && isControlSwarm && photonView.ownerId == PhotonNetwork.player.ID)
		{
			OnSwarmIsSpawned();
		}

		CurrentSwarmState = SwarmState.Normal;

		ChangeFormation(currentSwarmFormation);
		MoveBoidsIntoFormation();

		ChangeVisible(false);
	}

	/// <summary>
	/// The group's hero, if any, is placed 3 units above this center. Soldiers are created with
	/// first-init, which uses the Soldier type at random slots.
	/// </summary>
	private void InitHeroAndBoids(int newBoidCount)
	{
		Boid heroBoid = ParentGroup.GetHero();
		if (heroBoid != null)
		{
			HasHero = true;
			heroBoid.gameObject.SetActive(true);
			heroBoid.Init(this, Boid.BoidType.Hero, Vector3.zero, Vector3.zero);
			heroBoid.transform.parent = transform;
			heroBoid.transform.localPosition = new Vector3(0f, 3f, 0f);
		}

		int visibleBoidsCount = GetVisibleBoidCountOfGivenBoidCount(newBoidCount);

		for (int i = 0; i < visibleBoidsCount; i++)
		{
			newBoidLocalPosition = GetRandomBoidLocalPosition(newBoidCount);

			newBoidPosition = currentPosition + newBoidLocalPosition;

			AddVisibleBoid(newBoidCount, newBoidPosition, newBoidLocalPosition, true, true);
		}
	}

	// Combat-relevant methods

	#region MoveToCenterMethods

	private void MoveToCenter(Vector3 tapPosition)
	{
		// Same restart pattern as MoveToPoint, but for the group-center target that SetPosition
		// can arrive at.
		if (!CanMoveSwarm || !gameObject.activeInHierarchy)
			return;

		if (MoveToCenterTaskEnumerator != null)
		{
			StopCoroutine(MoveToCenterTaskEnumerator);
		}

		MoveToCenterTaskEnumerator = MoveToCenterTask(tapPosition);
		StartCoroutine(MoveToCenterTaskEnumerator);
	}

	private IEnumerator MoveToCenterTaskEnumerator;

	/// <summary>
	/// After any burst ends, the center target is flattened to the ground so the 0.5-unit arrival
	/// check in SetPosition compares on one plane.
	/// </summary>
	private IEnumerator MoveToCenterTask(Vector3 tapPosition)
	{
		while (speedUp)
		{
			yield return new WaitForFixedUpdate();
		}

		StopSpeedUp();

		moveSwarmToCenter = true;
		moveSwarmToCenterPosition = tapPosition;
		moveSwarmToCenterPosition.y = 0f;
		swarmTarget.transform.position = moveSwarmToCenterPosition;

		SwarmDirection = moveSwarmToCenterPosition - currentPosition;
		SwarmDirection.Normalize();
		SwarmAtTarget = false;

		SetRotation();

		SetAnimationToBoids(SwarmAnimation.Move, SwarmDirection);
	}
	#endregion

	#region Formation methods
	/// <summary>
	/// Only Circle rescales the center collider. The bottom sprite is resized while the UI is
	/// active, and the rotation is refreshed in every case.
	/// </summary>
	private void MoveBoidsIntoFormation()
	{
		if (SwarmCenter == null)
			return;

		SwarmCenter swarmCenter;
		switch (currentSwarmFormation)
		{
			case Enums.ArmyFormation.Circle:
				{
					// Scale the swarm
					swarmCenter = SwarmCenter.GetComponent<SwarmCenter>();
					swarmCenter.UpdateColliderSize(Balancing.Instance.SwarmRadius[GetSwarmStrength()]);
				}
				break;

			default:
				{
					break;
				}
		}

		if (swarmUI.activeInHierarchy)
			SwarmBottom.SetSwarmBottomSprite(Balancing.Instance.SwarmRadius[GetSwarmStrength()]);

		SetRotation();
	}

	/// <summary>
	/// The hero is skipped. Any soldier or catapult farther than radius + 3 from the center is
	/// snapped to a new random slot.
	/// </summary>
	private void CheckVisibleBoidPositions()
	{
		float maxDistance = swarmCenterScript.GetSwarmRadius() + 3f;
		for (int i = 0; i < completeBoidList.Count; i++)
		{
			if (completeBoidList[i] == null)
				continue;

			if (completeBoidList[i].CurrentBoidType == Boid.BoidType.Hero)
				continue;
					
			Boid boid = completeBoidList[i];

			if (Vector3.Distance(boid.transform.position, currentPosition) <= maxDistance)
				continue;

			newBoidLocalPosition = GetRandomBoidLocalPosition(BoidCount);
			newBoidPosition = currentPosition + newBoidLocalPosition;

			boid.SetPositionInstantly(newBoidPosition, newBoidLocalPosition);
		}
	}

	/// <summary>
	/// Matches the catapult count to the table for this strength. For example, a table value of 2
	/// with 3 present removes 1.
	/// </summary>
	private void CheckSpecialBoids(int currentSwarmStrength)
	{
		int specialBoidCountToAdd = Balancing.Instance.SpecialBoids[currentSwarmStrength] - specialBoids.Count;
		if (specialBoidCountToAdd == 0)
			return;

		if (specialBoidCountToAdd < 0)
		{
			RemoveSpecialBoids(Mathf.Abs(specialBoidCountToAdd));
		}
		else
		{
			AddSpecialBoids(specialBoidCountToAdd, currentSwarmStrength);
		}
	}

	/// <summary>
	/// Each axis is drawn from -r..-r/4 or r/4..r, so a catapult is never within r/4 of the center
	/// on either axis. An empty pool skips that catapult.
	/// </summary>
	private void AddSpecialBoids(int specialBoidCountToAdd, int currentSwarmStrength)
	{
		for (int i = 0; i < specialBoidCountToAdd; i++)
		{
			GameObject pooledObject = BoidPool.Instance.GetPooledObject(BoidPool.PoolType.Catapult);
			if (pooledObject != null)
			{
				Boid boidReference = pooledObject.GetComponent<Boid>();
				pooledObject.SetActive(true);

				float radius = Balancing.Instance.SwarmRadius[currentSwarmStrength];
				Vector3 offset = Vector3.zero;
				offset.x = UnityEngine.Random.Range(0, 2) == 0 ? UnityEngine.Random.Range(-radius, -radius / 4) : UnityEngine.Random.Range(radius / 4, radius);
				offset.y = 1.4f;
				offset.z = UnityEngine.Random.Range(0, 2) == 0 ? UnityEngine.Random.Range(-radius, -radius / 4) : UnityEngine.Random.Range(radius / 4, radius);

				boidReference.Init(this, Boid.BoidType.Catapult, currentPosition + offset, offset);
				boidReference.BoidSpriteRenderer.color = new Color(1f, 1f, 1f, 1f);
				specialBoids.Add(boidReference);

				// On an invisible swarm the catapult is placed and parked inactive under the
				// group.
				if (!IsVisible)
				{
					SetBoidToInvisibleState(boidReference, currentPosition + offset);
				}
			}
		}

		UpdateCompleteBoidList();
	}

	/// <summary>
	/// Catapults are freed and removed from the front of the list.
	/// </summary>
	private void RemoveSpecialBoids(int specialBoidCountToDeactivate)
	{
		for (int i = 0; i < specialBoidCountToDeactivate; i++)
		{
			BoidPool.Instance.FreePooledObject(specialBoids[i]);
		}

		for (int i = 0; i < specialBoidCountToDeactivate; i++)
		{
			specialBoids.RemoveAt(0);
		}

		UpdateCompleteBoidList();
	}

	private void SetBoidToInvisibleState(Boid boid, Vector3 targetPosition)
	{
		boid.gameObject.SetActive(true);
		boid.SetPositionInstantly(targetPosition, Vector3.zero, ParentGroup.transform, false);
		boid.gameObject.SetActive(false);

	}
	#endregion

	#region Split methods
	/// <summary>
	/// Needs MinSizeForSplit boids and a successful energy use. The new half gets the larger share:
	/// for 21 boids, 21 / 2 is 10, and the remainder 1 makes it 11, leaving 10 here.
	/// </summary>
	private void SplitSwarm()
	{
		if (boidCount < Balancing.Instance.MinSizeForSplit)
			return;

		if (!ParentGroup.CurrentSwarmEnergy.UseSplit())
			return;

		CurrentSwarmState = SwarmState.Split;

		moveSwarmToCenter = false;

		// Calc boid counts and put new swarm infos

		ushort boidCountForNewSwarm = (ushort)Mathf.FloorToInt(BoidCount / 2);

		int restBoidCount = Mathf.CeilToInt(BoidCount % 2);

		int newSwarmCount = boidCountForNewSwarm;

		if (restBoidCount > 0)
			newSwarmCount += restBoidCount;
		ushort newSwarmBoidCount = (ushort)newSwarmCount;

		// Init possibe boids at second swarm position
		AddVisibleBoidsForNewSwarmToGroupPool(newSwarmBoidCount, swarmID);

		// A standing swarm splits toward the map origin.
		if (SwarmDirection.magnitude < 0.1f)
			SwarmDirection = (Vector3.zero - currentPosition).normalized;
		CurrentSwarmState = SwarmState.Split;

		// Start speed up of origin swarm
		StartSpeedUp();

		// Add new group
		UnitValues newUnitValues = new UnitValues()
		{
			OwnerID =  GetGroupId(),
			SwarmID = swarmID,
			BoidCount = newSwarmBoidCount,
			PlayerType = isControlSwarm ? (byte) 1 : (byte) 2,
			SpawnPosition = Helpers.Vector3ToVector2(currentPosition),
			SwarmDirection = Helpers.Vector3ToVector2(SwarmDirection),
			StartIndex = 0,
			Formation = (byte)currentSwarmFormation,
			SwarmState = 1
		};

		ParentGroup.AddSwarm(newUnitValues, false);

		// Callback into split listener
		if (OnSwarmSplit != null)
		{
			OnSwarmSplit(this);
		}

		// The effect sits (strength + 1) * 2 units ahead along the heading, facing back toward the
		// swarm.
		swarmFx.SetSplitFx(currentPosition + SwarmDirection * (GetSwarmStrength() + 1) * 2, Quaternion.LookRotation(-SwarmDirection));
	}

	private void AddVisibleBoidsForNewSwarmToGroupPool(int boidCountForNewSwarm, int id)
	{
		int strengthForNewSwarm = Mathf.Max(0, GetSwarmStrength(boidCountForNewSwarm));

		// Half of the visible list moves, whatever the count split. CheckVisibleBoidCount
		// afterwards trims this half to its new count.
		int visibleNewSwarmBoidCount = boids.Count / 2;

		for (int i = 0; i < visibleNewSwarmBoidCount; i++)
		{
			ParentGroup.AddGroupPoolBoids(id, boids[i]);
		}

		// Actually remove moved boids if they exist
		for (int i = 0; i < visibleNewSwarmBoidCount; i++)
		{
			boids.RemoveAt(0);
		}

		UpdateCompleteBoidList();

		//The boids must not be removed visibly, so update the boidcount and reduce and reset the boids individually
		BoidCount = Mathf.Max(0, BoidCount - boidCountForNewSwarm);
		CheckVisibleBoidCount();
	}
	#endregion

	#region Boid Amount methods

	/// <summary>
	/// Surplus visible boids are always trimmed. Missing ones are spawned only when addBoids is
	/// set, which the Fight package does.
	/// </summary>
	private void CheckVisibleBoidCount(bool addBoids = false)
	{
		int strength = GetSwarmStrength(BoidCount);

		int visibleCount = GetVisibleBoidCountOfGivenBoidCount(BoidCount); 

		int difference = boids.Count - visibleCount;

		if (difference > 0)
		{
			RemoveVisibleBoids(Mathf.Abs(difference));
		}

		if (addBoids && difference < 0)
		{
			difference = Mathf.Abs(difference);
			for (int i = 0; i < difference; i++)
			{
				newBoidLocalPosition = GetRandomBoidLocalPosition(BoidCount);
				newBoidPosition = currentPosition + newBoidLocalPosition;

				AddVisibleBoid(BoidCount, newBoidPosition, newBoidLocalPosition, false);
			}
		}

		UpdateCompleteBoidList();
	}

	private void AddVisibleBoid(int currentBoidCount, Vector3 newInitBoidPosition, Vector3 newInitBoidLocalPosition, bool withInitDelay = true, bool firstInit = false)
	{
		// The pool type is the group's SoldierUpgrade value cast to the pool enum.
		GameObject pooledBoid = BoidPool.Instance.GetPooledObject((BoidPool.PoolType) ParentGroup.SoldierUpgrade);

		InitVisibleBoid(pooledBoid.GetComponent<Boid>(), currentBoidCount, newInitBoidPosition, newInitBoidLocalPosition, withInitDelay, firstInit);
	}

	private void InitVisibleBoid(Boid newBoid, int currentBoidCount, Vector3 newInitBoidPosition, Vector3 newInitBoidLocalPosition, bool withInitDelay = true, bool firstInit = false)
	{
		newBoid.gameObject.SetActive(true);
		newBoid.BoidSpriteRenderer.color = new Color(1f, 1f, 1f, 1f);
		newBoid.transform.SetParent(ParentGroup.transform);

		if (firstInit)
		{
			newBoid.Init(this, Boid.BoidType.Soldier, newInitBoidPosition, newInitBoidLocalPosition);
		}
		else
		{
			// On an invisible swarm the given positions are replaced by a random slot around the
			// center, and the boid is parked inactive.
			if (IsVisible)
			{
				newBoid.Init(this, newInitBoidPosition, newInitBoidLocalPosition, withInitDelay, true);
			}
			else
			{
				// Init boids on invisible swarm position
				newBoidLocalPosition = GetRandomBoidLocalPosition(BoidCount);
				newBoidPosition = currentPosition + newBoidLocalPosition;

				newBoid.Init(this, newBoidPosition, newBoidLocalPosition, false, false);

				newBoid.gameObject.SetActive(false);
			}
		}

		boids.Add(newBoid);
	}

	private void RemoveVisibleBoids(int countOfVisibleBoidsToRemove)
	{
		// Removes only when more boids remain than requested. Asking to remove 5 of 5 removes
		// none.
		if (boids.Count > countOfVisibleBoidsToRemove)
		{
			for (int i = 0; i < countOfVisibleBoidsToRemove; i++)
			{
				if (boids[i] != null)
				{
					boids[i].DeactivateIn();
				}
			}

			for (int i = 0; i < countOfVisibleBoidsToRemove; i++)
			{
				boids.RemoveAt(0);
			}
		}

		UpdateCompleteBoidList();
	}
	#endregion

	private int GetVisibleBoidCountOfGivenBoidCount(int currentBoidCount)
	{
		int strength = GetSwarmStrength(currentBoidCount);

		// Strength 0 starts its band at 0. Higher strengths start at the previous band's
		// MaxCollectableBoids.
		int minBoidCountForStrength = strength == 0 ? 0 : Balancing.Instance.MaxCollectableBoids[strength - 1];
		int maxBoidCountForStrength = Balancing.Instance.MaxCollectableBoids[strength];
		// Low quality halves the visible start and extra counts above strength 0. The start is
		// raised back to at least MaxAdditionalVisibleBoids[0].
		float minVisibleBoidsForCurrentStrength = Balancing.Instance.VisibleStartBoids[strength] * (OptionController.Instance.CurrentQuality == Enums.Quality.Low && strength > 0 ? 0.5f : 1f);
		if (OptionController.Instance.CurrentQuality == Enums.Quality.Low && strength > 0)
			minVisibleBoidsForCurrentStrength = Mathf.Max (minVisibleBoidsForCurrentStrength, Balancing.Instance.MaxAdditionalVisibleBoids [0]);
		float maxVisibleBoidsForCurrentStrength = minVisibleBoidsForCurrentStrength + Balancing.Instance.MaxAdditionalVisibleBoids[strength] * (OptionController.Instance.CurrentQuality == Enums.Quality.Low && strength > 0 ? 0.5f : 1f);

		// Helpers.FXLinear receives the count, its strength band and the visible range, and the
		// result is clamped to 0..max. At strength 1 with band 30..60 and visible 10..20, a count
		// of 45 is passed with those ranges.
		return (int)Mathf.Clamp(
			Helpers.FXLinear(
				currentBoidCount,
				minBoidCountForStrength,
				maxBoidCountForStrength,
				minVisibleBoidsForCurrentStrength,
				maxVisibleBoidsForCurrentStrength,
				false),
			0f, maxVisibleBoidsForCurrentStrength);
	}

	/// <summary>
	/// Order is soldiers, then catapults, then the hero.
	/// </summary>
	private void UpdateCompleteBoidList()
	{
		completeBoidList.Clear();
		completeBoidList.AddRange(boids);
		completeBoidList.AddRange(specialBoids);
	
		if (HasHero && ParentGroup.GetHero() != null)
			completeBoidList.Add(ParentGroup.GetHero());
	}

	// Misc methods

	private void OnPhotonInstantiate(PhotonMessageInfo info)
	{
		// Spawn data arrives as one byte array in the first instantiation slot. swarmID becomes
		// the Photon view ID and groupID the owner from the data. SwarmAtTarget starts true so the
		// swarm stands still.
		object[] instantiationData = photonView.instantiationData;

		byte[] bytes = (byte[])instantiationData[0];

		UnitValues unitValues = UnitValues.ReadBytes(bytes);

		swarmID = photonView.viewID;
		groupID = unitValues.OwnerID;

		name = "Swarm " + groupID + "_" + swarmID;

		SwarmAtTarget = true;

		unitValues.SwarmID = swarmID;

		if (unitValues.IsActive == 1)
			ShowSwarmUI(true);

		if (OnSwarmCreated != null)
		{
			OnSwarmCreated(this, unitValues);
		}

		ingameGameFeedback.RegisterSwarm(this);
	}

	public SwarmPackage GetSwarmDataPackage()
	{
		// The count is sent as a ushort.
		SwarmPackage swarmPackage = new SwarmPackage()
		{
			SwarmID = swarmID,
			SwarmAtTarget = SwarmAtTarget,
			BoidCount = (ushort)boidCount,
			SubSwarmState = (byte)CurrentSubSwarmState,
		};

		return swarmPackage;
	}

	/// <summary>
	/// A package marked at target stops any burst. Otherwise the swarm heads for the received
	/// point. The formation is always reset to Circle.
	/// </summary>
	public void InitPackage(SwarmPackage swarmPackage, Vector2 targetPoint, NetworkSwarmGroup.RequestType requestType)
	{
		SwarmAtTarget = swarmPackage.SwarmAtTarget;
		moveHost = swarmPackage.SwarmAtTarget;
		SetRotation();
		if (SwarmAtTarget)
		{
			StopSpeedUp();
		}
		else
		{
			MoveToPoint(Helpers.Vector2ToVector3(targetPoint));
		}
		ChangeFormation(Enums.ArmyFormation.Circle);
	}

	public void SetSwarmDataPackage(SwarmPackage swarmPackage, double timestamp, NetworkSwarmGroup.RequestType requestType)
	{
		CurrentSubSwarmState = (SubSwarmState)swarmPackage.SubSwarmState;

		// The difference is taken before the count changes so a positive gain can be scored on
		// Update packages.
		int diff = swarmPackage.BoidCount - boidCount;

		BoidCount = swarmPackage.BoidCount;
		ChangeFormation(Enums.ArmyFormation.Circle);

		switch (requestType)
		{
			case NetworkSwarmGroup.RequestType.Update:
				{
					if (diff > 0)
						ParentGroup.UpdateSwarmScore(diff, LeaderboardController.PointIncreaseSource.Mercenary);
					if (CurrentSubSwarmState == SubSwarmState.Invincible)
					{
						if (IsVisible)
						{
							ShowSwarmUI(true);
							ui.GetComponent<SetAlphaUI>().FadeInUI();
						}
					}
					CheckVisibleBoidCount();
					break;
				}
			case NetworkSwarmGroup.RequestType.StoppMovement:
			case NetworkSwarmGroup.RequestType.Split:
			case NetworkSwarmGroup.RequestType.RangeAttack:
				{
					CheckVisibleBoidCount();
					break;
				}
			// Only fight packages spawn missing visible boids. The others only trim.
			case NetworkSwarmGroup.RequestType.Fight:
				{
					CheckVisibleBoidCount (true);
					break;
				}
			case NetworkSwarmGroup.RequestType.Merge:
				{
					CheckVisibleBoidCount();
					if (IsVisible)
					{
						ShowSwarmUI(true);
						ui.GetComponent<SetAlphaUI>().FadeInUI();
					}
					break;
				}
			case NetworkSwarmGroup.RequestType.MoveToPoint:
				{
					CheckVisibleBoidCount();
					SetRotation();
					break;
				}
			default:
				{
					break;
				}
		}

	}

	//Get a theoretical position of the swarm after some time assuming the swarm moves in the current moving path with the current speed
	public Vector3 GetPredictedSwarmPosition(float inHowMaySeconds)
	{
		// Linear extrapolation. At 10 units per second heading (1, 0, 0), 2 seconds ahead adds 20
		// on x. A swarm at its target returns its current position.
		if (SwarmSpeedPerSecond <= 0)
			return GetSwarmPosition();
		else
			return GetSwarmPosition() + GetSwarmDirection() * SwarmSpeedPerSecond * inHowMaySeconds;
	}

	/// <summary>
	/// Determines whether this instance is alive or true, false instead
	/// </summary>
	public bool IsAlive ()
	{
		// Dead when it has no parent group or the group reports no swarms. Otherwise the active
		// state in the hierarchy decides.
		if (ParentGroup == null || ParentGroup.GetSwarmCount () == 0) {
			return false;
		}
		return gameObject.activeInHierarchy;
	}

	/// <summary>
	/// Sent as a byte in OnPhotonSerializeView, so reordering members changes what other clients
	/// read.
	/// </summary>
	public enum SwarmState
	{
		Normal,
		Split,
		RangeAttack,
		HeroRangeAttack,
		Spawn,
		MoveDestination
	}

	/// <summary>
	/// Sent as a byte in SwarmPackage. Invincible is 0 and Normal is 1, so reordering changes the
	/// wire values.
	/// </summary>
	public enum SubSwarmState
	{
		Invincible,
		Normal,
		Collided,
		OutOfBounds,
		Glowing
	}

	/// <summary>
	/// Current value is kept in currentSwarmAnimation and reapplied to boids adopted after merges
	/// and fights.
	/// </summary>
	public enum SwarmAnimation
	{
		Idle,
		Move,
		Fight,
		RangeAttack,
		BoidDeath,
		Collect
	}
}
