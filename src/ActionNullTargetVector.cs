/*
 * Action that resets the shared vector to zero and succeeds; the stop-order task and the
 * target-changed check both treat a zero point as no target.
 */
using System;
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Swarm")]
public class ActionNullTargetVector : BehaviorDesigner.Runtime.Tasks.Action {
  public SharedVector3 TargetVector;

  public override TaskStatus OnUpdate() {
    TargetVector.Value = Vector3.zero;
    return TaskStatus.Success;
  }
}
