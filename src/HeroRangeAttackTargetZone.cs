/*
 * Creates a networked area that grows and then damages every swarm inside it once a delay has
 * passed. Photon instantiation data supplies the damage, energy damage, size, delay, effect type,
 * upgrade flag and attacking group. The effect and the damage are scheduled from the network
 * timestamp, so clients fire relative to the same moment. Trigger callbacks keep the list of
 * swarms whose WholeSwarm collider is inside, and ApplyDamage hits them, raises a static event,
 * lets the master client add score and then removes the zone.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;

public class HeroRangeAttackTargetZone : Photon.MonoBehaviour
{
    /// <summary>
    /// Arguments are the zone owner's id, the owner ids of the swarms hit, and the zone's position.
    /// </summary>
    public delegate void OnHeroRangeAttackArrowsHitTargetAreaHandler(int attackerOwnerId, List<int> targets, UnityEngine.Vector3 origin);

    public static event OnHeroRangeAttackArrowsHitTargetAreaHandler OnRangeAttackArrowsHitTargetArea;

    private double startTime;

    private int energyDmg;
    private int damage;
    private float size;
    private float delay = 2.5f;
    private Enums.EffectType effectType;

    private bool isFullUpgrade;

    private int swarmGroupID;

    private List<SwarmController> targets = new List<SwarmController>();

    [SerializeField]
    private float fxImpactOffset = 0.75f;

    void Awake()
    {
        // Starts almost invisible; the ScaleUp tween grows it to size.
        transform.localScale = Vector3.one * 0.001f;
    }

    void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        // Offline there is no message timestamp, so the current network time is used and no time
        // is treated as already elapsed.
        startTime = PhotonNetwork.offlineMode ? PhotonNetwork.time : info.timestamp;

        // Indices 0 to 6 are a fixed layout. The unboxing casts need exact types: int, int, float,
        // float, a boxed byte for the effect type, bool, int.
        damage = (int)photonView.instantiationData[0];
        energyDmg = (int)photonView.instantiationData[1];
        size = (float)photonView.instantiationData[2];
        delay = (float)photonView.instantiationData[3];
        effectType = (Enums.EffectType)(byte)photonView.instantiationData[4];
        isFullUpgrade = (bool)photonView.instantiationData[5];
        swarmGroupID = (int)photonView.instantiationData[6];

        // Tweens from 0 to 1 over half the delay with a bounce ease; ScaleUp multiplies by size.
        DOTween.To(this.ScaleUp, 0, 1, delay / 2).SetEase(Ease.OutBounce);

        // startTime − time is minus the time already elapsed. Example: delay 2.5, elapsed 0.3 and
        // offset 0.75 give the effect at 1.45 s and the damage at 2.2 s.
        Invoke("CreateFx", (float)(startTime - PhotonNetwork.time) + delay - fxImpactOffset);

        Invoke("ApplyDamage", (float)(startTime - PhotonNetwork.time) + delay);
    }

    void ScaleUp(float value)
    {
        transform.localScale = Vector3.one * size * value;
    }

    void CreateFx()
    {
        GameObject fx = null;

        switch (effectType)
        {

            // Only LightningStrike yields an effect; any other type leaves fx null and returns.
            case Enums.EffectType.LightningStrike:

                if (isFullUpgrade)
                {
                    fx = FXPool.Instance.GetPooledObject(FXPool.PoolType.HeroFX_LightningStrike_2);
                }
                else
                {
                    fx = FXPool.Instance.GetPooledObject(FXPool.PoolType.HeroFX_LightningStrike_1);
                }

                break;
        }

        if (fx == null)
        {
            return;
        }

        fx.transform.position = this.transform.position;
        fx.SetActive(true);
    }

    void OnTriggerEnter(Collider collider)
    {
        if (collider.gameObject.layer != LayerMask.NameToLayer("WholeSwarm"))
        {
            return;
        }

        WholeSwarmCollider wholeSwarmCollider = collider.GetComponent<WholeSwarmCollider>();

        if (wholeSwarmCollider == null)
        {
            return;
        }

        // Each swarm is listed once, however many times it enters.
        if (!targets.Contains(wholeSwarmCollider.CurrentSwarmController))
        {
            targets.Add(wholeSwarmCollider.CurrentSwarmController);
        }
    }

    void OnTriggerExit(Collider collider)
    {
        if (collider.gameObject.layer != LayerMask.NameToLayer("WholeSwarm"))
        {
            return;
        }

        WholeSwarmCollider wholeSwarmCollider = collider.GetComponent<WholeSwarmCollider>();

        if (wholeSwarmCollider == null)
        {
            return;
        }

        targets.Remove(wholeSwarmCollider.CurrentSwarmController);
    }

    void ApplyDamage()
    {
        var gainedScore = 0;

        for (var i = 0; i < targets.Count; i++)
        {
            if (targets[i] == null || !targets[i].gameObject.activeInHierarchy)
            {
                continue;
            }

            if (targets[i].CurrentSubSwarmState == SwarmController.SubSwarmState.OutOfBounds)
            {
                continue;
            }

            // Score counts only swarms of other groups, capped at the damage. Example: damage 10
            // gives +6 for a 6-unit swarm and +10 for a 25-unit swarm. Swarms of the attacking
            // group still receive HitByRangeAttack.
            if (targets[i].GetGroupId() != swarmGroupID)
            {
                if (targets[i].BoidCount > damage)
                {
                    gainedScore += damage;
                }
                else
                {
                    gainedScore += targets[i].BoidCount;
                }
            }

            targets[i].HitByRangeAttack(swarmGroupID, damage, energyDmg);
        }

        var targetOwnerIds = new List<int>();

        // This list skips only null entries, so inactive, out-of-bounds and own-group swarms are
        // still reported.
        foreach (var target in targets)
        {
            if (target == null)
            {
                continue;
            }
            
            targetOwnerIds.Add(target.photonView.ownerId);
        }
        
        if (OnRangeAttackArrowsHitTargetArea != null)
        {
            OnRangeAttackArrowsHitTargetArea(photonView.ownerId, targetOwnerIds, transform.position);
        }

        // The master client alone credits the score, and only to the group whose id matches: a
        // player group through its owner, or a bot through SwarmGroupAIController.
        if (PhotonNetwork.isMasterClient && gainedScore > 0)
        {
            for (int i = 0; i < SwarmsController.Instance.GetAllSwarmGroups().Count; i++)
            {
                SwarmGroupController swarmGroupController = SwarmsController.Instance.GetAllSwarmGroups()[i];

                if (swarmGroupController.GetGroupId() == swarmGroupID)
                {
                    if (swarmGroupController.IsPlayerGroup())
                    {
                        LeaderboardController.Instance.AddScoreToPlayer(swarmGroupController.GetGroupId(), swarmGroupController.photonView.ownerId, gainedScore, 0, 0, 0, LeaderboardController.PointIncreaseSource.RangeAttack);
                    }
                    else
                    {
                        SwarmGroupAIController aiController = swarmGroupController.GetComponent<SwarmGroupAIController>();
                        LeaderboardController.Instance.AddScoreToBot(swarmGroupController.GetGroupId(), aiController.BotPlayer, gainedScore, swarmGroupController.GroupColor, 0, 0, 0);
                    }

                    break;
                }
            }
        }

        DestroyTargetZone();
    }

    void DestroyTargetZone()
    {
        // The owner destroys the networked object for everyone; other clients only deactivate
        // their local copy.
        if (photonView.isMine)
        {
            PhotonNetwork.Destroy(gameObject);
        }
        else
        {
            this.gameObject.SetActive(false);
        }
    }
}
