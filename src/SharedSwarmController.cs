/*
 * Behavior-tree shared variable for a SwarmController, which the swarm condition tasks read
 * through Value.
 */
using System;
using UnityEngine;

using BehaviorDesigner.Runtime;

[Serializable]
public class SharedSwarmController : SharedVariable<SwarmController> {
	
	public static implicit operator SharedSwarmController(SwarmController value) {
		return new SharedSwarmController { Value = value };
	}
}
