/*
 * Succeeds while the tutorial controller reports an active tutorial; fails when it reports none or
 * no instance exists.
 */
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Swarm")]
public class IsInTutorial : Conditional
{
    public override TaskStatus OnUpdate()
    {
        if (TutorialController.Instance == null)
            return TaskStatus.Failure;

        return TutorialController.Instance.IsInTutorial ? TaskStatus.Success : TaskStatus.Failure;
    }
}
