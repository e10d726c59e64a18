/*
 * Condition that samples the target swarm's speed, direction and moving state, and succeeds when
 * any of them differs from the values kept in shared variables. On a change it stores the new
 * values, so the next tick compares against them.
 */
using System;
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Swarm")]
public class HasTargetChangedDirection : Conditional {

  public SharedSwarmController TargetSwarm;
  public SharedFloat LastTargetSpeed;
  public SharedVector3 LastTargetDirection;
  public SharedBool LastIsMovingState;

  private float targetSpeed;
  private Vector3 targetDirection;
  private bool isMoving;

  public override TaskStatus OnUpdate() {
    // A dead or missing target fails without touching the stored values.
    if (TargetSwarm.Value == null || !TargetSwarm.Value.IsAlive()) {
      return TaskStatus.Failure;
    }

    targetSpeed = TargetSwarm.Value.SwarmSpeedPerSecond;
    targetDirection = TargetSwarm.Value.GetSwarmDirection();
    isMoving = !TargetSwarm.Value.SwarmAtTarget;

    // Speed uses a 0.1 tolerance, so 3.0 to 3.05 is no change but 3.0 to 3.2 is; Unity's Vector3
    // inequality also ignores very small direction differences.
    if (Math.Abs(targetSpeed - LastTargetSpeed.Value) > 0.1f || targetDirection != LastTargetDirection.Value || isMoving != LastIsMovingState.Value ) {
      LastTargetSpeed.Value = targetSpeed;
      LastTargetDirection.Value = targetDirection;
      LastIsMovingState.Value = isMoving;

      return TaskStatus.Success;
    }
    return TaskStatus.Failure;
  }
}
