/// <summary>
/// What a mission's count is about. Cast from the missions data's int, so keep the order.
/// </summary>
public enum MissionTarget
{
    Soldier = 0,
    Army = 1,
    Gold = 2,
    Camp = 3,
    RuneStone = 4,
    Treasure = 5,
    Tree = 6,
    Combat = 7,
    Move = 8,
    Split = 9,
    RangeInit = 10,
    RangeFire = 11
}
