/*
 * Picks a new movement target for a swarm group that has reached a map border. OnUpdate either
 * mirrors the current flight vector about the border normal, or calls BouceOfMapBounds when a live
 * attacker is known and SimpleReflect is off. BouceOfMapBounds turns the border normal into one of
 * eight Border values, switching to a corner when the group sits near one. It also sorts the
 * attacker's direction into one of eight RelativePosition sectors and asks GetEscapeDirection for
 * a step along the wall. That step is then stretched to the group's visibility range. Corner
 * positions come from the EnvironmentController singleton.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Swarm")]
public class ActionBounceOfBorder : Action {
	public SharedVector3 MovementTargetPoint;
	public SharedVector3 CollisionBorderNormal;
	public SharedSwarmGroupController SwarmGroupController;
	public SharedSwarmController AttackerSwarm;
	public bool SimpleReflect;

	/// <summary>
	/// Sideways part added to an escape direction to push it off the wall; with drift 0.25, an
	/// escape from the top border along x becomes (1, 0, -0.25). It is static and not readonly, so
	/// any change applies to every instance.
	/// </summary>
	private static float drift = 0.25f;
	/// <summary>
	/// Compass directions on the x/z plane, in the same order as RelativePosition, so an array
	/// index can be cast straight to that enum. The diagonal entries are not normalized and have
	/// length √2.
	/// </summary>
	private static readonly Vector3[] RealtiveDirections = {
		Vector3.forward,                   // top
		Vector3.forward + Vector3.right,   // top right
		Vector3.right,                     // right
		Vector3.back + Vector3.right,      // bottom right
		Vector3.back,                      // bottom
		Vector3.back + Vector3.left,       // bottom left
		Vector3.left,                      // left
		Vector3.forward + Vector3.left     // top left
	};

	public enum RelativePosition {
		Top,
		TopRight,
		Right,
		BottomRight,
		Bottom,
		BottomLeft,
		Left,
		TopLeft
	}

	public enum Border {
		Top,
		TopRight,
		Right,
		BottomRight,
		Bottom,
		BottomLeft,
		Left,
		TopLeft
	}

	/// <summary>
	/// Returns the sector whose compass vector lies nearest, by straight-line distance, to the
	/// given direction. Example: the normalized direction (0.707, 0, 0.707) is about 0.77 from
	/// forward but about 0.41 from forward+right, so TopRight wins. Because the comparison is
	/// strict, a tie keeps the lower index, and a zero vector (attacker at the group center) yields
	/// Top.
	/// </summary>
	private static RelativePosition GetRelativeEnemyPosition(Vector3 directionVector) {
		float smallestDistance = float.PositiveInfinity;
		RelativePosition bestRelativePosition = RelativePosition.Top;
		for (int i = 0; i < ActionBounceOfBorder.RealtiveDirections.Length; i++) {
			Vector3 possibleDirection = ActionBounceOfBorder.RealtiveDirections[i];
			float distance = Vector3.Distance(directionVector, possibleDirection);
			if (smallestDistance > distance) {
				smallestDistance = distance;
				bestRelativePosition = (RelativePosition) i;
			}
		}
		return bestRelativePosition;
	}

	/// <summary>
	/// Distance from a position to one map corner taken from EnvironmentController. Only the four
	/// diagonal Border values set a corner; for Top, Right, Bottom or Left the distance is measured
	/// to the world origin.
	/// </summary>
	public static float GetEdgeDistance(Vector3 playerPos, Border edge) {
		Vector3 edgePosition = Vector3.zero;
		switch (edge) {
			case Border.TopRight:
				edgePosition = EnvironmentController.Instance.TopRightEdge;
				break;
			case Border.BottomRight:
				edgePosition = EnvironmentController.Instance.BottomRightEdge;
				break;
			case Border.BottomLeft:
				edgePosition = EnvironmentController.Instance.BottomLeftEdge;
				break;
			case Border.TopLeft:
				edgePosition = EnvironmentController.Instance.TopLeftEdge;
				break;
		}
		return Vector3.Distance(playerPos, edgePosition);
	}

	/// <summary>
	/// Maps the wall or corner being hit and the attacker's sector to a direction along the wall,
	/// away from the attacker, with drift pushing it off the wall. The result is not normalized;
	/// each returned vector has length about 1.03.
	/// </summary>
	public static Vector3 GetEscapeDirection(Vector3 playerPos, Vector3 enemyPos, RelativePosition enemyRelative, Border closeEnvironmentBorder) {
		switch (closeEnvironmentBorder) {
			case Border.Top:
			case Border.Bottom: {
					Vector3 direction;
					// Along a top or bottom wall the group moves on x. It runs right from an
					// attacker on the left, and away from the attacker's x when the attacker is
					// straight above or below.
					switch (enemyRelative) {
						case RelativePosition.Left:
						case RelativePosition.TopLeft:
						case RelativePosition.BottomLeft:
							direction = Vector3.right;
							break;
						case RelativePosition.Top:
						case RelativePosition.Bottom:
							direction = (enemyPos.x > playerPos.x) ? Vector3.left : Vector3.right;
							break;
						// Reached for attackers on the right side: when the group is nearer the
						// bottom-left corner it heads right, otherwise left, so it runs toward the
						// farther corner.
						default: { // smallest distance to closer corner wins
								var disLeft = GetEdgeDistance(playerPos, Border.BottomLeft);
								var disRight = GetEdgeDistance(playerPos, Border.BottomRight);
								direction = disLeft < disRight ? Vector3.right : Vector3.left;
								break;
							}
					}
					// The top border pushes toward negative z and the bottom toward positive z, so
					// a bottom-wall escape from an attacker on the left becomes (1, 0, 0.25).
					direction.z = closeEnvironmentBorder == Border.Top ? -drift : drift;
					return direction;
				}
			case Border.Right:
			case Border.Left: {
					Vector3 direction;
					// Along a left or right wall the group moves on z instead. Attackers below
					// send it forward, and attackers straight left or right send it away from
					// their z.
					switch (enemyRelative) {
						case RelativePosition.Bottom:
						case RelativePosition.BottomRight:
						case RelativePosition.BottomLeft:
							direction = Vector3.forward;
							break;
						case RelativePosition.Left:
						case RelativePosition.Right:
							direction = (enemyPos.z > playerPos.z) ? Vector3.back : Vector3.forward;
							break;
						default: { // smallest distance to closer corner wins
								var disTop = GetEdgeDistance(playerPos, Border.TopLeft);
								var disBottom = GetEdgeDistance(playerPos, Border.BottomLeft);
								direction = disTop < disBottom ? Vector3.back : Vector3.forward;
								break;
							}
					}
					// The right border pushes toward negative x and the left toward positive x.
					direction.x = closeEnvironmentBorder == Border.Right ? -drift : drift;
					return direction;

				}
			// In a corner, two attacker sectors each fix which wall edge to follow. Every other
			// sector picks one of the two edges with equal chance via Random.value.
			case Border.TopLeft: {
					Vector3 direction;
					switch (enemyRelative) {
						case ActionBounceOfBorder.RelativePosition.Bottom:
							direction = Vector3.right;
							direction.z = -drift;
							break;
						case ActionBounceOfBorder.RelativePosition.Right:
							direction = Vector3.back;
							direction.x = drift;
							break;
						default: { // random, close to bouce like real bounce
								if (UnityEngine.Random.value >= 0.5f) {
									direction = Vector3.right;
									direction.z = -drift;
								}
								else {
									direction = Vector3.back;
									direction.x = drift;
								}

								break;
							}
					}
					return direction;
				}
			case Border.TopRight: {
					Vector3 direction;
					switch (enemyRelative) {
						case ActionBounceOfBorder.RelativePosition.Left:
							direction = Vector3.back;
							direction.x = -drift;
							break;
						case ActionBounceOfBorder.RelativePosition.Bottom:
							direction = Vector3.left;
							direction.z = -drift;
							break;
						default: { // random, close to bouce like real bounce
								if (UnityEngine.Random.value >= 0.5f) {
									direction = Vector3.back;
									direction.x = -drift;
								}
								else {
									direction = Vector3.left;
									direction.z = -drift;
								}

								break;
							}
					}
					return direction;
				}
			case Border.BottomRight: {
					Vector3 direction;
					switch (enemyRelative) {
						case ActionBounceOfBorder.RelativePosition.Top:
							direction = Vector3.left;
							direction.z = drift;
							break;
						case ActionBounceOfBorder.RelativePosition.Left:
							direction = Vector3.forward;
							direction.x = -drift;
							break;
						default: { // random, close to bouce like real bounce
								if (UnityEngine.Random.value >= 0.5f) {
									direction = Vector3.left;
									direction.z = drift;
								}
								else {
									direction = Vector3.forward;
									direction.x = -drift;
								}

								break;
							}
					}
					return direction;
				}
			case Border.BottomLeft: {
					Vector3 direction;
					switch (enemyRelative) {
						case ActionBounceOfBorder.RelativePosition.Right:
							direction = Vector3.forward;
							direction.x = drift;
							break;
						case ActionBounceOfBorder.RelativePosition.Top:
							direction = Vector3.right;
							direction.z = drift;
							break;
						default: { // random, close to bouce like real bounce
								if (UnityEngine.Random.value >= 0.5f) {
									direction = Vector3.forward;
									direction.x = drift;
								}
								else {
									direction = Vector3.right;
									direction.z = drift;
								}

								break;
							}
					}
					return direction;
				}
		}
		// Only reached for a Border value outside the eight named ones; the warning is logged and
		// the group moves toward negative x.
		DebugController.LogWarning("Error in GetEscapeDirection()... unknown case!");
		return Vector3.left;
	}

	/// <summary>
	/// Fails without a group controller; otherwise it rewrites the shared MovementTargetPoint and
	/// succeeds. On the reflect path, a flight vector (3, 0, 4) against normal (0, 0, -1) becomes
	/// (3, 0, -4), so the target is mirrored away from the wall at the same distance.
	/// </summary>
	public override TaskStatus OnUpdate() {
		if (this.SwarmGroupController.Value == null) {
			return TaskStatus.Failure;
		}

		Vector3 swarmPosition = this.SwarmGroupController.Value.GetGroupCenter();
		Vector3 flightDir = MovementTargetPoint.Value - swarmPosition;
		if (SimpleReflect || AttackerSwarm.Value == null || !AttackerSwarm.Value.IsAlive()) {
			MovementTargetPoint.Value = swarmPosition + Vector3.Reflect(flightDir, CollisionBorderNormal.Value);
			return TaskStatus.Success;
		}
		else {
			MovementTargetPoint.Value = BouceOfMapBounds(this.SwarmGroupController.Value, AttackerSwarm.Value, CollisionBorderNormal.Value);
			return TaskStatus.Success;
		}
	}

	/// <summary>
	/// Builds the bounce target from the current group center, the attacker's position and the
	/// border normal. It needs a live attacker and a group whose AiVision is set.
	/// </summary>
	public static Vector3 BouceOfMapBounds(SwarmGroupController swarmGroupController, SwarmController attackerSwarm, Vector3 collisionBorderNormal) {
		Vector3 swarmPosition = swarmGroupController.GetGroupCenter();
		Vector3 attackerPosition = attackerSwarm.GetSwarmPosition();
		var attackerDirection = (attackerPosition - swarmPosition).normalized;

		Vector3 escapeDirection;
		var relativeEnemyPosition = GetRelativeEnemyPosition(attackerDirection);
		var closerEnvironmentBorder = Border.Left;
		// Only an exact axis-aligned unit normal selects one of the first three walls; a diagonal
		// or zero normal falls through to Top. A positive x normal is taken as the left wall.
		if (collisionBorderNormal.x >= 1) {
			closerEnvironmentBorder = Border.Left;
			var disTopLeft = Vector3.Distance(swarmPosition, EnvironmentController.Instance.TopLeftEdge);
			var disBottomLeft = Vector3.Distance(swarmPosition, EnvironmentController.Instance.BottomLeftEdge);
			var downEdgeDist = Mathf.Min(disTopLeft, disBottomLeft);
			// Switches to a corner when the nearer corner along this wall lies within the whole
			// group radius plus 5%. With radius 10 that limit is 10.5, while the other three walls
			// use a 10% margin (11).
			if (downEdgeDist <= swarmGroupController.GetWholeSwarmGroupRadius() * 1.05f) {
				closerEnvironmentBorder = disTopLeft < disBottomLeft ? Border.TopLeft : Border.BottomLeft;
			}
		}
		else if (collisionBorderNormal.x <= -1) {
			closerEnvironmentBorder = Border.Right;
			var disBottomRight = Vector3.Distance(swarmPosition, EnvironmentController.Instance.BottomRightEdge);
			var disTopRight = Vector3.Distance(swarmPosition, EnvironmentController.Instance.TopRightEdge);
			var upEdgeDist = Mathf.Min(disBottomRight, disTopRight);
			if (upEdgeDist <= swarmGroupController.GetWholeSwarmGroupRadius() * 1.1f) {
				closerEnvironmentBorder = disTopRight < disBottomRight ? Border.TopRight : Border.BottomRight;
			}
		}
		else if (collisionBorderNormal.z >= 1) {
			closerEnvironmentBorder = Border.Bottom;
			var disBottomRight = Vector3.Distance(swarmPosition, EnvironmentController.Instance.BottomRightEdge);
			var disBottomLeft = Vector3.Distance(swarmPosition, EnvironmentController.Instance.BottomLeftEdge);
			var downEdgeDist = Mathf.Min(disBottomRight, disBottomLeft);
			if (downEdgeDist <= swarmGroupController.GetWholeSwarmGroupRadius() * 1.1f) {
				closerEnvironmentBorder = disBottomRight < disBottomLeft ? Border.BottomRight : Border.BottomLeft;
			}
		}
		else {
			closerEnvironmentBorder = Border.Top;
			var disTopLeft = Vector3.Distance(swarmPosition, EnvironmentController.Instance.TopLeftEdge);
			var disTopRight = Vector3.Distance(swarmPosition, EnvironmentController.Instance.TopRightEdge);
			var upEdgeDist = Mathf.Min(disTopLeft, disTopRight);
			if (upEdgeDist <= swarmGroupController.GetWholeSwarmGroupRadius() * 1.1f) {
				closerEnvironmentBorder = disTopLeft < disTopRight ? Border.TopLeft : Border.TopRight;
			}
		}

		escapeDirection = GetEscapeDirection(swarmPosition, attackerPosition, relativeEnemyPosition, closerEnvironmentBorder);
		// The escape direction is scaled by the AiVision visibility range. With range 20 and
		// direction (1, 0, -0.25), the target lies 20 along x and 5 back along z from the center.
		return swarmPosition + escapeDirection * swarmGroupController.AiVision.GetVisibilityRange();
	}
}
