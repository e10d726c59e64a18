/*
 * Destroys its own GameObject once the delay passed to Init elapses.
 */
using UnityEngine;

public class DelayedDestroyGo : MonoBehaviour {

	public void Init ( float delay ) {
        Invoke ( "DestroyGo", delay );
	}

    void DestroyGo ()
    {
        Destroy ( gameObject );
    }
}
