using UnityEngine;
using UnityEngine.Networking;

using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime.Tasks.Movement;
using BehaviorDesigner.Runtime.Tasks.Unity.Math;

using SimpleJson;

[TaskCategory("Swarm")]
public class IsWeak : Conditional
{
	public SharedSwarmGroupController SwarmGroupController;

	/// <summary>
	/// A strength of 1 or less counts as weak, inclusive.
	/// </summary>
	private const int WeakGroupStrength = 1;

	public override TaskStatus OnUpdate()
	{
		if (this.SwarmGroupController.Value == null) { return TaskStatus.Failure; }
		return (this.SwarmGroupController.Value.GetGroupStrength() <= WeakGroupStrength) ? TaskStatus.Success : TaskStatus.Failure;
	}
}
