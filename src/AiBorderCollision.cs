/*
 * Turns a swarm's collision with a map border into the direction that points back into the play
 * area. Awake picks the border side from the object's tag, or from its name when the object is
 * untagged. It stores that side's normal. When a collider on the WholeSwarm layer that carries a
 * WholeSwarmCollider hits this border, the normal is passed to HandleBorderCollision on that
 * swarm's parent group.
 */
using System;
using UnityEngine;

public class AiBorderCollision : MonoBehaviour
{
	/// <summary>
	/// This stays zero when the tag or name matches none of the four border cases, and
	/// HandleBorderCollision then receives Vector3.zero.
	/// </summary>
	private Vector3 borderNormal = Vector3.zero;

	private void Awake() {
		this.AssignBorderNormal (!this.tag.Equals ("Untagged") ? this.tag : this.name);
	}

	private void AssignBorderNormal(string tagged) {

		switch (tagged) {
		case "BorderLeft":
			this.borderNormal = Vector3.right;
			break;
		case "BorderRight":
			this.borderNormal = Vector3.left;
			break;
		case "BorderTop":
			this.borderNormal = Vector3.back;
			break;
		case "BorderBottom":
			this.borderNormal = Vector3.forward;
			break;
		}
	}

	public void OnCollisionEnter(Collision collision) {
		if (collision.collider.gameObject.layer == LayerMask.NameToLayer ("WholeSwarm")) {
			WholeSwarmCollider swarmCollider = collision.collider.GetComponent<WholeSwarmCollider> ();
			if (swarmCollider != null) {
				swarmCollider.CurrentSwarmController.ParentGroup.HandleBorderCollision (this.borderNormal);
			}
		}
	}

	private void OnCollision(Collider otherCollider) {
		if (otherCollider.gameObject.layer == LayerMask.NameToLayer ("WholeSwarm")) {
			WholeSwarmCollider swarmCollider = otherCollider.GetComponent<WholeSwarmCollider> ();
			if (swarmCollider != null) {
				swarmCollider.CurrentSwarmController.ParentGroup.HandleBorderCollision (this.borderNormal);
			}
		}
	}
}
