/// <summary>
/// The forge's upgrade lines. Parsed by name from the upgrades data.
/// </summary>
public enum ArmyUpgradeCategory
{
    Combat,
    Range,
    Energy,
    Economy
}
