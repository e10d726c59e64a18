/*
 * Computes where a range attack should land on a target swarm. It predicts the target's position
 * after the projectile's travel time, then roughens it with the bot's skill-set distance error and
 * spread. Hero attacks use a fixed fire offset instead of the range attack's time till impact.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Swarm")]
public class ActionCalcRangeAttackPoint : Action {
	public SharedSwarmGroupController SwarmGroupController;
	public SharedSwarmController TargetSwarm;
	public SharedVector3 RangeAttackTargetPoint;
	public SharedFloat TimeTillImpact;
	public bool IsHeroRangeAttack;
	public float HeroRangeAttackFireOffset = 0.2f;

	public override TaskStatus OnUpdate() {
		// Return failure because we need a target
		if (this.SwarmGroupController == null) {
			return TaskStatus.Failure;
		}

		if (TargetSwarm.Value == null || !TargetSwarm.Value.IsAlive()) {
			return TaskStatus.Failure;
		}

		SwarmGroupController.RangeAttackInfo aiRangeAttackInfo = this.SwarmGroupController.Value.GetRangeAttackInfo();
		// TimeTillImpact is written first because the prediction below reads it back.
		TimeTillImpact.Value = IsHeroRangeAttack ? HeroRangeAttackFireOffset : aiRangeAttackInfo.TimeTillImpact;
		RangeAttackTargetPoint.Value = TargetSwarm.Value.GetPredictedSwarmPosition(TimeTillImpact.Value);
		// The distance error scales the whole world position, not the distance from the shooter.
		// With factor 0.2, the point (100, 0, 50) lands anywhere between (90, 0, 45) and (110, 0,
		// 55).
		if (this.SwarmGroupController.Value.AiVision.BotDifficulty.SkillSet.RangeAttackDistErrorFactor > 0) {
			RangeAttackTargetPoint.Value *= (1 + UnityEngine.Random.Range(
				-this.SwarmGroupController.Value.AiVision.BotDifficulty.SkillSet.RangeAttackDistErrorFactor / 2,
				this.SwarmGroupController.Value.AiVision.BotDifficulty.SkillSet.RangeAttackDistErrorFactor / 2));
		}

		// Spread adds a random offset from within a disk of radius RangeAttackSpread, mapping the
		// circle's y onto world z so the point keeps its height.
		if (this.SwarmGroupController.Value.AiVision.BotDifficulty.SkillSet.RangeAttackSpread > 0) {
			Vector3 randomPositionOnCircleEdge = UnityEngine.Random.insideUnitCircle * this.SwarmGroupController.Value.AiVision.BotDifficulty.SkillSet.RangeAttackSpread;
			RangeAttackTargetPoint.Value = RangeAttackTargetPoint.Value + new Vector3(randomPositionOnCircleEdge.x, 0, randomPositionOnCircleEdge.y);
		}
		return TaskStatus.Success;
	}
}
