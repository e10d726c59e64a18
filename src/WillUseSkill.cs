/*
 * Behavior-tree condition that rolls against the SkillUsageProbability of the bot difficulty in
 * the group's AiVision, so it succeeds or fails at random on each update.
 */
using UnityEngine;

using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Swarm")]
public class WillUseSkill : Conditional
{
	public SharedSwarmGroupController SwarmGroupController;

	public override TaskStatus OnUpdate()
	{
		if (this.SwarmGroupController.Value == null) { return TaskStatus.Failure; }
		return Helpers.RollTwoFaceDiceWithChance (this.SwarmGroupController.Value.AiVision.BotDifficulty.SkillSet.SkillUsageProbability) ? TaskStatus.Success : TaskStatus.Failure;
	}	
}
