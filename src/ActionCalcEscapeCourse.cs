/*
 * Chooses a flight target that leads a swarm group away from its dangerous enemies while staying
 * inside the map. OnUpdate combines unit vectors pointing away from each alert-level threat and
 * projects the result to the edge of the visibility range. It then asks EnvironmentController
 * whether that point crosses a border. If so, Helpers.FindIntersection finds where the path meets
 * the border line, and the group either bounces via ActionBounceOfBorder.BouceOfMapBounds or stops
 * short of the wall. The result goes into the shared MovementTargetPoint.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using System.Collections.Generic;

[TaskCategory("Swarm")]
[TaskIcon("Assets/Behavior Designer Movement/Editor/Icons/{SkinColor}EvadeIcon.png")]
public class ActionCalcEscapeCourse : Action {
	public SharedAiVision AiVision;
	public SharedSwarmGroupController SwarmGroupController;
	public SharedSwarmController AttackerSwarm;
	public SharedVector3 MovementTargetPoint;
	public bool SimpleReflect;

	/// <summary>
	/// These values are fields rather than locals, so escapeDirection keeps its last value between
	/// updates and is reused when no dangerous enemy is reported.
	/// </summary>
	private Vector3 escapePoint3D;
	private Vector2 escapePoint2D;
	private bool linesIntersect;
	private bool segmentsIntersect;
	private Vector3 escapeDirection;
	private Vector2 intersection2D;
	private Vector2 closestPointToIntersectionOfSegmentOne2D;
	private Vector2 closestPointToIntersectionOfSegmentTwo2D;
	private Vector3 swarmPosition3D;
	private Vector2 swarmPosition2D;
	private Vector2[] borderLine;
	private Vector3 borderCollisionNormal;
	private float distance;
	private float wholeGroupRadius;
	private Vector3 movementVector;

	public override TaskStatus OnUpdate() {
		if (this.AiVision.Value == null) {
			return TaskStatus.Failure;
		}

		if (this.SwarmGroupController == null) {
			return TaskStatus.Failure;
		}

		if (AttackerSwarm.Value == null || !AttackerSwarm.Value.IsAlive()) {
			return TaskStatus.Failure;
		}

		List<KnownEnemySwarm> dangerousEnemies= this.AiVision.Value.GetAllDangerousEnemySwarms(AiVisualDistance.Alert);
		swarmPosition3D = this.SwarmGroupController.Value.GetGroupCenter();
		// The first dangerous enemy becomes the shared attacker used by the bounce step. With
		// several enemies, unit vectors away from each are summed: enemies due east and due north
		// give (-1,0,0)+(0,0,-1), normalized to about (-0.71, 0, -0.71). Two enemies on exactly
		// opposite sides cancel to zero, Normalize leaves zero, and the target becomes the group
		// center.
		if (dangerousEnemies.Count > 0) {
			AttackerSwarm.Value = dangerousEnemies[0].Swarm;
			if (dangerousEnemies.Count > 1) {
				escapeDirection = Vector3.zero;
				for (var i = 0; i < dangerousEnemies.Count; ++i) {
					var currDir = (swarmPosition3D - dangerousEnemies[i].Swarm.GetSwarmPosition()).normalized;
					if (i == 0) {
						escapeDirection = currDir;
					}
					else {
						escapeDirection += currDir;
					}
				}
				escapeDirection.Normalize();
			}
			else {
				escapeDirection = (swarmPosition3D - AttackerSwarm.Value.GetSwarmPosition()).normalized;
			}
		}

		escapePoint3D = swarmPosition3D + escapeDirection * this.AiVision.Value.GetVisibilityRange();
		borderCollisionNormal = EnvironmentController.Instance.GetEnvironemtBorderCollisionNormal(escapePoint3D);

		// A zero normal means the projected escape point is inside the map, so it is used
		// unchanged.
		if (borderCollisionNormal != Vector3.zero) {
			swarmPosition2D = Helpers.Vector3ToVector2(swarmPosition3D);
			escapePoint2D = Helpers.Vector3ToVector2(escapePoint3D);
			borderLine = EnvironmentController.Instance.GetBorderLine(borderCollisionNormal);
			Helpers.FindIntersection(swarmPosition2D, escapePoint2D, borderLine[0], borderLine[1], out linesIntersect,
										out segmentsIntersect, out intersection2D,
										out closestPointToIntersectionOfSegmentOne2D, out closestPointToIntersectionOfSegmentTwo2D);
			// Calculated Escape will hit border
			wholeGroupRadius = this.SwarmGroupController.Value.GetWholeSwarmGroupRadius();
			if (!linesIntersect) { // is possible because call of outside functions
				MovementTargetPoint.Value = escapePoint3D;
				return TaskStatus.Success;
			}

			// Bounces when the path meets the border within the group radius plus 5% of the group
			// center, since the group then has no room to run toward the wall.
			if (Vector2.Distance(swarmPosition2D, intersection2D) <= wholeGroupRadius*1.05) {// close to wall bounce
				movementVector = escapePoint3D - swarmPosition3D;
				if (SimpleReflect) {
					escapePoint3D = swarmPosition3D + Vector3.Reflect(movementVector, borderCollisionNormal);
				}
				else {
					escapePoint3D = ActionBounceOfBorder.BouceOfMapBounds(this.SwarmGroupController.Value, AttackerSwarm.Value, borderCollisionNormal);
				}
			}
			else { // run fast into diagonal, max. distance to wall
				// Otherwise the group runs along its escape direction but stops one group radius
				// short of the border. A crossing 30 away with radius 5 gives a target 25 along
				// the escape direction.
				distance = Vector3.Distance(swarmPosition3D, Helpers.Vector2ToVector3(intersection2D));
				escapePoint3D = swarmPosition3D + escapeDirection * (distance - wholeGroupRadius);
			}
		}

		MovementTargetPoint.Value = escapePoint3D;
		return TaskStatus.Success;
	}
}
