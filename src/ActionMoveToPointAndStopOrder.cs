/*
 * Behavior-tree action that sends the controller a stop request for its own group id and the
 * shared target point, then succeeds at once. It fails when no controller variable is assigned or
 * the point is zero.
 */
using System;
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Swarm")]
[TaskIcon("Assets/Behavior Designer Tactical/Editor/Icons/{SkinColor}AttackIcon.png")]
public class ActionMoveToPointAndStopOrder : BehaviorDesigner.Runtime.Tasks.Action {
  public SharedSwarmGroupController SwarmGroupController;

  public SharedVector3 MovementTargetPoint;

  public override TaskStatus OnUpdate() {
    if (SwarmGroupController == null) {
      return TaskStatus.Failure;
    }

    // A zero vector counts as no target here; ActionNullTargetVector writes exactly this value to
    // clear the point.
    if (MovementTargetPoint.Value == Vector3.zero) {
      return TaskStatus.Failure;
    }

    SwarmGroupController.Value.RequestOnStoppGroupMovement(SwarmGroupController.Value.GetGroupId(), MovementTargetPoint.Value);

    return TaskStatus.Success;
  }
}
