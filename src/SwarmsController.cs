/*
 * Keeps the list of swarm groups and referees contact between swarms of different groups.
 * Colliders report contact through StartSwarmCollision and StopSwarmCollision. On contact, enemy
 * swarms add each other to their stay-away lists, feedback events fire on every client, and only
 * the master client picks a winner and passes the result to the winning group through
 * SendFightSwarms. Separation removes the stay-away entries after five seconds. The class also
 * completes merges of two swarms from one group and tracks the local player's group for position
 * and size queries.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class SwarmsController : MonoBehaviour {
    public delegate void OnPlayerSwarmSpawnHandler();
    /// <summary>
    /// Raised from SetPlayerGroup only when the group's Photon owner is the local player.
    /// </summary>
    public static event OnPlayerSwarmSpawnHandler OnPlayerSwarmSpawn;

    public delegate void OnEnemyArmyCollisionHandler(SwarmController swarm1, SwarmController swarm2, Vector3 origin);
    /// <summary>
    /// Raised on every client for each accepted enemy contact, before the fight is resolved on the
    /// master only.
    /// </summary>
    public static event OnEnemyArmyCollisionHandler OnEnemyArmyCollision;

    public delegate void OnEnemyArmySeparationHandler(SwarmController swarm1, SwarmController swarm2, Vector3 origin);
    public static event OnEnemyArmySeparationHandler OnEnemyArmySeparation;

    public delegate void OnSwarmWinsFightHandler(int ownerId, Vector3 origin);
    /// <summary>
    /// The win and loss events carry the group id of the side concerned and the collision point.
    /// </summary>
    public static event OnSwarmWinsFightHandler OnSwarmWinsFight;

    public delegate void OnSwarmLoosesFightHandler(int ownerId, Vector3 origin);
    public static event OnSwarmLoosesFightHandler OnSwarmLoosesFight;

    [SerializeField]
    private GameObject groupPrefab;

    /// <summary>
    /// OnEnable replaces this with an empty list that AddGroup fills; the loops here that
    /// null-check entries skip destroyed groups.
    /// </summary>
    [SerializeField]
    private List<SwarmGroupController> swarmGroups;

    public static SwarmsController Instance;

    public int PlayerGroupId;

    public int LastWinningSwarmGroup = 0;

    public bool ShowSwarmEnergyFeedback;
    public bool ShowFightDamageFeedback;
    public bool ShowBoidPickupFeedback;

    private SwarmGroupController playerSwarmGroup;
    private GameObject playerSwarmCenter;

    /// <summary>
    /// Only the master client changes movement and sets the idle animation; on other clients the
    /// outer loop has no effect.
    /// </summary>
    public void FrezzeSwarms(bool isFreezed) {
        for (int j = 0; j < GetAllSwarmGroups().Count; j++) {
            SwarmGroupController swarmGroupController = GetAllSwarmGroups()[j];
            if (PhotonNetwork.isMasterClient) {
                for (int i = 0; i < swarmGroupController.GetSwarms().Count; i++) {
                    SwarmController swarm = swarmGroupController.GetSwarms()[i];
                    swarm.CanMoveSwarm = !isFreezed;
                    swarm.SetAnimationToBoids(SwarmController.SwarmAnimation.Idle, Vector3.up);
                }
            }
        }
    }

    /// <summary>
    /// What will happen if two swarms collide
    /// </summary>
    /// <param name="swarmCollider1"> first SwarmCollider component</param>
    /// <param name="swarmCollider2"> second SwarmCollider component </param>
    public void StartSwarmCollision(SwarmCollider swarmCollider1, SwarmCollider swarmCollider2) {
        if (swarmCollider1.CurrentSwarmController == null || swarmCollider2.CurrentSwarmController == null) {
            return;
        }
        // Mutual stay-away entries are added before the duplicate guard below, so whichever side
        // reports first already separates both swarms, and Contains keeps each entry single.
        if (swarmCollider1.CurrentSwarmController.GetGroupId() != swarmCollider2.CurrentSwarmController.GetGroupId()) {
            if (!swarmCollider1.CurrentSwarmController.StayAwayFromThisSwarms.Contains(swarmCollider2.CurrentSwarmController)) {
                swarmCollider1.CurrentSwarmController.StayAwayFromThisSwarms.Add(swarmCollider2.CurrentSwarmController);
            }
            if (!swarmCollider2.CurrentSwarmController.StayAwayFromThisSwarms.Contains(swarmCollider1.CurrentSwarmController)) {
                swarmCollider2.CurrentSwarmController.StayAwayFromThisSwarms.Add(swarmCollider1.CurrentSwarmController);
            }
        }

        // Each contact is reported from both colliders, and only the call whose first group id is
        // not larger continues. Same-group pairs pass this check but stop at the group check
        // below.
        if (swarmCollider1.CurrentSwarmController.ParentGroup.GetGroupId() > swarmCollider2.CurrentSwarmController.ParentGroup.GetGroupId()) {
            //we prevent the event to be registered two times
            return;
        }

        // From here on the pair follows the order held by SwarmCollision rather than the argument
        // order.
        SwarmCollision swarmCollision = new SwarmCollision(swarmCollider1, swarmCollider2);
        swarmCollider1 = swarmCollision.SwarmCollider1;
        swarmCollider2 = swarmCollision.SwarmCollider2;

        SwarmController swarm1 = swarmCollision.SwarmCollider1.CurrentSwarmController;
        SwarmController swarm2 = swarmCollision.SwarmCollider2.CurrentSwarmController;

        if (swarm1.GetGroupId() == swarm2.GetGroupId()) {
            return;
        }
        // Invincible swarms neither fight nor trigger collision feedback.
        if (swarm1.CurrentSubSwarmState == SwarmController.SubSwarmState.Invincible || swarm2.CurrentSubSwarmState == SwarmController.SubSwarmState.Invincible) {
            return;
        }

        Vector3 collisionCenter = GetArmyCollisionCenter(swarm1, swarm2);

        //send fight feedback - when the soldiers are near to each other and fighting
        if (OnEnemyArmyCollision != null) {
            OnEnemyArmyCollision(swarm1, swarm2, collisionCenter);
        }

        // The feedback above runs on all clients, but the outcome is decided only by the master.
        if (!PhotonNetwork.isMasterClient) {
            return;
        }

        int boidCount1 = swarm1.GetCurrentBoidCount();
        int boidCount2 = swarm2.GetCurrentBoidCount();

        // Effective strength is the raw level, replaced by int.MaxValue for a defending collider
        // and then by -2 when the group has no energy, which overrides defending. For example, a
        // swarm that is defending and out of energy gets -2 and loses to a level 0 swarm.
        int sStrength1 = swarm1.GetSwarmStrength(boidCount1);
        int sStrength2 = swarm2.GetSwarmStrength(boidCount2);

        //if this is defending collider he should win always
        if (swarmCollider1.CurrentColliderType == SwarmCollider.ColliderType.Defending) {
            sStrength1 = int.MaxValue;
        }
        if (swarmCollider2.CurrentColliderType == SwarmCollider.ColliderType.Defending) {
            sStrength2 = int.MaxValue;
        }

        if (swarmCollider1.CurrentSwarmController.ParentGroup.CurrentSwarmEnergy.IsInNoEnergyState) {
            sStrength1 = -2;
        }
        if (swarmCollider2.CurrentSwarmController.ParentGroup.CurrentSwarmEnergy.IsInNoEnergyState) {
            sStrength2 = -2;
        }

        // Stun is flagged when a defending side also has the higher raw level; for example, raw
        // levels 3 and 1 with swarm1 defending give a stun. The flag is passed on whichever side
        // wins.
        bool isSwarmStunned = false;
        if (sStrength1 == int.MaxValue && swarm1.GetSwarmStrength(boidCount1) > swarm2.GetSwarmStrength(boidCount2)) {
            isSwarmStunned = true;
        }
        if (sStrength2 == int.MaxValue && swarm2.GetSwarmStrength(boidCount2) > swarm1.GetSwarmStrength(boidCount1)) {
            isSwarmStunned = true;
        }

        // Ties are broken in order by effective strength, then net upgrade edge (own attack minus
        // enemy defense), then boid count. Example: with equal strength, swarm1 at attack 3 and
        // defense 1 and swarm2 at attack 2 and defense 2 give 1 against 1, so boid counts decide,
        // and an equal count goes to swarm2.
        bool firstWins;
        if (sStrength1 > sStrength2) {
            firstWins = true;
        } else if (sStrength2 > sStrength1) {
            firstWins = false;
        } else if (swarm1.SwarmUpgrades.Attack - swarm2.SwarmUpgrades.Defense > swarm2.SwarmUpgrades.Attack - swarm1.SwarmUpgrades.Defense) {
            firstWins = true;
        } else if (swarm1.SwarmUpgrades.Attack - swarm2.SwarmUpgrades.Defense < swarm2.SwarmUpgrades.Attack - swarm1.SwarmUpgrades.Defense) {
            firstWins = false;
        } else {
            firstWins = boidCount1 > boidCount2;
        }

        // The win and loss events fire before the transfer request, each with its own group id.
        if (firstWins) {
            //send fight feedback - the owner will recive feedback when his soldiers are able to win fight
            if (OnSwarmWinsFight != null) {
                OnSwarmWinsFight(swarm1.GetGroupId(), collisionCenter);
            }
            //send fight feedback - the owner will recive feedback when the army is defeated
            if (OnSwarmLoosesFight != null) {
                OnSwarmLoosesFight(swarm2.GetGroupId(), collisionCenter);
            }
            TransferBoidsFromSwarmToSwarm(swarmCollider1, swarmCollider2, isSwarmStunned);
        } else {
            //send fight feedback - the owner will recive feedback when his soldiers are able to win fight
            if (OnSwarmWinsFight != null) {
                OnSwarmWinsFight(swarm2.GetGroupId(), collisionCenter);
            }
            //send fight feedback - the owner will recive feedback when the army is defeated
            if (OnSwarmLoosesFight != null) {
                OnSwarmLoosesFight(swarm1.GetGroupId(), collisionCenter);
            }
            TransferBoidsFromSwarmToSwarm(swarmCollider2, swarmCollider1, isSwarmStunned);
        }
    }

    /// <summary>
    /// Clears the first stay-away entry found for a destroyed swarm and then stops searching.
    /// </summary>
    public void RemoveDestroyedSwarmFromStayAwayList(SwarmController swarmToRemove) {
        for (int i = 0; i < swarmGroups.Count; i++) {
            if (swarmGroups[i] == null) {
                continue;
            }
            List<SwarmController> swarms = swarmGroups[i].GetSwarms();
            for (int j = 0; j < swarms.Count; j++) {
                SwarmController swarm1 = swarms[j];
                if (swarm1 == null) {
                    continue;
                }
                if (swarm1.StayAwayFromThisSwarms.Contains(swarmToRemove)) {
                    swarm1.StayAwayFromThisSwarms.Remove(swarmToRemove);
                    return; //Swarms can be in the same list only one time
                }
            }
        }
    }

    /// <summary>
    /// Returns the point on the line from swarm1 toward swarm2 at swarm1's strength radius.
    /// Example: swarm1 at the origin, swarm2 at (10,0,0) and radius 3 give (3,0,0). If both
    /// positions are the same, the result is swarm1's position, because normalizing a zero vector
    /// yields zero.
    /// </summary>
    public static Vector3 GetArmyCollisionCenter(SwarmController swarm1, SwarmController swarm2) {
        if (swarm1 == null || swarm2 == null) {
            return Vector3.zero;
        }
        Vector3 origin = swarm1.GetSwarmPosition() + (swarm2.GetSwarmPosition() - swarm1.GetSwarmPosition()).normalized * Balancing.Instance.SwarmRadius[swarm1.GetSwarmStrength()];
        return origin;
    }

    /// <summary>
    /// Master only. It proceeds only when the first swarm's id is not larger, both swarms share a
    /// group and both are in MoveDestination.
    /// </summary>
    public void FinishMerge(SwarmController swarmController1, SwarmController swarmController2) {
        if (!PhotonNetwork.isMasterClient) {
            return;
        }

        // ensure consistent winner
        if (swarmController1.GetSwarmId() > swarmController2.GetSwarmId()) {
            return;
        }

        if (swarmController1.GetGroupId() != swarmController2.GetGroupId()) {
            return;
        }
        if (swarmController1.CurrentSwarmState != SwarmController.SwarmState.MoveDestination || swarmController2.CurrentSwarmState != SwarmController.SwarmState.MoveDestination) {
            return;
        }
        SwarmGroupController swarmGroupController = GetGroupByID(swarmController1.GetGroupId());
        if (swarmGroupController != null) {
            //we need to ensure that the swarm with corresponding hero will absorb the second one
            if (swarmController1.HasHero) {
                swarmGroupController.FinishMergeSwarms(swarmController1, swarmController2);
            } else {
                swarmGroupController.FinishMergeSwarms(swarmController2, swarmController1);
            }
        }
    }

    /// <summary>
    /// Sends only the two swarm ids and the stun flag to the winning group and leaves the transfer
    /// itself to SendFightSwarms.
    /// </summary>
    private void TransferBoidsFromSwarmToSwarm(SwarmCollider swarmWinningCollider, SwarmCollider swarmLosingCollider, bool isSwarmStunned) {
        SwarmController swarmWinningController = swarmWinningCollider.CurrentSwarmController;
        SwarmGroupController swarmGroupController = GetGroupByID(swarmWinningController.ParentGroup.GetGroupId());
        if (swarmGroupController != null) {
            SwarmController swarmLosingController = swarmLosingCollider.CurrentSwarmController;
            swarmGroupController.SendFightSwarms(swarmWinningController.GetSwarmId(), swarmLosingController.GetSwarmId(), isSwarmStunned);
        }
    }

    /// <summary>
    /// Not limited to the master: every client schedules the delayed stay-away removal and raises
    /// the separation event.
    /// </summary>
    public void StopSwarmCollision(SwarmCollider swarmCollider1, SwarmCollider swarmCollider2) {
        SwarmController swarmController1 = swarmCollider1.CurrentSwarmController;
        SwarmController swarmController2 = swarmCollider2.CurrentSwarmController;

        StartCoroutine(RemoveStayAwayFromThisSwarm(swarmController1, swarmController2));

        Vector3 collisionCenter = GetArmyCollisionCenter(swarmController1, swarmController2);

        //send separation feedback - when the armies move apart
        if (OnEnemyArmySeparation != null) {
            OnEnemyArmySeparation(swarmController1, swarmController2, collisionCenter);
        }
    }

    private IEnumerator RemoveStayAwayFromThisSwarm(SwarmController swarmController1, SwarmController swarmController2) {
        // prevent rapid separation + re-collision
        yield return new WaitForSeconds(5f);
        swarmController1.StayAwayFromThisSwarms.Remove(swarmController2);
        swarmController2.StayAwayFromThisSwarms.Remove(swarmController1);
    }

    void Awake() {
        Instance = this;
    }

    /// <summary>
    /// Stores the group and its GameObject for the player queries below, and fires the spawn event
    /// only when the local player owns the group.
    /// </summary>
    public void SetPlayerGroup(SwarmGroupController groupController) {
        playerSwarmGroup = groupController;
        playerSwarmCenter = groupController.gameObject;
        if (OnPlayerSwarmSpawn != null && groupController.photonView.ownerId == PhotonNetwork.player.ID) {
            OnPlayerSwarmSpawn();
        }
    }

    public SwarmGroupController GetSwarmGroupByID(int groupID) {
        for (int i = 0; i < swarmGroups.Count; i++) {
            if (swarmGroups[i] == null) {
                continue;
            }

            if (swarmGroups[i].GetGroupId() == groupID) {
                return swarmGroups[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the live list, so changes made by callers affect this registry.
    /// </summary>
    public List<SwarmGroupController> GetAllSwarmGroups() {
        return swarmGroups;
    }

    public void AddGroup(SwarmGroupController swarmGroupController) {
        swarmGroups.Add(swarmGroupController);
    }

    public void RemoveGroup(SwarmGroupController swarmGroupController) {
        swarmGroups.Remove(swarmGroupController);
    }

    /// <summary>
    /// The Unity null check on the stored GameObject makes a missing or destroyed player group
    /// return the origin.
    /// </summary>
    public Vector3 GetPlayerSwarmCenterPosition() {
        if (playerSwarmCenter == null) {
            return Vector3.zero;
        }
        return playerSwarmGroup.GetGroupCenter();
    }

    /// <summary>
    /// Expects SetPlayerGroup to have been called first.
    /// </summary>
    public int GetPlayerSwarmCount() {
        return playerSwarmGroup.GetSwarmCount();
    }

    /// <summary>
    /// Sums boid counts across the player's swarms, skipping null entries, and returns 0 when no
    /// player group is set.
    /// </summary>
    public int GetPlayerSwarmDimension() {
        int dimension = 0;
        if (playerSwarmGroup == null) {
            return 0;
        }
        foreach (SwarmController sc in playerSwarmGroup.GetSwarms()) {
            if (sc != null) {
                dimension += sc.GetCurrentBoidCount();
            }
        }
        return dimension;
    }

    /// <summary>
    /// Largest distance from the group center to any of the player's swarms, or 0 when there are no
    /// swarms; expects a player group to be set.
    /// </summary>
    public float GetBiggestSwarmOffset() {
        float biggestSwarmOffset = 0.0f;
        int biggestSwarmDimension = 0;
        Vector3 groupCenter = playerSwarmGroup.GetGroupCenter();
        foreach (SwarmController sc in playerSwarmGroup.GetSwarms()) {
            biggestSwarmOffset = Mathf.Max(Vector3.Distance(groupCenter, sc.transform.position), biggestSwarmOffset);
            biggestSwarmDimension = Mathf.Max(sc.GetCurrentBoidCount(), biggestSwarmDimension);
        }
        return biggestSwarmOffset;
    }

    void OnEnable() {
        // Each enable starts an empty registry, so groups added earlier are dropped.
        swarmGroups = new List<SwarmGroupController>();
        GameController.OnRestart += HandleOnRestart;
        GUIController.OnGamePanelOpenClose += HandleOnGamePanelOpenClose;
    }

    void OnDisable() {
        GameController.OnRestart -= HandleOnRestart;
        GUIController.OnGamePanelOpenClose -= HandleOnGamePanelOpenClose;
    }

    void HandleOnRestart() {
        Debug.Log("ToDo: Handle on Restart");
    }

    /// <summary>
    /// Passes the open or closed flag to every live group's ShowHideSwarmUI.
    /// </summary>
    void HandleOnGamePanelOpenClose(bool isAnyGamePanelOpen) {
        foreach (SwarmGroupController swarmGroupController in swarmGroups) {
            if (swarmGroupController != null) {
                swarmGroupController.ShowHideSwarmUI(isAnyGamePanelOpen);
            }
        }
    }

    /// <summary>
    /// Linear search used by fight transfer and merges, which returns null when no group has the
    /// id.
    /// </summary>
    SwarmGroupController GetGroupByID(int groupID) {
        foreach (SwarmGroupController swarmGroupController in swarmGroups) {
            if (swarmGroupController.GetGroupId() == groupID) {
                return swarmGroupController;
            }
        }
        return null;
    }
}
