/// <summary>
/// What an army upgrade changes.
/// </summary>
public enum UpgradeEffectType
{
    None,
    AttackPower,
    Defense,
    Speed,
    GoldRate,
    XpRate,
    EnergyMax,
    EnergyRegeneration,
    RangeAttackPower,
    RangeAttackSpeed,
    RangeAttackDelay,
    SplitTime,
    SplitCoolDown,
    SplitSpeedUp
}
