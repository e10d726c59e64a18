/// <summary>
/// Whether a hero or skill can be used yet. Stored as int and parsed by name.
/// </summary>
public enum LockState
{
    Locked = 0,
    Unlocked = 1
}
