using System.Collections.Generic;
using System.Linq;
using BehaviorDesigner.Runtime;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Provides awareness for Ai about its surroundings.
/// </summary>
[System.Serializable]
public class AiVision : MonoBehaviour
{
    /// <summary>
    /// Is AI initialized and can it be used?
    /// </summary>
    public bool IsInitialized { get; private set; } = false;    

    [SerializeField] bool DrawGizmos = false;

    /// <summary>
    /// SwarmGroupController assigned to this instance.
    /// </summary>
    [SerializeField] SwarmGroupController mySwarmGroupController;

    /// <summary>
    /// The x value is the trigger radius used when Init adds the SphereCollider, and the lookup
    /// table spreads from x to y across the group unit counts.
    /// </summary>
    [SerializeField] Vector2 visibilityRanges = new Vector2(60f, 90f); // Min and Max
    /// <summary>
    /// Indexed by group strength in UpdateAiVisionZones, so a strength of 10 or more, or below 0,
    /// throws IndexOutOfRangeException.
    /// </summary>
    float[] aiVisibilities = new float[10]; // a value per group unit count
    [SerializeField] SphereCollider sphereCollider;

    /// <summary>
    /// Fraction of the gap between swarm radius and visibility distance that marks the danger zone.
    /// Example: radius 10, visibility 60, 0.5 gives 10 + 50 * 0.5 = 35.
    /// </summary>
    [SerializeField, Range(0f, 1f)] float DangerSize = 0.5f;
    /// <summary>
    /// Same rule for the alert zone: radius 10, visibility 60, 0.75 gives 10 + 50 * 0.75 = 47.5.
    /// Keep this above DangerSize so alert reaches further than danger.
    /// </summary>
    [SerializeField, Range(0f, 1f)] float AlertSize = 0.75f;

    /// <summary>
    /// Starts Off, so the first EnableAi call goes ahead and the first DisableAi call returns
    /// early.
    /// </summary>
    AiStatus Status = AiStatus.Off;

    [SerializeField] public BehaviorTree MainAiBehaviorTree;

    /// <summary>
    /// Time stamp of the last split. At 0 the first split is allowed once the game time passes
    /// SplitCooldown.
    /// </summary>
    float lastAiSplit = 0f;

    public BotDifficulty BotDifficulty = new BotDifficulty();

    AiVisionZones visualZones = new AiVisionZones();

    /// <summary>
    /// All known enemy swarms entering the AI visibility-trigger.
    /// </summary>
    Dictionary<int, KnownEnemySwarm> knownEnemySwarms = new Dictionary<int, KnownEnemySwarm>();

    /// <summary>
    /// Field reused by GetRealDistanceToEnemySwarm so the sum of both radii is not declared again
    /// on every call.
    /// </summary>
    float radiusOffset; // cached local variable

    void OnEnable()
    {
        // Enemies destroyed while still inside the trigger never raise OnTriggerExit, so they are
        // dropped here.
        SwarmController.OnSwarmDestroyed += OnSwarmDestroyed;
        LogoAnimationCanvas.OnMatchCountdownEnded += HandleOnMatchCountdownEnded;
        // Runs on every enable. Subscriptions and the lookup table are set up only the first time,
        // but the known enemies are cleared and the zones are rebuilt each time.
        Init(mySwarmGroupController);
    }

    void OnDisable()
    {
        SwarmController.OnSwarmDestroyed -= OnSwarmDestroyed;
        LogoAnimationCanvas.OnMatchCountdownEnded -= HandleOnMatchCountdownEnded;
    }

    private void OnDestroy()
    {
        // Group subscriptions are removed here and not in OnDisable, because Init adds them only
        // once and a later enable would not add them again.
        if (mySwarmGroupController != null)
        {
            mySwarmGroupController.OnBorderCollisionDetected -= OnBorderCollisionDetected;
            mySwarmGroupController.OnSwarmGroupStrengthChanged -= OnSwarmGroupStrengthChanged;
            mySwarmGroupController.OnEnteredRangeAttackZone -= OnEnteredRangeAttackZone;
        }
    }

    private void HandleOnMatchCountdownEnded()
    {
        if (MainAiBehaviorTree != null)
        {
            MainAiBehaviorTree.SendEvent("OnMatchCountdownEnded");
        }
    }

