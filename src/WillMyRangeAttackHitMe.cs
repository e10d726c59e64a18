/*
 * Behavior-tree condition that succeeds when a range attack at the stored point would catch one of
 * the group's own swarms. Each swarm's position is predicted TimeTillImpact ahead and tested
 * against a 2D circle of the impact radius around that point.
 */
using UnityEngine;

using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;


[TaskCategory("Swarm")]
public class WillMyRangeAttackHitMe : Conditional
{
	public SharedSwarmGroupController SwarmGroupController;
	public SharedSwarmController TargetSwarm;
	public SharedVector3 RangeAttackTargetPoint;
	public SharedFloat TimeTillImpact;

	public override TaskStatus OnUpdate()
	{
		if (this.SwarmGroupController.Value == null) { return TaskStatus.Failure; }
		if (this.TargetSwarm.Value == null || !this.TargetSwarm.Value.IsAlive()) { return TaskStatus.Failure; }
		// A zero target point is treated as no point set, so the check fails.
		if (this.RangeAttackTargetPoint.Value == Vector3.zero) { return TaskStatus.Failure; }
		return (this.WillIHitMyself (this.RangeAttackTargetPoint.Value, this.SwarmGroupController.Value.GetRangeAttackInfo()) ? TaskStatus.Success : TaskStatus.Failure);
	}

	private bool WillIHitMyself(Vector3 targetPoint, SwarmGroupController.RangeAttackInfo attackInfo) {
		for (int index = 0; index < this.SwarmGroupController.Value.GetSwarms().Count; index++) {
			SwarmController swarm = this.SwarmGroupController.Value.GetSwarms () [index];
			// The loop returns at the first swarm found inside the circle, so later swarms are not
			// tested.
			if (Helpers.In2dCircle (swarm.GetPredictedSwarmPosition(this.TimeTillImpact.Value), targetPoint, attackInfo.ImpactRadius)) {
				return true;
			}
		}
		return false;
	}
}
