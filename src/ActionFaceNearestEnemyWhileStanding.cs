using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Swarm")]
[TaskIcon("Assets/Behavior Designer Movement/Editor/Icons/{SkinColor}RotateTowardsIcon.png")]
public class ActionFaceNearestEnemyWhileStanding : Action {
	public SharedSwarmGroupController SwarmGroupController;
	public SharedAiVision AiVision;

	private KnownEnemySwarm currentlyFacingEnemy;
	private Vector3 facingPoint;
	private Vector3 groupCenter;
	private float aimPointOffset;

	public override TaskStatus OnUpdate() {
		if (this.SwarmGroupController.Value == null) {
			return TaskStatus.Failure;
		}

		if (this.AiVision.Value == null) {
			return TaskStatus.Failure;
		}

		// The offset is half the group radius. It multiplies a normalized vector, so
		// the facing point stays at the same distance whatever the enemy's distance.
		aimPointOffset = this.AiVision.Value.GetGroupRadius() * 0.5f;
		currentlyFacingEnemy = this.AiVision.Value.GetClosestEnemySwarmInSight();
		if (currentlyFacingEnemy != null) {
			groupCenter = this.SwarmGroupController.Value.GetGroupCenter();
			// This points from the group to the enemy, so the facing point lies on the enemy's
			// side, just ahead of the group.
			var groupToEnemyDirection = (currentlyFacingEnemy.Swarm.GetSwarmPosition() - groupCenter).normalized;
			var newFacingPoint = groupCenter + (groupToEnemyDirection) * aimPointOffset;
			// Moves only when the point changes, so the same order is not reissued on every tick.
			if (newFacingPoint != facingPoint) {
				facingPoint = newFacingPoint;
				this.SwarmGroupController.Value.MoveToSwarmCenter(facingPoint);
			}
		}
		return TaskStatus.Success;
	}
}