    /// <summary>
    /// Initialises the Ai for this instance.
    /// </summary>
    /// <param name="swarmGroupController">Swarm group controller.</param>
    public void Init(SwarmGroupController swarmGroupController)
    {
        // Forget earlier sightings. The trigger raises OnTriggerEnter again for swarms that are
        // still inside.
        knownEnemySwarms.Clear();

        // One-time setup. A second call skips it, so the collider, the Rigidbody and the event
        // handlers are never added twice.
        if (!IsInitialized)
        {
            // A controller found in Awake wins over the argument.
            if (mySwarmGroupController == null)
            {
                mySwarmGroupController = swarmGroupController;
            }

            if (sphereCollider == null)
            {
                sphereCollider = gameObject.AddComponent<SphereCollider>();
                // Starting radius only. OnSwarmGroupStrengthChanged replaces it with the
                // visibility for the current strength.
                sphereCollider.radius = visibilityRanges.x;
                sphereCollider.isTrigger = true;
            }

            // set to AiVision
            gameObject.layer = LayerMask.NameToLayer("AiVision");

            // add rigidbody - need this for the collision triggers
            if (GetComponent<Rigidbody>() == null)
            {
                // Unity sends trigger messages only when one of the colliders has a Rigidbody.
                // Kinematic keeps physics from moving the object.
                Rigidbody body = gameObject.AddComponent<Rigidbody>();
                body.isKinematic = true;
            }

            if (BehaviorManager.instance != null)
            {
                BehaviorManager.instance.UpdateInterval = UpdateIntervalType.SpecifySeconds;
                // Behavior Designer then ticks every tree every 0.2 seconds instead of every
                // frame. This setting is shared by all bots.
                BehaviorManager.instance.UpdateIntervalSeconds = 0.2f;
            }
            else
            {
                // This is overwritten by the unconditional assignment at the end of Init.
                IsInitialized = false;
            }

            mySwarmGroupController.OnBorderCollisionDetected += OnBorderCollisionDetected;
            mySwarmGroupController.OnSwarmGroupStrengthChanged += OnSwarmGroupStrengthChanged;
            mySwarmGroupController.OnEnteredRangeAttackZone += OnEnteredRangeAttackZone;

            // Must run before UpdateAiVisionZones, which reads the table.
            UpdateAiVisibilityLut();
        }

        // Runs on every Init because group strength may have changed since the last enable.
        UpdateAiVisionZones();

        IsInitialized = true;
    }

    /// <summary>
    /// Create a lookup table for visibilities for a faster access of visibilities at runtime.
    /// </summary>
    private void UpdateAiVisibilityLut()
    {
        for (int i = 0; i < aiVisibilities.Length; i++)
        {
            // Maps group strength i (0 to 9) as i + 1 across the range 1 to 10 onto the min and
            // max visibility.
            aiVisibilities[i] = Helpers.FXLinear(i + 1, 1, 10, visibilityRanges.x, visibilityRanges.y);
        }
    }

    /// <summary>
    /// Enables Ai.
    /// </summary>
    public void EnableAi()
    {
        // Repeated calls do nothing. Status changes only when the tree and the collider are both
        // present.
        if (Status == AiStatus.On)
        {
            return;
        }

        if (MainAiBehaviorTree != null)
        {
            MainAiBehaviorTree.EnableBehavior();
        }
        else
        {
            // Returns before changing Status, so a later call tries again.
            DebugController.LogWarning("Failed to enable Ai on '" + mySwarmGroupController.name + "', MainAiBehaviorTree is null!");
            return;
        }

        if (sphereCollider)
        {
            sphereCollider.enabled = true;
        }
        else
        {
            DebugController.LogWarning($"Failed to enable Ai, SphereCollider is null!");
            return;
        }

        enabled = true;

        Status = AiStatus.On;
    }

    /// <summary>
    /// Disables Ai.
    /// </summary>
    public void DisableAi()
    {
        if (Status == AiStatus.Off)
        {
            return;
        }

        if (MainAiBehaviorTree != null)
        {
            MainAiBehaviorTree.DisableBehavior();
        }

        if (sphereCollider)
        {
            sphereCollider.enabled = false;
        }

        enabled = false;

        Status = AiStatus.Off;
    }

    public float GetAiVisualDistance(AiVisualDistance type)
    {
        switch (type)
        {
            case AiVisualDistance.Visibility:
                return GetVisibilityRange();
            case AiVisualDistance.Alert:
                return GetAlertDistance();
            case AiVisualDistance.Danger:
                return GetDangerDistance();
            default:
                // Unknown types give 0, so no enemy falls within that distance.
                return 0;
        }
    }

