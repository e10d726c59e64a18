/*
 * Succeeds when the group has an AI hero skill of the configured HeroSkillType; a missing group or
 * a missing skill fails.
 */
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Swarm")]
public class IsHeroSkillReady : Conditional
{
    public SharedSwarmGroupController SwarmGroupController;
    /// <summary>
    /// The skill kind to look up, using the enum nested in HasHeroSkill.
    /// </summary>
    public HasHeroSkill.AiHeroSkill HeroSkillType;

    public override TaskStatus OnUpdate()
    {
        if (SwarmGroupController.Value == null)
        {
            // something wrong - or group is dead?
            return TaskStatus.Failure;
        }

        if (!SwarmGroupController.Value.HasAiHeroSkill(HeroSkillType))
        {
            // no matching AiHeroSkill found
            return TaskStatus.Failure;
        }

        return TaskStatus.Success;
    }
}
