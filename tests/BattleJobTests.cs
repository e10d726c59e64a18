using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Xunit;

/// <summary>
/// Match start, moving, split and merge, and the battle side of the forge, each a returning
/// player's match opened from the lobby.
/// </summary>
public class BattleJobTests
{
    const string Match = "wait 2\nclick GuiMainscreen.ActionOpenLobby\nwait 1\nclick GuiLobbyMenu.ActionJoinGame\nwait 13\n";

    static string Returning()
    {
        string prefs = HostRun.NewPrefs();
        File.WriteAllText(prefs, "{\"TutorialStep\": 6}");
        return prefs;
    }

    static string Shows(string type, int count)
    {
        return string.Concat(Enumerable.Range(0, count).Select(i => "show " + type + "#" + i + "\n"));
    }

    static Vector3[] Vectors(string text, string field)
    {
        return Regex.Matches(text, field + @" = \((-?[\d.]+), (-?[\d.]+), (-?[\d.]+)\)")
            .Select(m => new Vector3(float.Parse(m.Groups[1].Value), float.Parse(m.Groups[2].Value), float.Parse(m.Groups[3].Value))).ToArray();
    }

    [Fact]
    public void TheLobbyOpensARoomThatBotsFillAndTheMatchStartsWithTheChosenLegion()
    {
        string output = HostRun.Run(Match + "show SwarmGroupController\nshow SwarmGroupController#1\nshow SwarmSpawnController\n"
            + "show LegionController\nshow TimeController\nwait 5\nshow TimeController", Returning());

        Assert.Contains("PUN offline: CreateRoom", output);
        Assert.Contains("audio: play BattleCountdown", output);
        // One legion taken from the five in stock, and its five soldiers (or more, once it picked
        // up free ones where it stands).
        Assert.Contains("selectedLegionCount = 1", output);
        Assert.Contains("legions = 4", output);
        Assert.InRange(int.Parse(Regex.Match(output, @"groupBoidCount = (\d+)").Groups[1].Value), 5, 24);
        Assert.Matches(@"SwarmGroupController#1 on Player\(\d+\) '.+' \[\w+ Bot\]", output);
        Assert.Contains("FreeSoldierCount = 496", output);
        int[] left = Regex.Matches(output, @"LeftTimeInSeconds = (\d+)").Select(m => int.Parse(m.Groups[1].Value)).ToArray();
        Assert.True(left[1] < left[0], output);
        Assert.DoesNotContain("ERROR", output);
    }

    [Fact]
    public void ATapMovesTheArmyThereAndItsSoldiersFollow()
    {
        string output = HostRun.Run(Match + "show SwarmGroupController\ntap 60 20\nwait 3\nshow SwarmGroupController\n" + Shows("Boid", 400), Returning());

        Vector3 target = new Vector3(60f, 0f, 20f);
        Vector3[] centers = Vectors(output, "  groupCenter");
        Assert.Contains("currentTargetPosition = (60.0, 0.0, 20.0)", output);
        Assert.True(Vector3.Distance(centers[1], target) < Vector3.Distance(centers[0], target) - 10f, output);
        // Soldiers just picked up still glide in; the army's own ones keep to its center.
        string[] soldiers = output.Split("\nBoid#").Where(block => block.Contains("ParentSwarmAsString = \"Swarm 1_") && block.Contains("IsParented = True")).ToArray();
        Assert.True(soldiers.Length >= 5, output);
        foreach (string soldier in soldiers)
        {
            Vector3 at = Vectors(soldier, "moveToPosition")[0];
            Assert.True(Vector2.Distance(new Vector2(at.x, at.z), new Vector2(centers[1].x, centers[1].z)) < 10f, soldier);
        }
    }

