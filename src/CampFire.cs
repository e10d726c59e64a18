/*
 * Empty behaviour whose Start and Update hooks do nothing.
 */
using UnityEngine;

public class CampFire : MonoBehaviour {

	void Start () {
	
	}
	
	void Update () {
	
	}
}
