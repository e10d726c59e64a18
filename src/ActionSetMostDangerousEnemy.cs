/*
 * Action that asks the AI vision for its closest most dangerous enemy in sight and stores that
 * enemy's swarm in AttackerSwarm.
 */
using System;
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Swarm")]
public class ActionSetMostDangerousEnemy : BehaviorDesigner.Runtime.Tasks.Action {
  public SharedAiVision AiVision;
  public SharedSwarmController AttackerSwarm;

  public override TaskStatus OnUpdate() {
    //has AI vision ?
    if (AiVision == null || AiVision.Value == null) {
      return TaskStatus.Failure;
    }

    //get closest enemy in sight
    KnownEnemySwarm weakestEnemySwarm = AiVision.Value.GetClosestMostDangerousEnemyInSight();

    // With no enemy seen, AttackerSwarm keeps its previous value.
    if (weakestEnemySwarm == null) {
      return TaskStatus.Failure;
    }

    AttackerSwarm.Value = weakestEnemySwarm.Swarm;

    return TaskStatus.Success;
  }
}
