/*
 * Aims a swarm group at where a moving target swarm will be, using a first-order intercept from
 * InterceptTarget. It stores that point, plus the target's speed and heading, in shared variables.
 * Any exception is logged and turned into Failure.
 */
using System;
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Swarm")]
[TaskIcon("Assets/Behavior Designer Movement/Editor/Icons/{SkinColor}PursueIcon.png")]
public class ActionCalcInterceptionCourse : BehaviorDesigner.Runtime.Tasks.Action {
	public SharedSwarmGroupController SwarmGroupController;
	public SharedSwarmController TargetSwarm;
	public SharedVector3 MovementTargetPoint;
	public SharedFloat LastTargetSpeed;
	public SharedVector3 LastTargetDirection;

	public override TaskStatus OnUpdate() {
		try {
			// Return failure because we need a target
			if (this.SwarmGroupController.Value == null) {
				return TaskStatus.Failure;
			}

			if (TargetSwarm.Value == null) {
				return TaskStatus.Failure;
			}

			if (!TargetSwarm.Value.IsAlive()) {
				return TaskStatus.Failure;
			}

			Vector3 swarmPosition = this.SwarmGroupController.Value.GetGroupCenter();
			float swarmSpeed = this.SwarmGroupController.Value.GetAverangeSwarmSpeed();
			// Own velocity is heading times average speed; the same speed is also passed to the
			// intercept solver on its own.
			Vector3 swarmVelocity = this.SwarmGroupController.Value.GetSwarmDirection() * swarmSpeed;

			Vector3 targetSwarmPosition = TargetSwarm.Value.GetSwarmPosition();
			float targetSwarmSpeed = TargetSwarm.Value.SwarmSpeedPerSecond;
			Vector3 targetSwarmVelocity = TargetSwarm.Value.GetSwarmDirection() * targetSwarmSpeed;


			Vector3 moveTargetPoint;
			// A stopped target, or one that reports it has reached its destination, is chased at
			// its current position instead of a predicted one.
			if (targetSwarmSpeed <= 0 || TargetSwarm.Value.SwarmAtTarget) {
				moveTargetPoint = targetSwarmPosition;
			}
			else {
				moveTargetPoint = InterceptTarget.FirstOrderIntercept(swarmPosition, swarmVelocity, swarmSpeed, targetSwarmPosition, targetSwarmVelocity);
			}

			// These last-seen values are written on every success, so other tasks can read the
			// target's motion from this update.
			LastTargetSpeed.Value = targetSwarmSpeed;
			LastTargetDirection.Value = TargetSwarm.Value.GetSwarmDirection();
			MovementTargetPoint.Value = moveTargetPoint;
			return TaskStatus.Success;
		}
		catch (Exception ex) {
			DebugController.LogError("Calc of Interception Course failed because of Exception: " + ex);
			return TaskStatus.Failure;
		}
	}
}
