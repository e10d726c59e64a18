/*
 * Behavior-tree condition that succeeds only when both shared swarm slots hold live swarms with
 * the same swarm id. A null or dead swarm in either slot fails.
 */
using UnityEngine;

using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Swarm")]
public class IsSwarmEqual : Conditional
{
	public SharedSwarmController SwarmOne;
	public SharedSwarmController SwarmTwo;

	public override TaskStatus OnUpdate()
	{
		if (this.SwarmOne.Value == null || !this.SwarmOne.Value.IsAlive()) { return TaskStatus.Failure; }

		if (this.SwarmTwo.Value == null || !this.SwarmTwo.Value.IsAlive()) { return TaskStatus.Failure; }

		return (this.SwarmTwo.Value.GetSwarmId () == this.SwarmOne.Value.GetSwarmId ()) ? TaskStatus.Success : TaskStatus.Failure;
	}
}