    /// <summary>
    /// Gets called when group strength has changed, need to update the visibility trigger then.
    /// </summary>
    /// <param name="newGroupStrength">New group strength.</param>
    private void OnSwarmGroupStrengthChanged(int newGroupStrength)
    {
        // The zones are rebuilt first, so the trigger radius uses the new strength.
        UpdateAiVisionZones();
        sphereCollider.radius = GetVisibilityRange();
    }

    /// <summary>
    /// Gets called when group hits the border of the world.
    /// </summary>
    /// <param name="borderNormal">Normal direction of the point that was hit by the group.</param>
    private void OnBorderCollisionDetected(Vector3 borderNormal)
    {
        if (MainAiBehaviorTree != null)
        {
            MainAiBehaviorTree.SendEvent<object>("OnBorderCollision", borderNormal);
        }
    }

    /// <summary>
    /// Gets called when entered minimum range to another swarm.
    /// </summary>
    private void OnEnteredRangeAttackZone()
    {
        if (MainAiBehaviorTree != null)
        {
            MainAiBehaviorTree.SendEvent("OnEnteredRangeAttackZone");
        }
    }

    void Awake()
    {
        // Runs before OnEnable, so Init normally gets the controller from the parent.
        mySwarmGroupController = GetComponentInParent<SwarmGroupController>();

        if (mySwarmGroupController == null)
        {
            Debug.LogWarning("Failed to find SwarmGroupController!");
        }
    }

    private void OnSwarmDestroyed(int swarmid, Vector3 origin)
    {
        RemoveEnemySwarm(swarmid);
    }

    /// <summary>
    /// Gets called when an object enters trigger zone.
    /// </summary>
    /// <param name="collider">An other object.</param>
    void OnTriggerEnter(Collider collider)
    {
        // Only colliders on the Swarm layer can be armies.
        if (collider.gameObject.layer != LayerMask.NameToLayer("Swarm"))
        {
            return;
        }

        SwarmCollider enemySwarmCollider = collider.gameObject.GetComponent<SwarmCollider>();

        if (enemySwarmCollider == null)
        {
            return;
        }

        // Prevent that we count our own entries
        if (enemySwarmCollider.CurrentSwarmController.GetGroupId() == mySwarmGroupController.GetGroupId())
        {
            return;
        }

        // ignore inactive swarms
        if (!enemySwarmCollider.gameObject.activeInHierarchy)
        {
            return;
        }

        AddEnemySwarm(enemySwarmCollider.CurrentSwarmController);
    }

    /// <summary>
    /// Gets called when an object leaves trigger zone.
    /// </summary>
    /// <param name="collider">An other object.</param>
    void OnTriggerExit(Collider collider)
    {
        if (collider.gameObject.layer != LayerMask.NameToLayer("Swarm"))
        {
            return;
        }

        SwarmCollider enemySwarmCollider = collider.gameObject.GetComponent<SwarmCollider>();

        if (enemySwarmCollider == null)
        {
            return;
        }

        // Prevent that we count our own entries
        if (enemySwarmCollider.CurrentSwarmController.GetGroupId() == mySwarmGroupController.GetGroupId())
        {
            return;
        }

        RemoveEnemySwarm(enemySwarmCollider.CurrentSwarmController.GetSwarmId());
    }

    /// <summary>
    /// Adds known enemy swarm to list
    /// </summary>
    /// <param name="enemySwarmController"></param>
    void AddEnemySwarm(SwarmController enemySwarmController)
    {
        // Each swarm id is added only once, even if the swarm has several colliders in range.
        if (!knownEnemySwarms.ContainsKey(enemySwarmController.GetSwarmId()))
        {
            KnownEnemySwarm newKnownEnemySwarm = new KnownEnemySwarm()
            {
                Id = enemySwarmController.GetSwarmId(),
                Swarm = enemySwarmController
            };

            knownEnemySwarms.Add(newKnownEnemySwarm.Id, newKnownEnemySwarm);
        }
    }

    /// <summary>
    /// Remove known enemy swarm from list
    /// </summary>
    /// <param name="swarmId">Id of swarm.</param>
    void RemoveEnemySwarm(int swarmId)
    {
        if (knownEnemySwarms.ContainsKey(swarmId))
        {
            knownEnemySwarms.Remove(swarmId);
        }
    }

