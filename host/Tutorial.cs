using System.Collections.Generic;

/// <summary>
/// What the tutorial's scenes give its fields beyond the plain rules.
/// </summary>
public static partial class Game
{
    static partial void TutorialTable()
    {
        Dictionary<string, object> t = Builder.Table;
        // The group prefab's vision gets its tree from the bot or tutorial AI prefab at run time
        // (UnitCreator.PrepareSwarnGroupForBotAi); a tree of its own would steer the player's army.
        t["AiVision.MainAiBehaviorTree"] = Builder.Empty;
    }
}
