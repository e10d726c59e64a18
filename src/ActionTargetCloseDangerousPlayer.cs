/*
 * Action that picks the AI vision's closest most dangerous enemy, querying with true, and stores
 * that swarm as the target. When a movement variable is assigned, it also stores the swarm's
 * current position as the movement point.
 */
using System;
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Swarm")]
public class ActionTargetCloseDangerousPlayer : BehaviorDesigner.Runtime.Tasks.Action {
  public SharedAiVision AiVision;
  public SharedSwarmController TargetSwarm;
  public SharedVector3 MovementTargetPoint;

  public override TaskStatus OnUpdate() {
    if (AiVision.Value == null) {
      return TaskStatus.Failure;
    }

    //get closest enemy in sight
    KnownEnemySwarm weakestEnemySwarm = AiVision.Value.GetClosestMostDangerousEnemyInSight( true );
    if(weakestEnemySwarm == null) {
      return TaskStatus.Failure;
    }

    TargetSwarm.Value = weakestEnemySwarm.Swarm;

    // The movement variable is optional; the point written is the swarm's present position, not a
    // predicted one.
    if(MovementTargetPoint != null) {
      MovementTargetPoint.Value = weakestEnemySwarm.Swarm.GetSwarmPosition();
    }
    return TaskStatus.Success;
  }
}
