/*
 * Keeps the scene's lists of rune stones and mercenary camps and picks the nearest one that a
 * requester may still take. Awake publishes the component through the static field, and Start
 * fills any list left empty in the inspector by searching tagged GameObjects. Both closest-object
 * methods skip whatever IsConquerObjectOccupied reports as taken. With a swarm group passed in,
 * that depends on the group's AiVision strength check. Without one, any object being conquered
 * counts as taken. They return null when the list is empty or every entry is occupied.
 */
using System.Collections.Generic;
using UnityEngine;

public class BattlefieldInfo : MonoBehaviour
{
    [SerializeField] List<RuneStone> runeStones = new List<RuneStone>();
    [SerializeField] List<MercenaryCamp> mercenaryCamps = new List<MercenaryCamp>();

    public static BattlefieldInfo Instance;

    void Awake()
    {
        // Each Awake overwrites this field, so with several instances in a scene callers reach
        // whichever woke last.
        Instance = this;
    }

    void Start()
    {
        CheckAssignments();
    }

    void CheckAssignments()
    {
        // no rune stones assigned.
        if (runeStones.Count == 0)
        {
            Debug.LogWarning("RuneStones are not assigned to variable 'Rune Stones' of BattleFieldInfo!");
            // The tag search runs only when the inspector list is empty, so a partly assigned list
            // is never topped up.
            GameObject[] runeStoneGos = GameObject.FindGameObjectsWithTag("RuneStone");

            foreach (GameObject runeStoneGo in runeStoneGos)
            {
                // The component may sit on the tagged object itself or on one of its children; the
                // object's own component is tried first.
                RuneStone runeStone = runeStoneGo.GetComponent<RuneStone>() ?? runeStoneGo.GetComponentInChildren<RuneStone>();

                if (runeStone != null)
                {
                    runeStones.Add(runeStone);
                }
            }

            if (runeStones.Count == 0)
            {
                Debug.LogWarning("Unable to find RuneStone-GameObjects in Scene, Ai will not know them, assign them to BattleFieldInfo or tag them as 'RuneStone'!");
            }
        }

        // no mercenary camps assigned.
        if (mercenaryCamps.Count == 0)
        {
            Debug.LogWarning("MercenaryCamps are not assigned to variable 'Mercenary Camps' of BattleFieldInfo!");
            GameObject[] mercenaryCampGos = GameObject.FindGameObjectsWithTag("MercenaryCamp");

            foreach (GameObject mercenaryCampGo in mercenaryCampGos)
            {
                MercenaryCamp mercenaryCamp = mercenaryCampGo.GetComponent<MercenaryCamp>() ?? mercenaryCampGo.GetComponentInChildren<MercenaryCamp>();

                if (mercenaryCamp != null)
                {
                    mercenaryCamps.Add(mercenaryCamp);
                }
            }

            if (mercenaryCamps.Count == 0)
            {
                Debug.LogWarning("Unable to find MercenaryCamp-GameObjects in Scene, Ai will not know them, assign them to BattleFieldInfo or tag them as 'MercenaryCamp'!");
            }
        }

    }

    /// <summary>
    /// Gets the closest rune stone.
    /// </summary>
    /// <returns>The closest rune stone.</returns>
    /// <param name="requesterPosition">Requester position.</param>
    public RuneStone GetClosestRuneStone(Vector3 requesterPosition, SwarmGroupController mySwarmGroupController = null)
    {
        float shortestDistance = Mathf.Infinity;
        RuneStone closestRuneStone = null;

        // Candidates are compared by squared distance, which keeps the same order as real distance
        // without a square root. The strict less-than keeps the earlier list entry on ties.
        for (int i = 0; i < runeStones.Count; i++)
        {
            // check if rune stone is occupied
            if (IsConquerObjectOccupied(runeStones[i], mySwarmGroupController))
            {
                continue;
            }

            Vector3 heading = runeStones[i].transform.position - requesterPosition;
            float distance = heading.sqrMagnitude;

            if (distance < shortestDistance)
            {
                shortestDistance = distance;
                closestRuneStone = runeStones[i];
            }

        }

        return closestRuneStone;
    }

    /// <summary>
    /// Gets the closest mercenary camp.
    /// </summary>
    /// <returns>The closest mercenary camp.</returns>
    /// <param name="requesterPosition">Requester position.</param>
    public MercenaryCamp GetClosestMercenaryCamp(Vector3 requesterPosition, SwarmGroupController mySwarmGroupController = null)
    {
        float shortestDistance = Mathf.Infinity;
        MercenaryCamp closestMercenaryCamp = null;

        for (int i = 0; i < mercenaryCamps.Count; i++)
        {
            // check if mercenary camp is occupied
            if (IsConquerObjectOccupied(mercenaryCamps[i], mySwarmGroupController))
            {
                continue;
            }

            float distance = (mercenaryCamps[i].transform.position - requesterPosition).sqrMagnitude;

            if (distance < shortestDistance)
            {
                shortestDistance = distance;
                closestMercenaryCamp = mercenaryCamps[i];
            }

        }

        return closestMercenaryCamp;
    }

    /// <summary>
    /// Checks if the conquer object is occupied or guarded by a dangerous swarm.
    /// </summary>
    /// <param name="conquerObject">Conquer Object</param>
    /// <param name="mySwarmGroupController">Optional: Use this to see if it's occupied from the view of that particular swarm</param>
    /// <returns></returns>
    public bool IsConquerObjectOccupied(ConquerObject conquerObject, SwarmGroupController mySwarmGroupController = null)
    {
        // missing objects count as occupied
        if (conquerObject == null)
        {
            return true;
        }

        bool occupied = false;
        // Only Open, Conquering and CoolDown are handled here; any other state leaves occupied
        // false, so the object counts as free.
        switch (conquerObject.ConquerState)
        {
            case ConquerState.Open:
                occupied = false;
                break;

            case ConquerState.Conquering:
                if (mySwarmGroupController == null)
                {
                    // Without a viewpoint group there is no strength to compare, so any object
                    // under conquest is treated as taken.
                    occupied = true;
                    break;
                }

                // get back ours
                if (conquerObject.GetCurrentOwnerId() == mySwarmGroupController.GetGroupId())
                {
                    occupied = false;
                    break;
                }

                // With onlyStrength set, the check ignores facing and distance. It reports
                // occupied only when the biggest swarm in the zone belongs to another group, still
                // has energy and is strictly stronger than our group. A null swarm yields false,
                // so an empty zone counts as free.
                occupied = mySwarmGroupController.AiVision.IsEnemySwarmDangerous(conquerObject.GetBiggestSwarmInZone(), true);
                break;

            case ConquerState.CoolDown:
                // ConquerObjects that stay in cooldown for a while are not capturable
                if (conquerObject.GetTimeLeftInCooldown() >= 10f)
                {
                    occupied = true;
                    break;
                }

                // check for attackers
                if (mySwarmGroupController != null)
                {
                    occupied = mySwarmGroupController.AiVision.IsEnemySwarmDangerous(conquerObject.GetBiggestSwarmInZone(), true);
                }
                break;
        }

        return occupied;
    }
}
