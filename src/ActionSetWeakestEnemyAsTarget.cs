/*
 * Action that takes the AI vision's closest weak enemy in sight and stores its swarm in
 * TargetSwarm. It fails when there is no vision or no such enemy.
 */
using System;
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Swarm")]
public class ActionSetWeakestEnemyAsTarget : BehaviorDesigner.Runtime.Tasks.Action {
  public SharedAiVision AiVision;
  public SharedSwarmController TargetSwarm;

  public override TaskStatus OnUpdate() {
    // Only Value is checked, so the AiVision variable itself must be assigned in the tree.
    if (AiVision.Value == null) {
      return TaskStatus.Failure;
    }

    //get closest enemy in sight
    KnownEnemySwarm weakestEnemySwarm = AiVision.Value.GetClosestWeakEnemyInSight();
    if (weakestEnemySwarm == null) {
      return TaskStatus.Failure;
    }

    TargetSwarm.Value = weakestEnemySwarm.Swarm;

    return TaskStatus.Success;
  }
}
