/*
 * Behavior-tree condition that asks AiVision.IsEnemyFacingMe whether the observer swarm faces this
 * group within FieldOfViewAngle degrees.
 */
using UnityEngine;

using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Swarm")]
[TaskIcon("Assets/Behavior Designer Movement/Editor/Icons/{SkinColor}CanSeeObjectIcon.png")]
public class IsSwarmFacingMe : Conditional
{
	public SharedSwarmController ObserverSwarm;
	public SharedSwarmGroupController SwarmGroupController;
	public float FieldOfViewAngle = 30f;			// Specifies the field of view of the object.

	public override TaskStatus OnUpdate()
	{
		// Only the observer is checked here. A missing or dead observer fails before the vision
		// call.
		if (this.ObserverSwarm.Value == null || !this.ObserverSwarm.Value.IsAlive()) { return TaskStatus.Failure; }
		return AiVision.IsEnemyFacingMe (this.SwarmGroupController.Value, this.ObserverSwarm.Value, FieldOfViewAngle) ? TaskStatus.Success : TaskStatus.Failure;
	}
}
