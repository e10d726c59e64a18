/*
 * Behavior-tree condition that succeeds when the shared AiVision reports the target swarm as
 * visible.
 */
using UnityEngine;

using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Swarm")]
[TaskIcon("Assets/Behavior Designer Movement/Editor/Icons/{SkinColor}CanSeeObjectIcon.png")]
public class IsTargetVisible : Conditional
{
    public SharedSwarmController TargetSwarm;
    public SharedAiVision AiVision;

    public override TaskStatus OnUpdate()
	{
		// This tests the shared variable itself and its Value.
		if (this.AiVision == null || this.AiVision.Value == null) { return TaskStatus.Failure; }
		// A dead target fails even while its object is still set, so the vision check is only
		// asked about live swarms.
		if (TargetSwarm.Value == null || !TargetSwarm.Value.IsAlive()) { return TaskStatus.Failure; }
		return (this.AiVision.Value.IsSwarmVisible(TargetSwarm.Value)) ? TaskStatus.Success : TaskStatus.Failure;
    }
}
