/// <summary>
/// What a mission counts. Cast from the missions data's int, so keep the order.
/// </summary>
public enum MissionType
{
    Kill = 0,
    Collect = 1,
    Conquer = 2,
    Hide = 3,
    Controls = 4,
    Battle = 5,
    WinBattle = 6
}
