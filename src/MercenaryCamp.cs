/*
 * Capturable camp whose reward adds soldierValue boids, at the camp's position, to the first swarm
 * inside that belongs to the new owner's group. When the local player owns it, the capture also
 * counts toward a camp conquer mission.
 */
using UnityEngine;
using System;

public class MercenaryCamp : ConquerObject
{
    [SerializeField]
    private int soldierValue = 5;

    void Awake()
    {
        ObjectType = Type.MercenaryCamp;
    }

    protected override void FinishConquer()
    {
        // The base call applies the reward and starts cooldown before the mission check.
        base.FinishConquer();
        if (CurrentOwner == PhotonNetwork.player.ID)
        {
            if (MissionController.Instance != null)
            {
                MissionController.Instance.CheckMission(MissionType.Conquer, MissionTarget.Camp, 1);
            }
        }
    }

    protected override void UseObjectEffect()
    {
        base.UseObjectEffect();
        for (int i = 0; i < CurrentSwarms.Count; i++)
        {
            if (CurrentSwarms[i] == null)
            {
                continue;
            }
            if (CurrentSwarms[i].GetGroupId() == CurrentOwner)
            {
                CurrentSwarms[i].AddBoidsFromMercenary(soldierValue, transform.position, true);
                break;
            }
        }
    }
}
