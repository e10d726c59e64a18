using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Swarm")]
public class ActionChooseStrategy : Action {
	public SharedSwarmGroupController SwarmGroupController;
	public SharedAiVision AiVision;
	public SharedInt Strategy;
	public int WeakGroupStrength;
	public float LowEnergyPercentage = 0.1f;

	// 0 = Defense, Rest, Recharge, out of range attacks, close camp, defend goal, stay alert out of range
	// 1 = Attack, attack close, in range attacks
	public override TaskStatus OnUpdate() {
		if (this.SwarmGroupController == null) {
			return TaskStatus.Failure;
		}

		// Being out of energy or at or below LowEnergyPercentage (10% by default) forces Defense.
		// Otherwise Attack is chosen only below WeakGroupStrength, and in every other case
		// Strategy is left as it was.
		if (this.SwarmGroupController.Value.CurrentSwarmEnergy.IsInNoEnergyState ||
			!this.SwarmGroupController.Value.CurrentSwarmEnergy.IsEnergyAboveGivenPercentage(LowEnergyPercentage)) {
			Strategy.Value = (int) StrategyEnums.Defense;
			return TaskStatus.Success;
		}
		else {
			if (this.SwarmGroupController.Value.GetGroupStrength() < WeakGroupStrength) {
				Strategy.Value = (int) StrategyEnums.Attack;
				return TaskStatus.Success;
			}
			else {
				return TaskStatus.Success;
			}
		}
	}
}
