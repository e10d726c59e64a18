/*
 * Succeeds if at least one swarm in the group reports itself invincible; an empty swarm list or a
 * missing group fails.
 */
using System.Linq;
using System.Collections.Generic;
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Swarm")]
public class IsArmyInvincible : Conditional
{
    public SharedSwarmGroupController SwarmGroupController;
    /// <summary>
    /// Refilled from the group on each tick and read only within that tick.
    /// </summary>
    private List<SwarmController> swarms;

    public override TaskStatus OnUpdate()
    {
        if (SwarmGroupController.Value == null)
            return TaskStatus.Failure; // dead?

        swarms = SwarmGroupController.Value.GetSwarms();
        return swarms.Any(swarmController => swarmController.IsInvincible()) ? TaskStatus.Success : TaskStatus.Failure;
    }
}