    /// <summary>
    /// Get square distance between own swarm and enemy swarm.
    /// </summary>
    /// <param name="enemySwarm">Enemy swarm.</param>
    /// <returns>Distance.</returns>
    float GetSquareMagnitudeToEnemySwarm(KnownEnemySwarm enemySwarm)
    {
        // Squared distance is enough for ranking which enemy is closest, and it skips the square
        // root.
        return (enemySwarm.Swarm.GetSwarmPosition() - mySwarmGroupController.GetGroupCenter()).sqrMagnitude;
    }

    /// <summary>
    /// Get the real distance between own swarm and enemy swarm.
    /// </summary>
    /// <param name="enemySwarm">Enemy swarm.</param>
    /// <returns>Distance.</returns>
    public float GetRealDistanceToEnemySwarm(KnownEnemySwarm enemySwarm)
    {
        return GetRealDistanceToEnemySwarm(enemySwarm.Swarm);
    }

    /// <summary>
    /// Get the real distance between own swarm and enemy swarm.
    /// </summary>
    /// <param name="enemySwarm">Enemy swarm.</param>
    /// <returns>Distance.</returns>
    public float GetRealDistanceToEnemySwarm(SwarmController enemySwarm, bool centerTocenter = false)
    {
        // use center to center distance
        if (centerTocenter)
        {
            return Vector3.Distance(enemySwarm.GetSwarmPosition(), mySwarmGroupController.GetGroupCenter());
        }

        // use real distance
        radiusOffset = mySwarmGroupController.GetWholeSwarmGroupRadius();
        // Distance from edge to edge: center distance minus both radii. This turns negative when
        // the two swarms overlap.
        radiusOffset += enemySwarm.GetRadius();

        return Vector3.Distance(enemySwarm.GetSwarmPosition(), mySwarmGroupController.GetGroupCenter()) - radiusOffset;
    }

    /// <summary>
    /// Gets all enemy swarms.
    /// </summary>
    /// <returns>List of KnownEnemySwarm.</returns>
    public List<KnownEnemySwarm> GetKnownEnemySwarms()
    {
        // Returns a copy, so callers can change the list without touching the dictionary.
        return knownEnemySwarms.Values.ToList();
    }

    public int GetNumberOfVisibleEnemies()
    {
        if (knownEnemySwarms.Count == 0)
        {
            return 0;
        }

        // NOTE: hidden swarms should not be counted

        return knownEnemySwarms.Values.Count(knownEnemySwarm => !knownEnemySwarm.Swarm.IsHiddenInTrees);
    }

    public bool IsSwarmVisible(SwarmController targetSwarm)
    {
        // NOTE: hidden swarms should not be counted

        foreach (KnownEnemySwarm swarm in knownEnemySwarms.Values)
        {
            if (swarm.Swarm.GetSwarmId() != targetSwarm.GetSwarmId())
            {
                continue;
            }

            // The first entry with a matching id decides the result. Ids are unique dictionary
            // keys.
            return !swarm.Swarm.IsHiddenInTrees;
        }

        return false;
    }

    public KnownEnemySwarm GetClosestEnemySwarmInSight()
    {
        KnownEnemySwarm closest = null;
        float tempDistance = Mathf.Infinity;

        foreach (KnownEnemySwarm knownEnemy in knownEnemySwarms.Values)
        {
            // Computed before the hidden check, so this value is also calculated for hidden
            // swarms.
            float distance = GetSquareMagnitudeToEnemySwarm(knownEnemy);

            // NOTE: we should not think of hidden enemy swarms
            if (knownEnemy.Swarm.IsHiddenInTrees)
            {
                continue;
            }

            if (distance < tempDistance)
            {
                closest = knownEnemy;
                tempDistance = distance;
            }
        }

        return closest;
    }

