/*
 * Behavior-tree condition that measures the distance from the group's center to another swarm. It
 * compares that distance with the threshold the group's AiVision returns for the chosen
 * DistanceType, and succeeds at or inside the threshold.
 */
using UnityEngine;

using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Swarm")]
[TaskIcon("Assets/Behavior Designer Movement/Editor/Icons/{SkinColor}WithinDistanceIcon.png")]
public class IsTargetWithinRange : Conditional
{
    public SharedSwarmGroupController SwarmGroupController;
    public SharedSwarmController OtherSwarm;
    public AiVisualDistance DistanceType;

    /// <summary>
    /// Both fields are recomputed on every update and hold only the values from the last check.
    /// </summary>
    private float distanceThreshold;
    private float distance;

    public override TaskStatus OnUpdate()
    {
        if (this.SwarmGroupController.Value == null) { return TaskStatus.Failure; }
        if (this.SwarmGroupController.Value.AiVision == null) { return TaskStatus.Failure; }
        if (this.OtherSwarm.Value == null || !this.OtherSwarm.Value.IsAlive()) { return TaskStatus.Failure; }
        
        distanceThreshold = this.SwarmGroupController.Value.AiVision.GetAiVisualDistance(this.DistanceType);
		distance = Vector3.Distance(this.OtherSwarm.Value.GetSwarmPosition(), this.SwarmGroupController.Value.GetGroupCenter());
        // A distance equal to the threshold, for example 10 against 10, counts as in range.
        return ((distance <= distanceThreshold) ? TaskStatus.Success : TaskStatus.Failure);
    }
}
