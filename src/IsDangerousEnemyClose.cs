/*
 * Succeeds when the closest most dangerous enemy in sight is no farther away than the view
 * distance the vision gives for the chosen VisualDistance level.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Swarm")]
public class IsDangerousEnemyClose : Conditional
{
    public SharedAiVision AiVision;
    /// <summary>
    /// Selects which of the vision's distance levels serves as the threshold; the default is the
    /// alert level.
    /// </summary>
    public AiVisualDistance VisualDistance = AiVisualDistance.Alert;
    
    public override TaskStatus OnUpdate()
    {
        if (AiVision.Value == null)
            return TaskStatus.Failure;

        KnownEnemySwarm enemySwarm = AiVision.Value.GetClosestMostDangerousEnemyInSight();
        if (enemySwarm == null)
            return TaskStatus.Failure;
        
        
        float viewDistance = AiVision.Value.GetAiVisualDistance(VisualDistance);
        // Inclusive bound: an enemy exactly at the view distance still succeeds.
        return AiVision.Value.GetRealDistanceToEnemySwarm(enemySwarm) <= viewDistance
            ? TaskStatus.Success
            : TaskStatus.Failure;
    }
}
