/*
 * Action that clears the shared target swarm by setting it to null and always succeeds, so later
 * checks on that variable find no target.
 */
using System;
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Swarm")]
public class ActionNullTargetVar : BehaviorDesigner.Runtime.Tasks.Action {
  public SharedSwarmController Target;

  public override TaskStatus OnUpdate() {
    Target.Value = null;
    return TaskStatus.Success;
  }
}