    [Fact]
    public void TheSplitButtonSpendsEnergyStartsTheCooldownAndTheGatheredHalvesMerge()
    {
        // Nation level 5 unlocks the two-legion army, big enough to split; at the border the army
        // stays where the script can tap it.
        string levels = string.Concat(Enumerable.Repeat("click PlayTest.ActionLevelUpNation\n", 4));
        string output = HostRun.Run("wait 1\n" + levels + Match.Replace("click GuiLobbyMenu",
                "click UILobbySpawnItem#2.OnLegionButtonClicked\nclick UILobbySpawnItem#1.OnLegionButtonClicked\nclick GuiLobbyMenu")
            + "tap 150 0\nwait 6\nclick GuiGame.ActionSplitClick\nshow GuiGame\nshow SwarmGroupController\n" + Shows("SwarmController", 40)
            + "wait 3\ntap 150 0\nwait 1\n" + Shows("SwarmController", 40) + "click LeaderboardController.TimeIsUp\nwait 9\nshow GuiMission\nshow Player",
            Returning(), debug: true);

        // The three-legion tile is locked below level 8.
        Assert.Contains("! UILobbySpawnItem#2.OnLegionButtonClicked refused: its button is not interactable", output);
        Assert.Contains("IsSplitButtonActive = False", output);
        Assert.Contains("splitCooldown = 2", output);
        Assert.Contains("TargetSwarmEnergy = 490", output);
        string[] halves = output.Split("> wait 3");
        Assert.Equal(2, Regex.Matches(halves[0], @"SwarmController#\d+ on Swarm 1_").Count);
        Assert.Single(Regex.Matches(halves[1], @"SwarmController#\d+ on Swarm 1_"));
        // The day's mission, the split, is paid on the results screen.
        Assert.Contains("TextMissionCount = \"1/1\"", output);
        Assert.Contains("rubies = 40", output);
    }

    /// <summary>
    /// The player's small army charges a bot's army where it stands, loses its fights and
    /// dies; the killed player sees who killed them and continues with a legion.
    /// </summary>
    [Fact]
    public void ASmallArmyChargingTheEnemyLosesItsFightsAndTheKilledPlayerContinues()
    {
        // Most charges end within 100 taps, but an army can follow the enemy for a minute or more
        // between fights (the slowest one seen died at tap 272), so the charge goes on well past it.
        string charge = string.Concat(Enumerable.Repeat("tap SwarmController#1\nwait 0.4\n", 450));
        string output = HostRun.Run(Match + charge + "show GUIController\nclick GuiGameRespawn.ActionOnContinueClick\nwait 8\n"
            + "show GUIController\nshow SwarmGroupController", Returning(), debug: true);

        Assert.Matches(@"### killedByName: \S", output);
        string[] parts = output.Split("> click GuiGameRespawn");
        Assert.Contains("panelRespawn = active", parts[0]);
        Assert.Contains("PanelGameUI = active", parts[1]);
        Assert.True(int.Parse(Regex.Match(parts[1], @"groupBoidCount = (\d+)").Groups[1].Value) >= 5);
    }

    [Fact]
    public void AnUpgradeBoughtInTheForgeArmsTheNextBattlesArmy()
    {
        string output = HostRun.Run("wait 2\nclick GuiMainscreen.ActionOpenForgeMenu\nwait 1\nclick GuiUpgradeSelector#1.ActionSelectUpgrade\n"
            + "click GuiForgeMenu.ActionInstantUpgrade\nclick GuiForgeMenu.ActionClose\n" + Match + "show GuiGame", Returning());

        // Upgrade 1100 (bows) gives the army its range attack.
        Assert.Contains("rangeAttackUpgraded = True", output);
        Assert.Contains("IsRangeAttackButtonActive = True", output);
    }
}

/// <summary>
/// The fight that the charge rests on, run on the match's own armies.
/// </summary>
[Collection("Engine")]
public class BattleFightJobTests
{
    static SwarmGroupController StartMatch()
    {
        EngineFixture.Start();
        Script.Run("click GuiMainscreen.ActionOpenLobby");
        EngineLoop.Advance(1f);
        Script.Run("click GuiLobbyMenu.ActionJoinGame");
        EngineLoop.Advance(13f);
        return SwarmGroupController.Instance;
    }

    /// <summary>
    /// A fight (SwarmGroupController.RequestFightSwarms): the soldiers the loser loses go to the
    /// winner; a loser brought to nothing leaves its group.
    /// </summary>
    [Fact]
    public void TheWinnerTakesTheLosersSoldiersAndALoserAtNothingDies()
    {
        SwarmGroupController group = StartMatch();
        SwarmController player = group.GetSwarms()[0];
        SwarmGroupController botGroup = SwarmsController.Instance.GetAllSwarmGroups().First(g => g != group);
        SwarmController bot = botGroup.GetSwarms()[0];
        player.BoidCount = 50;
        bot.BoidCount = 40;

        group.RequestFightSwarms(group.GetGroupId(), player.GetSwarmId(), bot.GetSwarmId(), false);
        int damage = 40 - bot.GetCurrentBoidCount();
        Assert.True(damage >= 1);
        Assert.Equal(50 + damage, player.GetCurrentBoidCount());

        bot.BoidCount = 1;
        group.RequestFightSwarms(group.GetGroupId(), player.GetSwarmId(), bot.GetSwarmId(), false);
        Assert.Equal(51 + damage, player.GetCurrentBoidCount());
        Assert.Equal(0, botGroup.GetSwarmCount());
    }