    /// <summary>
    /// Get closest enemy in sight.
    /// </summary>
    public KnownEnemySwarm GetClosestMostDangerousEnemyInSight(bool mustBeHuman = false)
    {
        KnownEnemySwarm closest = null;
        float tempDistance = Mathf.Infinity;

        if (knownEnemySwarms.Count == 0)
        {
            return null;
        }

        foreach (KnownEnemySwarm knownEnemy in knownEnemySwarms.Values)
        {
            // NOTE: we should not think of hidden enemy swarms
            if (knownEnemy.Swarm.IsHiddenInTrees)
            {
                continue;
            }

            // reject non-human swarms if we only care about human players
            if (mustBeHuman && !knownEnemy.Swarm.ParentGroup.IsPlayerGroup())
            {
                continue;
            }

            // reject non-threatening enemy swarms
            if (!IsEnemySwarmDangerous(knownEnemy))
            {
                continue;
            }

            float distance = GetSquareMagnitudeToEnemySwarm(knownEnemy);

            // The closest == null check makes the first match win even when its squared distance
            // is infinite.
            if (closest == null || distance < tempDistance)
            {
                closest = knownEnemy;
                tempDistance = distance;
            }
        }

        return closest;
    }

    /// <summary>
    /// Get closest weak enemy in sight. Ignores enemies that are more dangerous or as strong as itself.
    /// </summary>
    public KnownEnemySwarm GetClosestWeakEnemyInSight()
    {
        KnownEnemySwarm closest = null;
        float tempDistance = Mathf.Infinity;

        if (knownEnemySwarms.Count == 0)
        {
            return null;
        }

        foreach (KnownEnemySwarm knownEnemy in knownEnemySwarms.Values)
        {
            // NOTE: we should not think of hidden enemy swarms
            if (knownEnemy.Swarm.IsHiddenInTrees)
            {
                continue;
            }

            // only count weak enemies
            if (IsEnemySwarmDangerous(knownEnemy))
            {
                continue;
            }

            float distance = GetSquareMagnitudeToEnemySwarm(knownEnemy);

            if (closest == null || distance < tempDistance)
            {
                closest = knownEnemy;
                tempDistance = distance;
            }
        }

        return closest;
    }

    /// <summary>
    /// Gets the biggest known enemy swarm.
    /// </summary>
    /// <returns></returns>
    public KnownEnemySwarm GetBiggestKnownEnemySwarm()
    {
        KnownEnemySwarm biggest = null;
        // Starts at 0, so swarms with strength 0 or less are never returned. Hidden swarms are
        // included here.
        float size = 0;

        if (knownEnemySwarms.Count == 0)
        {
            return null;
        }

        foreach (KnownEnemySwarm knownEnemy in knownEnemySwarms.Values)
        {
            if (knownEnemy.Swarm.GetSwarmStrength() > size)
            {
                biggest = knownEnemy;
                size = biggest.Swarm.GetSwarmStrength();
            }
        }

        return biggest;
    }

    public SwarmController GetClosestThreateningEnemy()
    {
        if (knownEnemySwarms.Count == 0)
        {
            return null;
        }

        KnownEnemySwarm closestEnemySwarm = GetClosestMostDangerousEnemyInSight();

        if (closestEnemySwarm == null)
        {
            return null;
        }

        // Stores the distance on the shared KnownEnemySwarm entry, and other callers can see it.
        closestEnemySwarm.Distance = GetRealDistanceToEnemySwarm(closestEnemySwarm);

        // A dangerous enemy counts only while it is within the alert distance, measured from edge
        // to edge.
        return closestEnemySwarm.Distance <= GetAlertDistance() ? closestEnemySwarm.Swarm : null;
    }

    public List<KnownEnemySwarm> GetAllDangerousEnemySwarms(AiVisualDistance distance)
    {
        List<KnownEnemySwarm> dangerousEnemies = new List<KnownEnemySwarm>();

        if (GetNumberOfVisibleEnemies() == 0)
        {
            return dangerousEnemies;
        }

        foreach (KnownEnemySwarm enemy in knownEnemySwarms.Values)
        {
            if (enemy.Swarm.IsHiddenInTrees)
            {
                continue;
            }

            // Only strength decides here. The distance limit comes from the requested zone instead
            // of facing or danger range.
            if (!IsEnemySwarmDangerous(enemy.Swarm, true))
            {
                continue;
            }

            enemy.Distance = GetRealDistanceToEnemySwarm(enemy);

            if (enemy.Distance <= GetAiVisualDistance(distance))
            {
                dangerousEnemies.Add(enemy);
            }
        }

        // Sorted nearest first by edge distance.
        dangerousEnemies.Sort((enemy1, enemy2) => enemy1.Distance.CompareTo(enemy2.Distance));

        return dangerousEnemies;
    }

