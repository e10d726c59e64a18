/// <summary>
/// Kind of a conquer object on the map.
/// </summary>
public enum ConquerObjectType
{
    None,
    RuneStone,
    MercenaryCamp
}
