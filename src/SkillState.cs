/// <summary>
/// Upgrade progress of a hero skill. Stored as int.
/// </summary>
public enum SkillState
{
    Open = 0,
    Upgrading = 1,
    Done = 2
}
