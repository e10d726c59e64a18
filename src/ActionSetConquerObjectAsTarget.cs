/*
 * Behavior-tree action that finds the conquerable object of the kind chosen in Type that lies
 * closest to the group's center, and writes both its position and the object into shared
 * variables. It fails without a controller variable, without a battlefield info instance, with
 * Type None, or when no such object is found. The rune-stone and mercenary-camp branches do the
 * same work as ActionSetRuneStoneAsTarget and ActionSetMercenaryCampAsTarget.
 */
using System;
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Swarm")]
public class ActionSetConquerObjectAsTarget : BehaviorDesigner.Runtime.Tasks.Action {
  public SharedSwarmGroupController SwarmGroupController;

  public SharedVector3 MovementTargetPoint;

  public SharedConquerObject ConquerObject;

  /// <summary>
  /// Defaults to RuneStone when the tree does not assign a value.
  /// </summary>
  public SharedConquerObjectType Type = ConquerObjectType.RuneStone;

  public override TaskStatus OnUpdate() {
    if (SwarmGroupController == null) {
      return TaskStatus.Failure;
    }

    if (BattlefieldInfo.Instance == null) {
      return TaskStatus.Failure;
    }

    // None is caught before the switch so it gets its own warning instead of the generic one in
    // the default branch.
    if (Type.Value == ConquerObjectType.None) {
      DebugController.LogWarning("Type of ConquerObject not set!");
      return TaskStatus.Failure;
    }

    switch (Type.Value) {
      case ConquerObjectType.RuneStone:
        RuneStone runeStone =
                BattlefieldInfo.Instance.GetClosestRuneStone(SwarmGroupController.Value.GetGroupCenter(),
                                                             SwarmGroupController.Value);

        if (runeStone != null) {
          MovementTargetPoint.Value = runeStone.transform.position;
          ConquerObject.Value = runeStone;
          return TaskStatus.Success;
        }
        // A missing object falls through to the final Failure and leaves the previous target point
        // and object unchanged, whereas ActionSetMercenaryCampAsTarget nulls the object.
        break;

      case ConquerObjectType.MercenaryCamp:
        MercenaryCamp mercenaryCamp =
                BattlefieldInfo.Instance.GetClosestMercenaryCamp(SwarmGroupController.Value.GetGroupCenter(),
                                                                 SwarmGroupController.Value);
        if (mercenaryCamp != null) {
          MovementTargetPoint.Value = mercenaryCamp.transform.position;
          ConquerObject.Value = mercenaryCamp;
          return TaskStatus.Success;
        }
        break;

      default:
        DebugController.LogWarning("Unable to Set ConquerObject of Type '" + Type +
                                   "' as target, procedure not defined!");
        break;
    }
    return TaskStatus.Failure;
  }
}
