/// <summary>
/// How much of a reward is granted.
/// </summary>
public enum RewardLevel
{
    none,
    half,
    full
}
