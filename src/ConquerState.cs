/// <summary>
/// State of a conquer object. Sent as a byte.
/// </summary>
public enum ConquerState : byte
{
    Open = 0,
    Conquering = 1,
    CoolDown = 2
}
