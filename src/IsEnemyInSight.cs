/*
 * Succeeds when the shared vision reports at least one visible enemy; a missing vision or zero
 * visible enemies fails.
 */
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Swarm")]
[TaskIcon("Assets/Behavior Designer Movement/Editor/Icons/{SkinColor}CanSeeObjectIcon.png")]
public class IsEnemyInSight : Conditional
{
    public SharedAiVision AiVision;
    
    public override TaskStatus OnUpdate()
    {
        if (AiVision.Value == null)
            return TaskStatus.Failure;
        
        return AiVision.Value.GetNumberOfVisibleEnemies() > 0 ? TaskStatus.Success : TaskStatus.Failure;
    }
}
