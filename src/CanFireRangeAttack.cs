/*
 * Condition that succeeds when the group controller reports that a range attack can be fired. It
 * fails when the controller says no or its value is null.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Swarm")]
public class CanFireRangeAttack : Conditional {
  public SharedSwarmGroupController SwarmGroupController;

  public override TaskStatus OnUpdate() {
    if (SwarmGroupController.Value == null) {
      return TaskStatus.Failure;
    }

    return SwarmGroupController.Value.CanFireRangeAttack() ? TaskStatus.Success : TaskStatus.Failure;
  }
}
