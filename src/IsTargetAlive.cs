/*
 * Behavior-tree condition that succeeds only when the target slot holds a swarm whose IsAlive is
 * true. An empty slot fails.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Swarm")]
public class IsTargetAlive : Conditional
{
	public SharedSwarmController TargetSwarm;

	public override TaskStatus OnUpdate()
	{
		if (TargetSwarm.Value == null) { return TaskStatus.Failure; }
		return (TargetSwarm.Value.IsAlive()) ? TaskStatus.Success : TaskStatus.Failure;
	}
}
