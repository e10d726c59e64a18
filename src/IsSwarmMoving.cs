using UnityEngine;
using UnityEngine.Networking;

using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime.Tasks.Movement;
using BehaviorDesigner.Runtime.Tasks.Unity.Math;

using SimpleJson;

/// <summary>
/// Treats the group as moving only when its average swarm speed is strictly above zero.
/// </summary>
[TaskCategory("Swarm")]
public class IsSwarmMoving : Conditional
{
	public SharedSwarmGroupController SwarmGroupController;

	public override TaskStatus OnUpdate()
	{
		if (this.SwarmGroupController.Value == null) { return TaskStatus.Failure; }
		// A group standing still with speed exactly zero fails.
		return (this.SwarmGroupController.Value.GetAverangeSwarmSpeed() > 0f) ? TaskStatus.Success : TaskStatus.Failure;
	}
}
