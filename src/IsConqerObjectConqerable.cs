/*
 * Succeeds when the shared conquer object exists and the battlefield does not report it as
 * occupied for this group. A missing group, vision or object fails.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Swarm")]
public class IsConqerObjectConqerable : Conditional
{
    public SharedSwarmGroupController SwarmGroupController;
    public SharedConquerObject ConquerObject;

    public override TaskStatus OnUpdate()
    {
        if (SwarmGroupController.Value == null)
            return TaskStatus.Failure; // dead?

        if (SwarmGroupController.Value.AiVision == null)
            return TaskStatus.Failure;

        if (ConquerObject.Value == null)
            return TaskStatus.Failure;

        if (BattlefieldInfo.Instance.IsConquerObjectOccupied(ConquerObject.Value, SwarmGroupController.Value))
            return TaskStatus.Failure;

        // Reached only after all four checks pass.
        return TaskStatus.Success;
    }
}
