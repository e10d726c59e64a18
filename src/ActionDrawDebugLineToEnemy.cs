/*
 * Draws a debug line from the swarm group center toward a target swarm, shown for Duration seconds
 * through Debug.DrawLine.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Swarm")]
public class ActionDrawDebugLineToEnemy : Action {
	public SharedSwarmGroupController SwarmGroupController;
	public SharedSwarmController TargetSwarm;
	public SharedColor DebugColor = Color.red;
	public float Duration;
	public float Scale = 1f;

	public override TaskStatus OnUpdate() {
		if (this.SwarmGroupController == null || TargetSwarm.Value == null) {
			return TaskStatus.Failure;
		}

		Vector3 currentSwarmCenter = this.SwarmGroupController.Value.GetGroupCenter();
		Vector3 originalDirectionVector = TargetSwarm.Value.GetSwarmPosition() - currentSwarmCenter;
		// Scale shortens or lengthens the line along the same direction; 0.5 stops halfway to the
		// enemy and 1 reaches it.
		Vector3 scaledDirectionVector = currentSwarmCenter + originalDirectionVector * Scale;
		Debug.DrawLine(currentSwarmCenter, scaledDirectionVector, DebugColor.Value, Duration);

		return TaskStatus.Success;
	}
}
