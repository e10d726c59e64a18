/// <summary>
/// Whether a mission is a generic one or a tutorial one. Cast from the missions data's int.
/// </summary>
public enum MissionMode
{
    Generic = 0,
    Tutorial = 1
}
