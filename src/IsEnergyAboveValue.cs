/*
 * Succeeds when the group's current energy passes the above-percentage check for Percentage, a
 * fraction from 0 to 1; a missing group fails.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Swarm")]
public class IsEnergyAboveValue : Conditional
{
    public SharedSwarmGroupController SwarmGroupController;
    /// <summary>
    /// The Range attribute only limits the Unity inspector slider to 0 through 1.
    /// </summary>
    [Range(0f, 1f)]
    public float Percentage = 0.5f;
    
    public override TaskStatus OnUpdate()
    {
        if (SwarmGroupController.Value == null)
            return TaskStatus.Failure;
        
        return SwarmGroupController.Value.CurrentSwarmEnergy.IsEnergyAboveGivenPercentage(Percentage) ? TaskStatus.Success : TaskStatus.Failure;
    }
}
