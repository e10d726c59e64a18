/*
 * Succeeds when the group's strongest swarm is strictly stronger than Value; a missing group or an
 * equal strength fails.
 */
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Swarm")]
public class IsAnySwarmBiggerThan : Conditional
{
    public SharedSwarmGroupController SwarmGroupController;
    public float Value;
    
    public override TaskStatus OnUpdate()
    {
        if (SwarmGroupController.Value == null)
            return TaskStatus.Failure;
        
        return SwarmGroupController.Value.GetStrongestSwarmStrength() > Value
            ? TaskStatus.Success
            : TaskStatus.Failure;
    }
}
