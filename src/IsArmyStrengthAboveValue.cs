using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Swarm")]
public class IsArmyStrengthAboveValue : Conditional
{
    public SharedSwarmGroupController SwarmGroupController;
    public int Value = 2;
    
    public override TaskStatus OnUpdate()
    {
        // Has no null guard, unlike its sibling tasks. Equal strength fails.
        return SwarmGroupController.Value.GetGroupStrength() > Value
            ? TaskStatus.Success
            : TaskStatus.Failure;
    }
}
