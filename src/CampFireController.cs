/*
 * Empty behaviour whose Start and Update hooks do nothing.
 */
using UnityEngine;

public class CampFireController : MonoBehaviour 
{

	void Start () {
	
	}
	
	void Update () {
	
	}
}
