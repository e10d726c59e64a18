/*
 * Tags its object "Swarm" on enable and reports whether its renderer is visible, with the swarm
 * reference excluded from serialization.
 */
using System;
using UnityEngine;

public class WholeSwarmCollider : MonoBehaviour {
    [NonSerialized]
    public SwarmController CurrentSwarmController;
    private Renderer renderer;
    public bool IsVisible() {
        return renderer.isVisible;
    }
    private void OnEnable() {
        tag = "Swarm";
        renderer = GetComponent<Renderer>();
    }
}
