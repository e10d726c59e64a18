/*
 * Succeeds when the group's movement direction lies within AnglePrecission degrees of the
 * direction from the group center to the movement target.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Swarm")]
public class IsOnCourseToTarget : Conditional
{
    public SharedSwarmGroupController SwarmGroupController;
    public SharedVector3 MovementTargetPoint;
    public float AnglePrecission = 10f; // in degree

    public override TaskStatus OnUpdate()
    {
        if (SwarmGroupController.Value == null)
            return TaskStatus.Failure; // dead?

        // compute angle and stop if angle is close to zero
        Vector3 targetDir = MovementTargetPoint.Value - SwarmGroupController.Value.GetGroupCenter();
        // Vector3.Angle gives an unsigned 0 to 180 degrees, so with the default 10 a 9 degree
        // deviation either way passes and exactly 10 fails.
        return Vector3.Angle(targetDir, SwarmGroupController.Value.GetSwarmDirection()) < AnglePrecission
            ? TaskStatus.Success
            : TaskStatus.Failure;
    }
}
