/*
 * Condition that subtracts the energy cost of the chosen special action from the group's current
 * energy. It succeeds if what remains is at least EnergyPercentageLeftRequired of the maximum
 * energy.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Swarm")]
public class HasEnoughEnergyAfterAction : Conditional {
  public enum AiSpecialAction {
    RangeAttack,
    SplitAttack,
    HeroSkillUsage
  }

  public SharedSwarmGroupController SwarmGroupController;

  public float EnergyPercentageLeftRequired = 0.1f;

  public AiSpecialAction ActionType;

  /// <summary>
  /// Overwritten on every update before it is read, so nothing carries over between ticks.
  /// </summary>
  private float energyLeft;

  public override TaskStatus OnUpdate() {
    if (SwarmGroupController.Value == null) {
      return TaskStatus.Failure;
    }

    switch (ActionType) {
      case AiSpecialAction.RangeAttack:
        energyLeft = SwarmGroupController.Value.CurrentSwarmEnergy.CurrentEnergy -
                     SwarmGroupController.Value.GetEnergyCostsForRangeAttack();
        break;
      case AiSpecialAction.SplitAttack:
        energyLeft = SwarmGroupController.Value.CurrentSwarmEnergy.CurrentEnergy -
                     SwarmGroupController.Value.GetEnergyCostsForSplitAttack();
        break;
      case AiSpecialAction.HeroSkillUsage:
        energyLeft = SwarmGroupController.Value.CurrentSwarmEnergy.CurrentEnergy -
                     SwarmGroupController.Value.GetEnergyCostsForHeroSkillUsage();
        break;

      // Reached only for values outside the three declared actions.
      default:
        return TaskStatus.Failure;
    }

    // Example: max 100, required 0.1 and current 50 give a threshold of 10; a cost of 35 leaves 15
    // and succeeds, while a cost of 45 leaves 5 and fails.
    return energyLeft >= (SwarmGroupController.Value.CurrentSwarmEnergy.EnergyMax * EnergyPercentageLeftRequired)
            ? TaskStatus.Success
            : TaskStatus.Failure;
  }
}
