/*
 * Action that stores the position of the rune stone closest to the group's center as the movement
 * target and the stone itself as the conquer object.
 */
using System;
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Swarm")]
public class ActionSetRuneStoneAsTarget : BehaviorDesigner.Runtime.Tasks.Action {
  public SharedSwarmGroupController SwarmGroupController;

  public SharedVector3 MovementTargetPoint;

  public SharedConquerObject ConquerObject;

  public override TaskStatus OnUpdate() {
    if (SwarmGroupController == null) {
      return TaskStatus.Failure;
    }

    if (BattlefieldInfo.Instance == null) {
      return TaskStatus.Failure;
    }

    RuneStone runeStone =
            BattlefieldInfo.Instance.GetClosestRuneStone(SwarmGroupController.Value.GetGroupCenter(),
                                                         SwarmGroupController.Value);

    if (runeStone != null) {
      MovementTargetPoint.Value = runeStone.transform.position;
      ConquerObject.Value = runeStone;
    } else {
      // On failure neither shared variable is touched, so a stone and point chosen earlier stay in
      // place.
      return TaskStatus.Failure;
    }

    return TaskStatus.Success;
  }
}
