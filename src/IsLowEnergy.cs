/*
 * Succeeds when the group has no energy at all or its energy is not above
 * LowEnergyThresholdInPercent; otherwise it fails.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Swarm")]
public class IsLowEnergy : Conditional
{
    public SharedSwarmGroupController SwarmGroupController;
    [Range(0f, 1f)] public float LowEnergyThresholdInPercent = 0.1f;
    
    public override TaskStatus OnUpdate()
    {
        if (SwarmGroupController.Value == null)
            return TaskStatus.Failure; // dead?
        
        // Checked first, so the no-energy state counts as low whatever the percentage check would
        // say.
        if (SwarmGroupController.Value.CurrentSwarmEnergy.IsInNoEnergyState)
            return TaskStatus.Success;

        // Inverts the above-percentage check: any energy not counted as above 0.1 is reported as
        // low.
        return SwarmGroupController.Value.CurrentSwarmEnergy.IsEnergyAboveGivenPercentage(
            LowEnergyThresholdInPercent)
            ? TaskStatus.Failure
            : TaskStatus.Success;
    }
}
