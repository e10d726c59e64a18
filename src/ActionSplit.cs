/*
 * Action that splits the group's swarm when the controller allows it, and records the time of a
 * successful split on the group's AI vision.
 */
using System;
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Swarm")]
public class ActionSplit : BehaviorDesigner.Runtime.Tasks.Action {

  public SharedSwarmGroupController SwarmGroupController;

  public override TaskStatus OnUpdate() {

    if (SwarmGroupController == null) {
      return TaskStatus.Failure;
    }

    // The permission check runs first; SplitSwarm can still return false, which also yields
    // Failure and leaves the split time unchanged.
    if (!SwarmGroupController.Value.CanSwarmBeSplitted()) {
      return TaskStatus.Failure;
    }

    if (SwarmGroupController.Value.SplitSwarm()) {
      // Groups without AI vision still split; only the time stamp is skipped.
      if(SwarmGroupController.Value.AiVision != null) {
        SwarmGroupController.Value.AiVision.SetLastAiSplitTime(Time.time);
      }
      return TaskStatus.Success;
    }

    return TaskStatus.Failure;
  }
}
