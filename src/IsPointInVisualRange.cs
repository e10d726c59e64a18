/*
 * Succeeds when TargetPoint is within the vision's visibility range of the group center, bound
 * inclusive. A missing group, a missing vision or an unset point fails.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Swarm")]
public class IsPointInVisualRange : Conditional
{
    public SharedSwarmGroupController SwarmGroupController;
    public SharedAiVision AiVision;
    public SharedVector3 TargetPoint;

    public override TaskStatus OnUpdate()
    {
        if (SwarmGroupController.Value == null)
            return TaskStatus.Failure; // dead?

        if (AiVision.Value == null)
            return TaskStatus.Failure; // dead?

        // The zero vector counts as unset, so a real target exactly at the world origin also
        // fails.
        if (TargetPoint.Value == Vector3.zero)
            return TaskStatus.Failure; // unset target point

        return Vector3.Distance(SwarmGroupController.Value.GetGroupCenter(), TargetPoint.Value) <=
               AiVision.Value.GetVisibilityRange()
            ? TaskStatus.Success
            : TaskStatus.Failure;
    }
}
