/*
 * Succeeds when the group's strength exceeds OtherSwarm's, and also when the other swarm is
 * missing or dead; only a missing group fails outright.
 */
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Swarm")]
public class IsStongerThen : Conditional
{
    public SharedSwarmGroupController SwarmGroupController;
    public SharedSwarmController OtherSwarm;

    public override TaskStatus OnUpdate()
    {
        if (SwarmGroupController.Value == null)
            return TaskStatus.Failure; // dead?

        // Strict comparison: a group strength of 3 against 3 fails, while 4 against 3 succeeds.
        return OtherSwarm.Value == null || !OtherSwarm.Value.IsAlive() ||
               SwarmGroupController.Value.GetGroupStrength() > OtherSwarm.Value.GetSwarmStrength()
            ? TaskStatus.Success
            : TaskStatus.Failure;
    }
}
