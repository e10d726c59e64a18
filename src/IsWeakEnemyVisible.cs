/*
 * Behavior-tree condition that succeeds when the shared AiVision reports that a weak enemy is
 * visible. An empty vision slot fails.
 */
using UnityEngine;

using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;


[TaskCategory("Swarm")]
public class IsWeakEnemyVisible : Conditional
{
	public SharedAiVision AiVision;

	public override TaskStatus OnUpdate()
	{
		if (this.AiVision.Value == null) { return TaskStatus.Failure; }
		return (AiVision.Value.IsAnWeakEnemyVisible()) ? TaskStatus.Success : TaskStatus.Failure;
	}
}
