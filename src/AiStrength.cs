/// <summary>
/// Bot difficulty, one per entry of Balancing.BotDifficulties. Cast to byte and int.
/// </summary>
public enum AiStrength : byte
{
    Easy = 0,
    Normal = 1,
    Medium = 2,
    Hard = 3,
    VeryHard = 4
}
