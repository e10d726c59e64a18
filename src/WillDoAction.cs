/*
 * Behavior-tree condition that succeeds at random. It passes the shared Probability, which
 * defaults to 1, to Helpers.RollTwoFaceDiceWithChance.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

public class WillDoAction : Conditional
{
	public SharedFloat Probability = 1f;

	public override BehaviorDesigner.Runtime.Tasks.TaskStatus OnUpdate()
	{
		return Helpers.RollTwoFaceDiceWithChance (Probability.Value) ? TaskStatus.Success : TaskStatus.Failure;
	}	
}
