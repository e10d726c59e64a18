/*
 * Succeeds when a living TargetSwarm is turned toward this group, as judged by the static
 * AiVision.IsEnemyFacingMe. A dead or missing target fails.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Swarm")]
[TaskIcon("Assets/Behavior Designer Movement/Editor/Icons/{SkinColor}CanSeeObjectIcon.png")]
public class IsEnemyFacingMe : Conditional
{
    public SharedSwarmController TargetSwarm;
    public SharedSwarmGroupController SwarmGroupController;

    public override TaskStatus OnUpdate()
    {
        // Because || stops at the first true test, IsAlive is never called on a null target.
        if (TargetSwarm.Value == null || !TargetSwarm.Value.IsAlive())
            return TaskStatus.Failure;

        // Success when the enemy is facing us within 45 degrees.
        return AiVision.IsEnemyFacingMe(SwarmGroupController.Value, TargetSwarm.Value, 45f)
            ? TaskStatus.Success
            : TaskStatus.Failure;
    }
}
