/*
 * Decides each tick whether a swarm group should give up its current conquest, with Success
 * meaning abort and Failure meaning keep going. Outside a tutorial, any closest threatening enemy
 * aborts at once and is written to the shared AttackerSwarm for later tasks. Otherwise the target
 * type picks the rule: rune stones abort once energy has recovered, and mercenary camps abort
 * while the group is still strong.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Swarm")]
public class HasToAbortConquer : Conditional
{
    public SharedSwarmGroupController SwarmGroupController;
    public SharedSwarmController AttackerSwarm;
    public SharedConquerObjectType Type;
    /// <summary>
    /// Group strength must be strictly greater than this to abort a mercenary camp conquest; with
    /// the default 1, a strength of exactly 1 keeps conquering.
    /// </summary>
    public int WeakGroupStrength = 1;
    [UnityEngine.Range(0f, 1f)]
    public float EnergyRegainPercentage = 0.5f;

    public override TaskStatus OnUpdate()
    {
        if (SwarmGroupController.Value == null)
            return TaskStatus.Failure;

        if (SwarmGroupController.Value.AiVision == null)
            return TaskStatus.Failure; // dead?

        // bail out if there is no conquerObject type
        if (Type.Value == ConquerObjectType.None)
        {
            DebugController.LogWarning("Type of ConquerObject not set!");
            // Success here means an unset type aborts the conquest rather than continuing with no
            // rule.
            return TaskStatus.Success;
        }

        // The threat check is skipped during a tutorial, so there only the type rule can abort.
        if (TutorialController.Instance == null || !TutorialController.Instance.IsInTutorial)
        {
            // Overwritten on every non-tutorial tick, and set to null when no threat is found, so
            // an attacker from an earlier tick does not linger.
            AttackerSwarm.Value = SwarmGroupController.Value.AiVision.GetClosestThreateningEnemy();
            if (AttackerSwarm.Value != null)
                return TaskStatus.Success;
        }

        // check for type
        switch (Type.Value)
        {
            case ConquerObjectType.RuneStone:
                if (SwarmGroupController.Value.CurrentSwarmEnergy.IsEnergyAboveGivenPercentage(EnergyRegainPercentage))
                    return TaskStatus.Success;
                break;
            case ConquerObjectType.MercenaryCamp:
                if (SwarmGroupController.Value.GetGroupStrength() > WeakGroupStrength)
                    return TaskStatus.Success;
                break;
            default:
                DebugController.LogWarning("Unable to calculate abort condition for ConquerTask of Type '" + Type +
                                           "' as target, procedure not defined!");
                break;
        }

        // Reached when no rule fires, including for unhandled types, so the conquest continues.
        return TaskStatus.Failure;
    }
}
