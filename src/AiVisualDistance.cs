/// <summary>
/// The distance bands of a bot's vision.
/// </summary>
public enum AiVisualDistance
{
    Visibility,
    Alert,
    Danger
}
