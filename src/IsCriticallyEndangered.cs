/*
 * Succeeds when the vision finds a closest threatening enemy. That enemy, or null, is stored in
 * the shared AttackerSwarm for later tasks.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Swarm")]
public class IsCriticallyEndangered : Conditional
{
    public SharedAiVision AiVision;
    public SharedSwarmGroupController SwarmGroupController;
    public SharedSwarmController AttackerSwarm;
    
    public override TaskStatus OnUpdate()
    {
        if (AiVision.Value == null)
            return TaskStatus.Failure;
        
        if (SwarmGroupController.Value == null)
            return TaskStatus.Failure;
        
        // Written before the result is decided, so a failing tick clears any attacker left over
        // from an earlier tick.
        AttackerSwarm.Value = AiVision.Value.GetClosestThreateningEnemy();
        
        return AttackerSwarm.Value != null
            ? TaskStatus.Success
            : TaskStatus.Failure;
    }
}
