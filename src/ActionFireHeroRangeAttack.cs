/*
 * Starts a hero range attack at the shared target point and reports whether the group controller
 * accepted it.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Swarm")]
public class ActionFireHeroRangeAttack : Action {
	public SharedSwarmGroupController SwarmGroupController;
	public SharedSwarmController RangeAttackTarget;
	public SharedVector3 RangeAttackTargetPoint;
	public override TaskStatus OnUpdate() {
		if (this.SwarmGroupController == null) {
			return TaskStatus.Failure;
		}
		// A target point exactly at the origin makes the task fail without firing.
		if (RangeAttackTargetPoint.Value == Vector3.zero) {
			return TaskStatus.Failure;
		}
		return this.SwarmGroupController.Value.StartFireHeroRangeAttack(RangeAttackTargetPoint.Value) ? TaskStatus.Success : TaskStatus.Failure;
	}
}
