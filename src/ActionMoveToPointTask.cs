/*
 * Behavior-tree action that keeps running until the group's center is within ArivalDistance of the
 * shared target point. It sends a move order on the first tick and again whenever the target point
 * changes.
 */
using System;
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

[TaskIcon("Assets/Behavior Designer Movement/Editor/Icons/{SkinColor}MoveTowardsIcon.png")]
[TaskCategory("Swarm")]
public class ActionMoveToPointTask : BehaviorDesigner.Runtime.Tasks.Action {
  public SharedSwarmGroupController SwarmGroupController;

  public SharedVector3 MovementTargetPoint;

  public float ArivalDistance = 5f;

  private Vector3 moveOrderPoint;

  private bool moveOrderSent;

  public override void OnStart() {
    // Reset on every start so a re-entered task sends a fresh order instead of relying on one from
    // an earlier run.
    moveOrderSent = false;
  }

  public override TaskStatus OnUpdate() {
    if (SwarmGroupController == null) {
      return TaskStatus.Failure;
    }

    //stop if close enough
    if (Vector3.Distance(SwarmGroupController.Value.GetGroupCenter(), MovementTargetPoint.Value) <= ArivalDistance) {
      // Example: a center 4 m from the point with ArivalDistance 5 succeeds before any order is
      // sent.
      return TaskStatus.Success;
    }

    // Re-sends only when the point has moved, so a fixed target gets one order per run rather than
    // one per tick.
    if (!moveOrderSent || moveOrderPoint != MovementTargetPoint.Value) {
      moveOrderSent = true;
      moveOrderPoint = MovementTargetPoint.Value;
      SwarmGroupController.Value.MoveToPoint(MovementTargetPoint.Value);
    }

    return TaskStatus.Running;
  }
}
