/*
 * Condition that asks the group controller whether it has the hero skill chosen in HeroSkillType;
 * the nested enum value is passed to HasAiHeroSkill unchanged.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Swarm")]
public class HasHeroSkill : Conditional {
  public enum AiHeroSkill {
    InstantRangeAttack,
    Shield,
    Charge
  }

  public SharedSwarmGroupController SwarmGroupController;
  public AiHeroSkill HeroSkillType;

  public override TaskStatus OnUpdate() {
    if (SwarmGroupController.Value == null) {
      return TaskStatus.Failure;
    }

    return SwarmGroupController.Value.HasAiHeroSkill(HeroSkillType) ? TaskStatus.Success : TaskStatus.Failure;
  }
}
