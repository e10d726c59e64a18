using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Swarm")]
public class IsArmyStrengthAboveValue : Conditional
{
    public SharedSwarmGroupController SwarmGroupController;
    public int Value = 2;
    
    public override TaskStatus OnUpdate()
    {
        // Fails when the group controller is missing, like its sibling tasks. Equal strength fails.
        if (SwarmGroupController.Value == null)
            return TaskStatus.Failure;
        return SwarmGroupController.Value.GetGroupStrength() > Value
            ? TaskStatus.Success
            : TaskStatus.Failure;
    }
}
