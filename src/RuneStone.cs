/*
 * Capturable rune stone that, when conquered, adds energyValue energy to the owner's swarm group
 * if that group is found. In Awake it registers with the indicator system as a rune stone. When
 * the local player owns it, the capture also advances a rune stone conquer mission.
 */
using UnityEngine;
using System;
using Valkyrie;

public class RuneStone : ConquerObject
{
    [SerializeField]
    private int energyValue = 50;

    protected override void FinishConquer()
    {
        base.FinishConquer();

        if (CurrentOwner == PhotonNetwork.player.ID)
        {
            if (MissionController.Instance != null)
            {
                MissionController.Instance.CheckMission(MissionType.Conquer, MissionTarget.RuneStone, 1);
            }
        }
    }

    protected override void UseObjectEffect()
    {
        // Cooldown starts before the energy is added, even when the group lookup fails.
        base.UseObjectEffect();

        var swarmGroup = SwarmsController.Instance.GetSwarmGroupByID(CurrentOwner);
        if (swarmGroup == null)
        {
            return;
        }
        swarmGroup.CurrentSwarmEnergy.AddEnergy(energyValue, true);
    }

    void Awake()
    {
        var iPosReporter = gameObject.AddComponent<IndicatorPositionReporter>();
        if (iPosReporter)
        {
            iPosReporter.IndiciatorType = SwarmIndicatorController.IndicatorType.RuneStone;
        }

        ObjectType = Type.RuneStone;
    }
}
