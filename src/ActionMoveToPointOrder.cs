/*
 * Behavior-tree action that issues one move order for the group to the shared target point and
 * reports Success in the same tick, without waiting for arrival.
 */
using System;
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Swarm")]
[TaskIcon("Assets/Behavior Designer Movement/Editor/Icons/{SkinColor}MoveTowardsIcon.png")]
public class ActionMoveToPointOrder : BehaviorDesigner.Runtime.Tasks.Action {

  public SharedSwarmGroupController SwarmGroupController;

  public SharedVector3 MovementTargetPoint;

  public override TaskStatus OnUpdate() {

    if (SwarmGroupController == null) {
      return TaskStatus.Failure;
    }

    // Unlike the stop order, a zero point is not rejected, so a cleared target is sent on as the
    // origin.
    SwarmGroupController.Value.MoveToPoint(MovementTargetPoint.Value);

    return TaskStatus.Success;
  }
}
