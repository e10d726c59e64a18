/*
 * Action that triggers the group's hero skill and turns the controller's boolean result into
 * Success or Failure. It fails when no controller variable is assigned.
 */
using System;
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Swarm")]
public class ActionUseHeroSkill : BehaviorDesigner.Runtime.Tasks.Action {
  public SharedSwarmGroupController SwarmGroupController;
  
  public override TaskStatus OnUpdate() {
    if (SwarmGroupController == null) {
      return TaskStatus.Failure;
    }

    return SwarmGroupController.Value.UseHeroSkill() ? TaskStatus.Success : TaskStatus.Failure;    
  }
}
