/*
 * Succeeds when the shared conquer object lies within the group's visibility range. The distance
 * runs from the group center to the object's transform position. A missing group, vision or object
 * fails.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Swarm")]
public class IsConqerObjectVisible : Conditional
{
    public SharedSwarmGroupController SwarmGroupController;
    public SharedConquerObject ConquerObject;

    public override TaskStatus OnUpdate()
    {
        if (SwarmGroupController.Value == null)
            return TaskStatus.Failure; // dead?

        if (SwarmGroupController.Value.AiVision == null)
            return TaskStatus.Failure; // dead?

        if (ConquerObject.Value == null)
            return TaskStatus.Failure; // already gone?

        // Inclusive comparison: an object exactly at the visibility range counts as visible,
        // unlike the strict bound in IsAtTargetPosition.
        return Vector3.Distance(SwarmGroupController.Value.GetGroupCenter(), ConquerObject.Value.transform.position) <=
               SwarmGroupController.Value.AiVision.GetVisibilityRange()
            ? TaskStatus.Success
            : TaskStatus.Failure;
    }
}
