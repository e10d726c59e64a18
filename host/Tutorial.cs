using System.Collections.Generic;
using BehaviorDesigner.Runtime;

/// <summary>
/// What the tutorial's scenes give its fields beyond the plain rules.
/// </summary>
public static partial class Game
{
    /// <summary>
    /// The tutorial bots' tree: a bot stands where it spawned until the player's army comes at it
    /// (or, when stronger, comes near), then runs at it, and falls back for a moment after each
    /// lost fight, so the player meets it again and again; the tutorial freezes and removes them.
    /// </summary>
    const string TutorialAiTree = @"{
        ""variables"": {
            ""SwarmGroupController"": { ""type"": ""SharedSwarmGroupController"" }, ""AiVision"": { ""type"": ""SharedAiVision"" },
            ""TargetSwarm"": { ""type"": ""SharedSwarmController"" }, ""AttackerSwarm"": { ""type"": ""SharedSwarmController"" },
            ""MovementTargetPoint"": { ""type"": ""SharedVector3"", ""value"": [0, 0, 0] }, ""FightResult"": { ""type"": ""SharedInt"", ""value"": 0 },
            ""ReactionTimeMin"": { ""type"": ""SharedFloat"", ""value"": 0.5 }, ""ReactionTimeMax"": { ""type"": ""SharedFloat"", ""value"": 1 }
        },
        ""root"": { ""type"": ""Sequence"", ""name"": ""Tutorial bot"", ""children"": [
            { ""type"": ""ActionInitializeBotAi"", ""fields"": { ""SwarmGroupController"": { ""name"": ""SwarmGroupController"" }, ""AiVision"": { ""name"": ""AiVision"" } } },
            { ""type"": ""Selector"", ""children"": [ { ""type"": ""IsGameRunning"" }, { ""type"": ""IsInTutorial"" } ] },
            { ""type"": ""Wait"", ""fields"": { ""randomWait"": true, ""randomWaitMin"": { ""name"": ""ReactionTimeMin"" }, ""randomWaitMax"": { ""name"": ""ReactionTimeMax"" } } },
            { ""type"": ""Selector"", ""children"": [
                { ""type"": ""Sequence"", ""name"": ""Fall back after a lost fight"", ""children"": [
                    { ""type"": ""HasReceivedEvent"", ""fields"": { ""eventName"": ""OnLostSwarmFight"", ""storedValue1"": { ""name"": ""FightResult"" } } },
                    { ""type"": ""ActionSetMostDangerousEnemy"", ""fields"": { ""AiVision"": { ""name"": ""AiVision"" }, ""AttackerSwarm"": { ""name"": ""AttackerSwarm"" } } },
                    { ""type"": ""ActionCalcEscapeCourse"", ""fields"": { ""AiVision"": { ""name"": ""AiVision"" }, ""SwarmGroupController"": { ""name"": ""SwarmGroupController"" }, ""AttackerSwarm"": { ""name"": ""AttackerSwarm"" }, ""MovementTargetPoint"": { ""name"": ""MovementTargetPoint"" } } },
                    { ""type"": ""ActionMoveToPointOrder"", ""fields"": { ""SwarmGroupController"": { ""name"": ""SwarmGroupController"" }, ""MovementTargetPoint"": { ""name"": ""MovementTargetPoint"" } } },
                    { ""type"": ""Wait"", ""fields"": { ""waitTime"": 2 } }
                ] },
                { ""type"": ""Sequence"", ""name"": ""Raid the player"", ""children"": [
                    { ""type"": ""ActionTargetCloseDangerousPlayer"", ""fields"": { ""AiVision"": { ""name"": ""AiVision"" }, ""TargetSwarm"": { ""name"": ""TargetSwarm"" }, ""MovementTargetPoint"": { ""name"": ""MovementTargetPoint"" } } },
                    { ""type"": ""ActionMoveToPointOrder"", ""fields"": { ""SwarmGroupController"": { ""name"": ""SwarmGroupController"" }, ""MovementTargetPoint"": { ""name"": ""MovementTargetPoint"" } } }
                ] }
            ] }
        ] }
    }";

    static partial void TutorialTable()
    {
        Dictionary<string, object> t = Builder.Table;
        // The group prefab's vision gets its tree from the bot or tutorial AI prefab at run time
        // (UnitCreator.PrepareSwarnGroupForBotAi); a tree of its own would steer the player's army.
        t["AiVision.MainAiBehaviorTree"] = Builder.Empty;
        Builder.PrefabBuilders["TutorialAi"] += go => go.GetComponent<BehaviorTree>().TreeJson = TutorialAiTree;
    }
}
