/*
 * Succeeds when this group faces a living TargetSwarm within FieldOfViewAngle degrees, as judged
 * by the static AiVision.IsFacingEnemy. A missing or dead target, or a missing group, fails.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Swarm")]
[TaskIcon("Assets/Behavior Designer Movement/Editor/Icons/{SkinColor}CanSeeObjectIcon.png")]
public class IsFacingEnemy : Conditional
{
    public SharedSwarmController TargetSwarm;
    public SharedSwarmGroupController SwarmGroupController;
    /// <summary>
    /// Angle in degrees, default 30, passed unchanged to the facing check.
    /// </summary>
    public float FieldOfViewAngle = 30f;

    public override TaskStatus OnUpdate()
    {
        if (TargetSwarm.Value == null || !TargetSwarm.Value.IsAlive())
            return TaskStatus.Failure;

        if (SwarmGroupController.Value == null)
            return TaskStatus.Failure;

        return AiVision.IsFacingEnemy(SwarmGroupController.Value, TargetSwarm.Value, FieldOfViewAngle)
            ? TaskStatus.Success
            : TaskStatus.Failure;
    }
}
