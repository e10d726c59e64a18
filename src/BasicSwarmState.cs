/// <summary>
/// UnitValues.SwarmState of a new swarm: 1 is the split half.
/// </summary>
public enum BasicSwarmState : byte
{
    Spawned = 0,
    SplitHalf = 1,
    SpawnedByAi = 2
}
