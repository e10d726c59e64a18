/*
 * Action that finds the mercenary camp closest to the group's center, then stores its position as
 * the movement target and the camp as the conquer object.
 */
using System;
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Swarm")]
public class ActionSetMercenaryCampAsTarget : BehaviorDesigner.Runtime.Tasks.Action {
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

    MercenaryCamp mercenaryCamp =
            BattlefieldInfo.Instance.GetClosestMercenaryCamp(SwarmGroupController.Value.GetGroupCenter(),
                                                             SwarmGroupController.Value);

    if (mercenaryCamp != null) {
      MovementTargetPoint.Value = mercenaryCamp.transform.position;
      ConquerObject.Value = mercenaryCamp;
      return TaskStatus.Success;
    } else {
      // Clearing the object on failure stops an earlier camp from staying selected; the target
      // point keeps its old value.
      ConquerObject.Value = null;
      return TaskStatus.Failure;
    }
  }
}
