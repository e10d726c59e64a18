/*
 * Behavior-tree shared variable for a SwarmGroupController. Assigning a plain controller converts
 * it into a new wrapper.
 */
using System;
using UnityEngine;

using BehaviorDesigner.Runtime;

[Serializable]
public class SharedSwarmGroupController : SharedVariable<SwarmGroupController> {
	
	public static implicit operator SharedSwarmGroupController(SwarmGroupController value) {
		return new SharedSwarmGroupController { Value = value };
	}
}
