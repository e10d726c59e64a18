using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Swarm")]
public class IsBiggerEnemyAround : Conditional
{
    public SharedSwarmGroupController SwarmGroupController;
    public float myWeakestSwarmStrength;
    
    public override TaskStatus OnUpdate()
    {
        if (SwarmGroupController.Value == null)
            return TaskStatus.Failure;
        
        if (SwarmGroupController.Value.AiVision == null)
            return TaskStatus.Failure;

        var enemySwarm = SwarmGroupController.Value.AiVision.GetBiggestKnownEnemySwarm();
        
        if (enemySwarm == null)
            return TaskStatus.Failure;
        
        myWeakestSwarmStrength = SwarmGroupController.Value.GetWeakestSwarmStrength();
        // Succeeds only when the biggest known enemy is strictly stronger than our weakest swarm. A
        // tie counts as not bigger.
        return enemySwarm.Swarm.GetSwarmStrength() > myWeakestSwarmStrength
            ? TaskStatus.Success
            : TaskStatus.Failure;
    }
}
