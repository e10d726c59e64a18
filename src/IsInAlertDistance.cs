/*
 * Succeeds when a living TargetSwarm's position is within the vision's alert distance of the group
 * center, bound inclusive. A missing group, vision or target fails.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Swarm")]
public class IsInAlertDistance : Conditional
{
    public SharedSwarmGroupController SwarmGroupController;
    public SharedAiVision AiVision;
    public SharedSwarmController TargetSwarm;
    
    public override TaskStatus OnUpdate()
    {
        if (SwarmGroupController.Value == null)
            return TaskStatus.Failure;
        
        if (AiVision.Value == null)
            return TaskStatus.Failure;
        
        if (TargetSwarm.Value == null || !TargetSwarm.Value.IsAlive())
            return TaskStatus.Failure;

        // Straight-line distance from group center to swarm position, whereas IsDistanceBelow asks
        // the vision for its own distance to the swarm.
        return Vector3.Distance(SwarmGroupController.Value.GetGroupCenter(), TargetSwarm.Value.GetSwarmPosition()) <= AiVision.Value.GetAlertDistance()
            ? TaskStatus.Success
            : TaskStatus.Failure;
    }
}
