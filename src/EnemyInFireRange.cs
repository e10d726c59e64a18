/*
 * Condition that picks the closest most dangerous enemy in the AI vision's sight as the range
 * attack target and works out where to aim. The aim point starts at the target's position
 * predicted for the shot's impact time. It then gets a random distance error along the line from
 * shooter to target and a random sideways spread. When CheckForSelfHit is on, the shot is refused
 * if that final point would hit one of the group's own swarms. Target and point are written to
 * shared variables before the self-hit check, so they stay set even when the task fails.
 */
using System;
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Swarm")]
public class EnemyInFireRange : Conditional {
  public SharedSwarmGroupController SwarmGroupController;
  public SharedAiVision AiVision;
  public SharedSwarmController RangeAttackTarget;
  public SharedVector3 RangeAttackTargetPoint;
  public bool CheckForSelfHit = false;

  public float ErrorImpactDistanceFactor = 0.05f;
  public float ErrorSpreadInMeters = 1f;

  public override TaskStatus OnUpdate() {

    SwarmController potentialTarget = GetMostDangerousEnemyInRange();

    if (potentialTarget == null) {
      return TaskStatus.Failure;
    }

    RangeAttackTarget.Value = potentialTarget;

    SwarmGroupController.RangeAttackInfo attackInfo = SwarmGroupController.Value.GetRangeAttackInfo();

    RangeAttackTargetPoint.Value = potentialTarget.GetPredictedSwarmPosition(attackInfo.TimeTillImpact);

    //apply errorFactor
    if (ErrorImpactDistanceFactor > 0) {
      // The distance from the shooter is scaled, so the offset grows with the range of the shot.
      // With factor 0.05 and a target 100 m away, it lands between 97.5 and 102.5 m away.
      Vector3 shooterPosition = SwarmGroupController.Value.GetGroupCenter();
      RangeAttackTargetPoint.Value = shooterPosition + (RangeAttackTargetPoint.Value - shooterPosition) * (1f + UnityEngine.Random.Range(-ErrorImpactDistanceFactor / 2, ErrorImpactDistanceFactor / 2));
    }

    //sprad distance vector
    if(ErrorSpreadInMeters > 0f) {
      // The offset lies in the ground plane: with 1 m the point moves up to 1 m in any horizontal
      // direction, and the circle's y becomes z.
      Vector2 spreadVec = UnityEngine.Random.insideUnitCircle * ErrorSpreadInMeters;
      RangeAttackTargetPoint.Value += new Vector3(spreadVec.x, 0, spreadVec.y);
    }

    // Uses the already perturbed point, so the check covers where the shot will actually be aimed.
    if (CheckForSelfHit && WillIHitMyself(RangeAttackTargetPoint.Value, attackInfo)) {
      return TaskStatus.Failure;
    }

    return TaskStatus.Success;
  }

  private bool WillIHitMyself(Vector3 targetPoint, SwarmGroupController.RangeAttackInfo attackInfo) {
    for (int i = 0; i < SwarmGroupController.Value.GetSwarms().Count; i++) {
      SwarmController swarm = SwarmGroupController.Value.GetSwarms()[i];

      // Each own swarm is also predicted at impact time, so a swarm moving into the impact radius
      // counts as a hit too.
      if (Helpers.In2dCircle(swarm.GetPredictedSwarmPosition(attackInfo.TimeTillImpact), targetPoint, attackInfo.ImpactRadius)) {
        return true;
      }
    }

    return false;
  }


  private SwarmController GetMostDangerousEnemyInRange() {
    if (AiVision.Value == null) {
      return null;
    }

    KnownEnemySwarm targetEnemy = AiVision.Value.GetClosestMostDangerousEnemyInSight();

    return targetEnemy != null ? targetEnemy.Swarm : null;
  }

}
