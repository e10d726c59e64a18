/// <summary>
/// What a reward pays out. Reward parses it by name.
/// </summary>
public enum RewardType
{
    None,
    Gold,
    Rubies,
    XP,
    Legion,
    Potion
}
