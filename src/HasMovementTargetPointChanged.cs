/*
 * Condition that succeeds once each time the shared target point takes a new non-zero value,
 * remembering the last point seen in its own field.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Swarm")]
public class HasMovementTargetPointChanged : Conditional {
  public SharedVector3 MovementTargetPoint;
  public Vector3 LastMovementTarget;

  public override TaskStatus OnUpdate() {

    // A zero point fails without updating the stored value, so clearing a point and then restoring
    // the same point is not reported as a change.
    if (MovementTargetPoint.Value == Vector3.zero) {
      return TaskStatus.Failure;
    }


    //check if target has moved
    if (LastMovementTarget != MovementTargetPoint.Value) {
      LastMovementTarget = MovementTargetPoint.Value;
      return TaskStatus.Success;
    }

    return TaskStatus.Failure;
  }
}
