/*
 * Turns the time controller's IsGameRunning flag into Success or Failure, and fails when no time
 * controller instance exists.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

public class IsGameRunning : Conditional
{
    public override TaskStatus OnUpdate()
    {
        if (TimeController.Instance == null)
            return TaskStatus.Failure;

        return TimeController.Instance.IsGameRunning ? TaskStatus.Success : TaskStatus.Failure;
    }
}
