/*
 * Behavior-tree shared variable for a ConquerObjectType. The implicit conversion wraps a plain
 * value in a new instance.
 */
using System;
using UnityEngine;

using BehaviorDesigner.Runtime;

[Serializable]
public class SharedConquerObjectType : SharedVariable<ConquerObjectType>
{
	public static implicit operator SharedConquerObjectType(ConquerObjectType value) {
		return new SharedConquerObjectType { Value = value };
	}
}
