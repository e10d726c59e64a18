/*
 * Rotates a transform about the z axis so that its local +x axis points toward a target (LookAt2D)
 * or directly away from it (LookAwayFrom2D). Each method first resets the rotation to identity, so
 * the angle it sets is absolute. The angle comes from Atan2 of the vector from the target to the
 * transform; for example, a target at (1,0) seen from the origin gives 180°, and subtracting 180
 * turns +x to face it.
 */
using UnityEngine;

public static class TransformExtensions {
	public static void LookAt2D(this Transform t, Vector3 worldPosition)
	{
		t.rotation = Quaternion.identity;
		t.Rotate(Vector3.forward, Mathf.Atan2(t.position.y - worldPosition.y, t.position.x - worldPosition.x) * 180f / Mathf.PI - 180);
	}
	public static void LookAt2D(this Transform t, Transform target)
	{
		t.rotation = Quaternion.identity;
		t.Rotate(Vector3.forward, Mathf.Atan2(t.position.y - target.position.y, t.position.x - target.position.x) * 180f / Mathf.PI - 180);
	}
	public static void LookAwayFrom2D(this Transform t, Vector3 worldPosition)
	{
		t.rotation = Quaternion.identity;
		// Without the 180 offset, the same angle leaves +x pointing away from the target.
		t.Rotate(Vector3.forward, Mathf.Atan2(t.position.y - worldPosition.y, t.position.x - worldPosition.x) * 180f / Mathf.PI);
	}
	public static void LookAwayFrom2D(this Transform t, Transform target)
	{
		t.rotation = Quaternion.identity;
		t.Rotate(Vector3.forward, Mathf.Atan2(t.position.y - target.position.y, t.position.x - target.position.x) * 180f / Mathf.PI);
	}
}
