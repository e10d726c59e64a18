/*
 * Succeeds while the conquer object has more cooldown time left than MaxCooldownTimeLeft; a
 * missing object fails.
 */
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Swarm")]
public class IsConqerObjectInCooldown : Conditional
{
    public SharedConquerObject ConquerObject;
    /// <summary>
    /// Strict threshold: with the default 10, exactly 10 left fails and 10.5 succeeds.
    /// </summary>
    public float MaxCooldownTimeLeft = 10F;

    public override TaskStatus OnUpdate()
    {
        if (ConquerObject.Value == null)
        {
            // already destroyed?
            return TaskStatus.Failure;
        }

        return ConquerObject.Value.GetTimeLeftInCooldown() > MaxCooldownTimeLeft
            ? TaskStatus.Success
            : TaskStatus.Failure;
    }
}
