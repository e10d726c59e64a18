/*
 * Succeeds when the group center is within a quarter of the group radius, scaled by Factor, of the
 * shared movement target.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Swarm")]
public class IsAtTargetPosition : Conditional
{
    public SharedSwarmGroupController SwarmGroupController;
    public SharedVector3 MovementTargetPoint;
    public float Factor = 1;
    private float stopDistance;
    
    public override TaskStatus OnUpdate()
    {
        if (SwarmGroupController.Value == null)
            return TaskStatus.Failure; // dead?

        // Example: a group radius of 8 with Factor 1 gives a stop distance of 2, and Factor 2
        // gives 4. The test below is strict, so a distance of exactly 2 still fails.
        stopDistance = SwarmGroupController.Value.AiVision.GetGroupRadius() * 0.25f * Factor;
        return Vector3.Distance(SwarmGroupController.Value.GetGroupCenter(), MovementTargetPoint.Value) < stopDistance
            ? TaskStatus.Success
            : TaskStatus.Failure;
    }
}