    /// <summary>
    /// Gets a value indicating whether this instance is dangerous to my swarm.
    /// </summary>
    /// <param name="knownEnemySwarm">Is considered swarm dangerous to mine.</param>
    /// <returns></returns>
    public bool IsEnemySwarmDangerous(KnownEnemySwarm knownEnemySwarm)
    {
        return IsEnemySwarmDangerous(knownEnemySwarm.Swarm);
    }

    public bool IsEnemySwarmDangerous(SwarmController otherSwarm, bool onlyStrength = false)
    {
        if (otherSwarm == null)
        {
            return false;
        }

        // check if we talk about our own swarm
        if (otherSwarm.GetGroupId() == mySwarmGroupController.GetGroupId())
        {
            return false;
        }

        // an enemy without energy is no threat
        if (otherSwarm.ParentGroup.CurrentSwarmEnergy.IsInNoEnergyState)
        {
            return false;
        }

        // Equal strength does not count as a threat, so only a strictly stronger enemy is
        // dangerous.
        if (otherSwarm.GetSwarmStrength() <= mySwarmGroupController.GetGroupStrength())
        {
            return false;
        }

        // strength is all that matters
        if (onlyStrength)
        {
            return true;
        }

        // check if enemy is facing me
        if (IsEnemyFacingMe(mySwarmGroupController, otherSwarm))
        {
            return true;
        }

        // check if enemy is close enough
        if (GetRealDistanceToEnemySwarm(otherSwarm) <= GetDangerDistance())
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns <c>true</c> if enemy swarm is in front of my swarm group.
    /// </summary>
    public static bool IsFacingEnemy(SwarmGroupController mySwarmGroupController, SwarmController enemySwarm, float fov = 45f)
    {
        return IsFacingEnemy(mySwarmGroupController.GetGroupCenter(), mySwarmGroupController.GetSwarmDirection(), enemySwarm, fov);
    }

    /// <summary>
    /// Returns <c>true</c> if enemy swarm is in front of my swarm.
    /// </summary>
    public static bool IsFacingEnemy(SwarmController mySwarmController, SwarmController enemySwarm, float fov = 45f)
    {
        return IsFacingEnemy(mySwarmController.GetSwarmPosition(), mySwarmController.GetSwarmDirection(), enemySwarm, fov);
    }

    /// <summary>
    /// Returns <c>true</c> if enemy swarm is in front of my swarm.
    /// </summary>
    public static bool IsFacingEnemy(Vector3 myPosition, Vector3 myDirection, SwarmController enemySwarm, float fov = 45f)
    {
        Vector3 directionOfEnemy = enemySwarm.GetSwarmPosition() - myPosition;
        Vector3 forward = myDirection;
        // Vector3.Angle gives 0 to 180 degrees, so fov is the half-angle of the cone. The default
        // 45 allows a 90 degree cone.
        return Vector3.Angle(directionOfEnemy, forward) < fov;
    }

    /// <summary>
    /// Returns <c>true</c> if enemy swarm is facing my swarm group.
    /// </summary>
    public static bool IsEnemyFacingMe(SwarmGroupController mySwarmGroupController, SwarmController enemySwarm, float fov = 45f)
    {
        return IsEnemyFacingMe(mySwarmGroupController.GetGroupCenter(), enemySwarm, fov);
    }

    /// <summary>
    /// Returns <c>true</c> if enemy swarm is facing my swarm.
    /// </summary>
    public static bool IsEnemyFacingMe(SwarmController mySwarmController, SwarmController enemySwarm, float fov = 45f)
    {
        return IsEnemyFacingMe(mySwarmController.GetSwarmPosition(), enemySwarm, fov);
    }

    /// <summary>
    /// Returns <c>true</c> if enemy swarm is facing the given position.
    /// </summary>
    public static bool IsEnemyFacingMe(Vector3 myPosition, SwarmController enemySwarm, float fov = 45f)
    {
        // Direction from the enemy toward us, compared with the enemy's own heading.
        Vector3 directionOfEnemy = myPosition - enemySwarm.GetSwarmPosition();
        Vector3 forward = enemySwarm.GetSwarmDirection();
        return Vector3.Angle(directionOfEnemy, forward) < fov;
    }

    /// <summary>
    /// Gets a value indicating whether this instance has any known visible weak enemy swarms.
    /// </summary>
    /// <returns>Returns a value indicating whether this instance has visible weak enemy swarms.</returns>
    public bool IsAnWeakEnemyVisible()
    {
        if (knownEnemySwarms.Count == 0)
        {
            return false;
        }

        foreach (KnownEnemySwarm knownEnemySwarm in knownEnemySwarms.Values)
        {
            // NOTE: we should not see hidden enemy swarms
            if (knownEnemySwarm.Swarm.IsHiddenInTrees)
            {
                continue;
            }

            // only count weak enemies
            if (!IsEnemySwarmDangerous(knownEnemySwarm))
            {
                return true;
            }
        }

        return false;
    }

    void UpdateAiVisionZones()
    {
        if (TutorialController.Instance != null && TutorialController.Instance.IsInTutorial)
        {
            // In the tutorial the last table entry, the widest range, is always used.
            visualZones.VisibilityDistance = aiVisibilities[aiVisibilities.Length - 1];
        }
        else
        {
            // Uses group strength as the table index. It must be between 0 and 9.
            visualZones.VisibilityDistance = aiVisibilities[mySwarmGroupController.GetGroupStrength()];
        }

        visualZones.SwarmRadius = Balancing.Instance.SwarmRadius[mySwarmGroupController.GetGroupStrength()];

        // Alert and danger distances scale only the ring between our own radius and the visibility
        // edge, so both stay at least SwarmRadius.
        float visibilityNormed = visualZones.VisibilityDistance - visualZones.SwarmRadius;
        visualZones.AlertDistance = visualZones.SwarmRadius + (visibilityNormed * AlertSize);
        visualZones.DangerDistance = visualZones.SwarmRadius + (visibilityNormed * DangerSize);
    }

    public float GetVisibilityRange()
    {
        return visualZones.VisibilityDistance;
    }

    public float GetAlertDistance()
    {
        return visualZones.AlertDistance;
    }

    public float GetDangerDistance()
    {
        return visualZones.DangerDistance;
    }

    public float GetGroupRadius()
    {
        return visualZones.SwarmRadius;
    }

    public float GetNextPossibleAiSplitTime()
    {
        return lastAiSplit + BotDifficulty.SkillSet.SplitCooldown;
    }

    public void SetLastAiSplitTime(float time)
    {
        lastAiSplit = time;
    }

    public int GetSplitArmyThreshold()
    {
        return BotDifficulty.SkillSet.SplitSwarmStrengthThreshold;
    }

    public bool OnlySplitArmyIfBiggestAround()
    {
        return BotDifficulty.SkillSet.OnlySplitIfBiggestAround;
    }

    public float GetMinEnergyPercentLeftAfterSplitRequirement()
    {
        return BotDifficulty.SkillSet.MinEnergyPercentLeftAfterSplit;
    }

    /// <summary>
    /// Gets called when Unity needs to update gizmos
    /// </summary>
    void OnDrawGizmos()
    {
        if (!DrawGizmos || mySwarmGroupController == null)
        {
            return;
        }

        // Rebuilds the zones so changes made in the inspector show in the editor. This also writes
        // to the live zone values.
        UpdateAiVisionZones();

        float alpha = 1.0f;
        Color color;

        color = Color.green; color.a = alpha;
        Gizmos.color = color;
        Gizmos.DrawWireSphere(transform.position, GetVisibilityRange());

        color = Color.yellow; color.a = alpha;
        Gizmos.color = color;
        Gizmos.DrawWireSphere(transform.position, visualZones.AlertDistance);

        color = Color.red; color.a = alpha;
        Gizmos.color = color;
        Gizmos.DrawWireSphere(transform.position, visualZones.DangerDistance);

        color = Color.white; color.a = alpha;
        Gizmos.color = color;
        Gizmos.DrawWireSphere(transform.position, visualZones.SwarmRadius);
    }

    enum AiStatus
    {
        On = 0,
        Off = 1,
    }
}

/// <summary>
/// Class for known enemy swarms.
/// </summary>
public class KnownEnemySwarm
{
    public int Id;
    public SwarmController Swarm;
    public float Distance;
}

public class AiVisionZones
{
    /// <summary>
    /// Radius of my swarm.
    /// </summary>
    public float SwarmRadius;

    /// <summary>
    /// Visibility range of my swarm.
    /// </summary>
    public float VisibilityDistance;

    /// <summary>
    /// Alert zone
    /// </summary>
    public float AlertDistance;

    /// <summary>
    /// Danger zone
    /// </summary>
    public float DangerDistance;
}
