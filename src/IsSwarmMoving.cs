/*
 * Behavior-tree condition that succeeds when the group's average swarm speed is above zero. A
 * fully stopped group fails, and so does a missing one.
 */
using UnityEngine;

using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;


[TaskCategory("Swarm")]
public class IsSwarmMoving : Conditional
{
	public SharedSwarmGroupController SwarmGroupController;

	public override TaskStatus OnUpdate()
	{
		if (this.SwarmGroupController.Value == null) { return TaskStatus.Failure; }
		return (this.SwarmGroupController.Value.GetAverangeSwarmSpeed() > 0f) ? TaskStatus.Success : TaskStatus.Failure;
	}
}
