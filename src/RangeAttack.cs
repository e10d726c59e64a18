/*
 * Turns a projectile toward a target and moves it there with iTween along a two-point path over
 * the given time, using a sine ease, then destroys it.
 */
using UnityEngine;

public class RangeAttack : MonoBehaviour
{
    public void InitRangeAttack(Vector3 target, float time)
    {
        transform.LookAt(target);

        Vector3[] movingPath = new Vector3[2];

        movingPath[0] = transform.position;
        movingPath[1] = target;

        iTween.MoveTo(gameObject, iTween.Hash("path", movingPath, "easetype", iTween.EaseType.easeInOutSine, "time", time, "oncomplete", "DestroyAttack", "oncompletetarget", this.gameObject));
    }

    void DestroyAttack()
    {
        Destroy(gameObject);
    }
}
