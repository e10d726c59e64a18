/*
 * Behavior-tree condition that succeeds when the group reports CanSwarmBeSplitted. A missing
 * group, or one with no AiVision, fails before that call.
 */
using UnityEngine;

using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;


[TaskCategory("Swarm")]
public class IsSwarmSplitPossible : Conditional
{
	public SharedSwarmGroupController SwarmGroupController;

	public override TaskStatus OnUpdate()
	{
		if (this.SwarmGroupController.Value == null || this.SwarmGroupController.Value.AiVision == null) { return TaskStatus.Failure; }
		return (this.SwarmGroupController.Value.CanSwarmBeSplitted()) ? TaskStatus.Success : TaskStatus.Failure;
	}
}
