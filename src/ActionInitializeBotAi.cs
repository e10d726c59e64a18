/*
 * Sets up the bot AI when the behavior tree wakes. It finds the SwarmGroupController in the parent
 * hierarchy, initializes its AiVision with it, and stores both in shared variables. It then copies
 * the skill set's reaction times into the main behavior tree.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Swarm")]
public class ActionInitializeBotAi : Action {
	public SharedSwarmGroupController SwarmGroupController;
	public SharedAiVision AiVision;
	public override void OnAwake() {
		// Runs only while the shared controller is still unset, so a tree that already has one
		// skips the whole setup.
		if (this.SwarmGroupController.Value == null) {
			var swarmGroupController = gameObject.GetComponentInParent<SwarmGroupController>();
			this.SwarmGroupController.Value = swarmGroupController;
			var aiVision = swarmGroupController.AiVision;
			if (aiVision != null) {
				aiVision.Init(swarmGroupController);
				this.AiVision.Value = aiVision;
				// Falls back to the first BehaviorTree under the controller when none was
				// assigned.
				if (aiVision.MainAiBehaviorTree == null) {
					aiVision.MainAiBehaviorTree = swarmGroupController.GetComponentInChildren<BehaviorTree>();
				}

				// Reaction Times belongs to behavior tree
				aiVision.MainAiBehaviorTree.SetVariableValue("ReactionTimeMin", this.SwarmGroupController.Value.AiVision.BotDifficulty.SkillSet.ReactionTimeMinMax.x);
				aiVision.MainAiBehaviorTree.SetVariableValue("ReactionTimeMax", this.SwarmGroupController.Value.AiVision.BotDifficulty.SkillSet.ReactionTimeMinMax.y);
			}
			else {
				DebugController.LogError("Unable to Initialize Ai, because AiVision on SwarmGroupController is null!");
			}
		}
	}
}
