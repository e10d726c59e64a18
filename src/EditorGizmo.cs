/*
 * Draws a wire cube or sphere in the chosen color at this object's position whenever Unity draws
 * gizmos.
 */
using UnityEngine;

public class EditorGizmo : MonoBehaviour {
	[SerializeField] float size;
	[SerializeField] Color color = Color.cyan;
	[SerializeField] GizmoType type = GizmoType.Sphere;

	public enum GizmoType {
		Cube,
		Sphere
	}

	void OnDrawGizmos() {
		Gizmos.color = color;
		switch(type) {
			case GizmoType.Cube:
				// Here size is the cube's full edge length, but the sphere uses it as its radius,
				// so a sphere appears twice as wide.
				Gizmos.DrawWireCube(transform.position, Vector3.one * size);
				break;
			case GizmoType.Sphere:
				Gizmos.DrawWireSphere(transform.position, size);
				break;
			default:
				break;
		}
	}
}
