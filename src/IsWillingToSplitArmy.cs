/*
 * Behavior-tree condition that decides whether the group will split its army. It fails at the
 * first unmet requirement, checked in this order: split cooldown, strongest swarm strength, energy
 * reserve, and, when AiVision asks for it, size against the biggest known enemy.
 */
using UnityEngine;

using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;


[TaskCategory("Swarm")]
public class IsWillingToSplitArmy : Conditional
{
	public SharedSwarmGroupController SwarmGroupController;

	public override TaskStatus OnUpdate()
	{
		if (this.SwarmGroupController.Value == null) { return TaskStatus.Failure; }
		if (this.SwarmGroupController.Value.AiVision == null) { return TaskStatus.Failure; }

		if (Time.time < this.SwarmGroupController.Value.AiVision.GetNextPossibleAiSplitTime()) { return TaskStatus.Failure; }
		if (this.SwarmGroupController.Value.GetStrongestSwarmStrength() <= this.SwarmGroupController.Value.AiVision.GetSplitArmyThreshold()) { return TaskStatus.Failure; }
		// Energy left after paying the split cost must be at least EnergyMax times the reserve
		// fraction. For example, with 100 current energy, a cost of 30, a maximum of 100 and a
		// fraction of 0.5, 70 is at least 50, so the check passes.
		if (this.SwarmGroupController.Value.CurrentSwarmEnergy.CurrentEnergy - this.SwarmGroupController.Value.GetEnergyCostsForSplitAttack() < this.SwarmGroupController.Value.CurrentSwarmEnergy.EnergyMax * this.SwarmGroupController.Value.AiVision.GetMinEnergyPercentLeftAfterSplitRequirement()) { return TaskStatus.Failure; }
		if (this.SwarmGroupController.Value.AiVision.OnlySplitArmyIfBiggestAround()) {
			KnownEnemySwarm maxKnown = this.SwarmGroupController.Value.AiVision.GetBiggestKnownEnemySwarm();
			if (maxKnown != null && maxKnown.Swarm.GetSwarmStrength() >= this.SwarmGroupController.Value.GetWeakestSwarmStrength()) { return TaskStatus.Failure; }
		}
		return TaskStatus.Success;
	}
}
