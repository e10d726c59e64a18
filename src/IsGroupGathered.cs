/*
 * Succeeds only when the group holds exactly one swarm; zero swarms, several swarms or a missing
 * group all fail.
 */
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Swarm")]
public class IsGroupGathered : Conditional
{
    public SharedSwarmGroupController SwarmGroupController;

    public override TaskStatus OnUpdate()
    {
        if (SwarmGroupController.Value == null)
            return TaskStatus.Failure;

        return SwarmGroupController.Value.GetSwarmCount() == 1 ? TaskStatus.Success : TaskStatus.Failure;
    }
}
