/// <summary>
/// A bot's strategy, stored as int in its tree.
/// </summary>
public enum StrategyEnums
{
    Defense = 0,
    Attack = 1
}
