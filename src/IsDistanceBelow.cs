/*
 * Succeeds when a living OtherSwarm is strictly closer than Value, using the vision's distance to
 * that swarm. A dead or missing other swarm, group or vision fails.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Swarm")]
[TaskIcon("Assets/Behavior Designer Movement/Editor/Icons/{SkinColor}WithinDistanceIcon.png")]
public class IsDistanceBelow : Conditional
{
    public SharedSwarmGroupController SwarmGroupController;
    public SharedSwarmController OtherSwarm;
    /// <summary>
    /// With the default of 0, a non-negative distance never passes the strict check below.
    /// </summary>
    public float Value;
    private float radiusOffset;

    public override TaskStatus OnUpdate()
    {
        if (SwarmGroupController.Value == null)
            return TaskStatus.Failure; // dead?

        if (SwarmGroupController.Value.AiVision == null)
            return TaskStatus.Failure; // dead?

        // The null test comes first, so IsAlive is only called on an existing swarm.
        if (OtherSwarm.Value == null || !OtherSwarm.Value.IsAlive())
            return TaskStatus.Failure;

        // Strict comparison: with Value 5, a distance of exactly 5 fails.
        return SwarmGroupController.Value.AiVision.GetRealDistanceToEnemySwarm(OtherSwarm.Value) < Value
            ? TaskStatus.Success
            : TaskStatus.Failure;
    }
}
