/// <summary>
/// Whether the player owns a hero. Stored as int and parsed by name ("Open" is the default).
/// </summary>
public enum Ownership
{
    Owning = 0,
    NotOwned = 1,
    Open = 2
}
