/*
 * Behavior-tree condition that succeeds whenever the Target slot holds any swarm, whether alive or
 * dead.
 */
using UnityEngine;

using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Swarm")]
public class IsTargetVarSet : Conditional
{
    public SharedSwarmController Target;

    public override TaskStatus OnUpdate()
    {
        return (Target.Value != null) ? TaskStatus.Success : TaskStatus.Failure;
    }
}
