/*
 * Fires the group's regular range attack at the shared target point when the controller reports
 * that it can fire.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Swarm")]
public class ActionRangeAttack : Action {
	public SharedSwarmGroupController SwarmGroupController;
	public SharedSwarmController RangeAttackTarget;
	public SharedVector3 RangeAttackTargetPoint;
	public override TaskStatus OnUpdate() {
		if (this.SwarmGroupController == null) {
			return TaskStatus.Failure;
		}
		// A target point exactly at the origin makes the task fail.
		if (RangeAttackTargetPoint.Value == Vector3.zero) {
			return TaskStatus.Failure;
		}
		if (!this.SwarmGroupController.Value.CanFireRangeAttack()) {
			return TaskStatus.Failure;
		}
		// Once CanFireRangeAttack allows it, the attack is started and the task succeeds.
		this.SwarmGroupController.Value.StartFireRangeAttack(RangeAttackTargetPoint.Value);
		return TaskStatus.Success;
	}
}
