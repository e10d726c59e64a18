/*
 * Behavior-tree condition that succeeds when the group's strength is at most WeakGroupStrength, so
 * a strength of 1 or less counts as weak.
 */
using UnityEngine;

using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;


[TaskCategory("Swarm")]
public class IsWeak : Conditional
{
	public SharedSwarmGroupController SwarmGroupController;

	private const int WeakGroupStrength = 1;

	public override TaskStatus OnUpdate()
	{
		if (this.SwarmGroupController.Value == null) { return TaskStatus.Failure; }
		return (this.SwarmGroupController.Value.GetGroupStrength() <= WeakGroupStrength) ? TaskStatus.Success : TaskStatus.Failure;
	}
}
