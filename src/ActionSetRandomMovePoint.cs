/*
 * Action that picks a random ground point on the battlefield and writes it to the movement target.
 * It fails only when no environment controller instance exists.
 */
using System;
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Swarm")]
public class ActionSetRandomMovePoint : BehaviorDesigner.Runtime.Tasks.Action {
  public SharedVector3 MovementTargetPoint;

  public override TaskStatus OnUpdate() {
    if (EnvironmentController.Instance == null) {
      return TaskStatus.Failure;
    }

    Vector2 battlefieldSize = EnvironmentController.Instance.GetEnvironmentDimension();

    // The area is treated as centered on the origin: a size of (100, 60) gives x in [-50, 50] and
    // z in [-30, 30], with y fixed at 0.
    MovementTargetPoint.Value = new Vector3(UnityEngine.Random.Range(-battlefieldSize.x / 2f,
      battlefieldSize.x / 2f), 0, UnityEngine.Random.Range(-battlefieldSize.y / 2f, battlefieldSize.y / 2f));

    return TaskStatus.Success;
  }
}
