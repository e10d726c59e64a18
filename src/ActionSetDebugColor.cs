/*
 * Action that copies the inspector-set ColorToSet into a shared color variable and succeeds, so
 * other tasks can read the color from that variable.
 */
using System;
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Swarm")]
public class ActionSetDebugColor : BehaviorDesigner.Runtime.Tasks.Action {
  public SharedColor DebugColor;

  public Color ColorToSet;

  public override TaskStatus OnUpdate() {
    DebugColor.Value = ColorToSet;
    return TaskStatus.Success;
  }
}
