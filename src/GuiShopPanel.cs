/*
 * Empty behaviour: Start and Update have no body, so attaching it changes nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class GuiShopPanel : MonoBehaviour {

    void Start() {
	
	}
	
	void Update() {
	
	}
}
