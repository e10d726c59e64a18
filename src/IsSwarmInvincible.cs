/*
 * Behavior-tree condition that succeeds when the other swarm is alive and reports IsInvincible. A
 * null or dead swarm fails.
 */
using UnityEngine;

using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

// Tests if Swarm is Invincible
[TaskCategory("Swarm")]
public class IsSwarmInvincible : Conditional
{
	public SharedSwarmController OtherSwarm;

	public override TaskStatus OnUpdate()
	{
		if (this.OtherSwarm.Value == null || !this.OtherSwarm.Value.IsAlive()) { return TaskStatus.Failure; }

		return (OtherSwarm.Value.IsInvincible()) ? TaskStatus.Success : TaskStatus.Failure;
	}
}
