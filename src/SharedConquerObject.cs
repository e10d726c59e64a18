/*
 * Behavior-tree shared variable for a ConquerObject, created implicitly from a plain ConquerObject
 * value.
 */
using System;

using BehaviorDesigner.Runtime;

[Serializable]
public class SharedConquerObject : SharedVariable<ConquerObject>
{
	public static implicit operator SharedConquerObject(ConquerObject value) {
		return new SharedConquerObject { Value = value };
	}
}
