/// <summary>
/// What an upgrade's condition checks. Parsed by name.
/// </summary>
public enum UpgradeConditonType
{
    None,
    HeroLevel,
    NationLevel,
    Upgrade,
    Skill
}
