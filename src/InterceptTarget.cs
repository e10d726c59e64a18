using UnityEngine;
 
public class InterceptTarget : MonoBehaviour {
 
	/// <summary>
	/// Returns the aim point, which is the target moved along the relative velocity for the
	/// intercept time. With no solution the time is 0, so this is the target's current position.
	/// </summary>
	public static Vector3 FirstOrderIntercept(Vector3 interceptorPosition, Vector3 interceptorVelocity, float shotSpeed,
		Vector3 targetPosition, Vector3 targetVelocity) {
		Vector3 targetRelativePosition = targetPosition - interceptorPosition;
		Vector3 targetRelativeVelocity = targetVelocity - interceptorVelocity;
		float t = FirstOrderInterceptTime(shotSpeed, targetRelativePosition, targetRelativeVelocity);
		return (targetPosition + t * (targetRelativeVelocity));
	}
 
	public static float FirstOrderInterceptTime(float shotSpeed, Vector3 targetRelativePosition, Vector3 targetRelativeVelocity) {
		float velocitySquared = targetRelativeVelocity.sqrMagnitude;
		// A nearly stationary relative target gives time 0, so aim straight at it.
		if(velocitySquared < 0.001f) {
			return 0f;
		}
 
		// Solves (V·V − s²)t² + 2(V·P)t + P·P = 0. Example: P=(10,0,0), V=(3,0,0), s=5 gives
		// a=−16, b=60, c=100, det=10000, roots −1.25 and 5, so it returns 5.
		float a = velocitySquared - shotSpeed * shotSpeed;
	 
		//handle similar velocities
		if (Mathf.Abs(a) < 0.001f) {
			// When a≈0 the equation is linear, t = −c/b.
			float t = -targetRelativePosition.sqrMagnitude / (2f * Vector3.Dot(targetRelativeVelocity, targetRelativePosition));
			return Mathf.Max(t, 0f); //don't shoot back in time
		}

		float b = 2f * Vector3.Dot(targetRelativeVelocity, targetRelativePosition);
		float c = targetRelativePosition.sqrMagnitude;
		float determinant = b * b - 4f * a * c;

		if (determinant > 0f) { //determinant > 0; two intercept paths (most common)
			float t1 = (-b + Mathf.Sqrt(determinant)) / (2f * a);
			float t2 = (-b - Mathf.Sqrt(determinant)) / (2f * a);
			if (t1 > 0f) {
				if (t2 > 0f)
					return Mathf.Min(t1, t2); //both are positive
				else
					return t1; //only t1 is positive
			} else {
				return Mathf.Max(t2, 0f); //don't shoot back in time
			}
		} else if (determinant < 0f) { //determinant < 0; no intercept path
			return 0f;
		} else { //determinant = 0; one intercept path, pretty much never happens
			return Mathf.Max(-b / (2f * a), 0f); //don't shoot back in time
		}
	}
}