    /// <summary>
    /// Armies that touch (SwarmsController.StartSwarmCollision) fight, unless one is invincible,
    /// as a respawned or just beaten army is for a while.
    /// </summary>
    [Fact]
    public void AnInvincibleArmyTakesNoFightFromTheEnemyItTouches()
    {
        SwarmGroupController group = StartMatch();
        SwarmController player = group.GetSwarms()[0];
        SwarmController bot = SwarmsController.Instance.GetAllSwarmGroups().First(g => g != group).GetSwarms()[0];
        SwarmCollider playerCollider = player.GetComponentInChildren<SwarmCollider>();
        SwarmCollider botCollider = bot.GetComponentInChildren<SwarmCollider>();
        player.BoidCount = 5;
        bot.BoidCount = 40;

        player.SetInvincible(10);
        SwarmsController.Instance.StartSwarmCollision(playerCollider, botCollider);
        Assert.Equal(5, player.GetCurrentBoidCount());

        player.SetInvincible(0);
        SwarmsController.Instance.StartSwarmCollision(playerCollider, botCollider);
        Assert.True(player.GetCurrentBoidCount() < 5);
    }

    /// <summary>
    /// An army's death (SwarmGroupController.RequestDestroyOnMerge) counts for the kill mission
    /// only when the player's army killed it.
    /// </summary>
    [Fact]
    public void OnlyAnArmyThePlayerKillsCountsForTheKillMission()
    {
        SwarmGroupController group = StartMatch();
        SwarmGroupController[] bots = SwarmsController.Instance.GetAllSwarmGroups().Where(g => g != null && g != group).ToArray();
        int time;
        MissionController.Instance.SaveValues().GetField(out time, "time", -1);
        MissionController.Instance.LoadValues(new JSONObject("{\"time\": " + time + ", \"mission\": {\"id\": \"104\"}}"));
        Mission killArmy = MissionController.Instance.GetCurrentMission();

        bots[0].RequestDestroyOnMerge(bots[0].GetGroupId(), bots[1].GetGroupId(), Vector3.zero);
        Assert.Equal(0, killArmy.CurrentValue);

        bots[1].RequestDestroyOnMerge(bots[1].GetGroupId(), group.GetGroupId(), Vector3.zero);
        Assert.Equal(1, killArmy.CurrentValue);
    }

    /// <summary>
    /// A bot's aim (the behaviour tree's EnemyInFireRange) misses by a share of the shot's range:
    /// the point it aims at lies on the line from the bot's army through its target.
    /// </summary>
    [Fact]
    public void ABotsAimErrorScalesWithTheRangeOfItsShot()
    {
        SwarmGroupController group = StartMatch();
        SwarmGroupController bot = null;
        for (int i = 0; i < 120 && bot == null; i++)
        {
            EngineLoop.Advance(1f);
            // Away from the world's origin, where scaling the aim point itself would look alike.
            bot = SwarmsController.Instance.GetAllSwarmGroups().FirstOrDefault(g => g != null && g != group && g.AiVision != null
                && g.AiVision.GetClosestMostDangerousEnemyInSight() != null && g.GetGroupCenter().magnitude > 40f);
        }
        Assert.NotNull(bot);
        EnemyInFireRange aim = new EnemyInFireRange
        {
            SwarmGroupController = new SharedSwarmGroupController { Value = bot },
            AiVision = new SharedAiVision { Value = bot.AiVision },
            RangeAttackTarget = new SharedSwarmController(),
            RangeAttackTargetPoint = new SharedVector3(),
            ErrorSpreadInMeters = 0f,
        };

        for (int i = 0; i < 10; i++)
        {
            Assert.Equal(TaskStatus.Success, aim.OnUpdate());
            Vector3 shooter = bot.GetGroupCenter();
            Vector3 target = aim.RangeAttackTarget.Value.GetPredictedSwarmPosition(bot.GetRangeAttackInfo().TimeTillImpact) - shooter;
            Vector3 aimed = aim.RangeAttackTargetPoint.Value - shooter;
            Assert.True(Vector3.Cross(target.normalized, aimed).magnitude < 0.001f, shooter + " " + target + " " + aimed);
            Assert.InRange(aimed.magnitude / target.magnitude, 0.975f, 1.025f);
        }
    }
}
