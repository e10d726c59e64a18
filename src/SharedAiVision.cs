/*
 * Behavior-tree shared variable holding an AiVision, which can be assigned directly from an
 * AiVision value.
 */
using System;

using BehaviorDesigner.Runtime;

[Serializable]
public class SharedAiVision : SharedVariable<AiVision>
{
	public static implicit operator SharedAiVision(AiVision value) {
		return new SharedAiVision { Value = value };
	}
}
