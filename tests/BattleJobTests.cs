using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>
/// Jobs 12 to 14 (match start, moving, split and merge) and the battle side of job 7, each a
/// returning player's match opened from the lobby.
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
        string output = HostRun.Run("wait 1\n" + levels + Match.Replace("click GuiLobbyMenu", "click UILobbySpawnItem#1.OnLegionButtonClicked\nclick GuiLobbyMenu")
            + "tap 150 0\nwait 6\nclick GuiGame.ActionSplitClick\nshow GuiGame\nshow SwarmGroupController\n" + Shows("SwarmController", 40)
            + "wait 3\ntap 150 0\nwait 1\n" + Shows("SwarmController", 40), Returning(), debug: true);

        Assert.Contains("IsSplitButtonActive = False", output);
        Assert.Contains("splitCooldown = 2", output);
        Assert.Contains("TargetSwarmEnergy = 490", output);
        string[] halves = output.Split("> wait 3");
        Assert.Equal(2, Regex.Matches(halves[0], @"SwarmController#\d+ on Swarm 1_").Count);
        Assert.Single(Regex.Matches(halves[1], @"SwarmController#\d+ on Swarm 1_"));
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
/// Job 15: armies that meet fight, and a killed player sees who killed them and continues with a
/// legion. The bots' moves vary with the room's seed, so the user's taps follow the nearest enemy
/// army, read from the running game.
/// </summary>
[Collection("Engine")]
public class BattleFightJobTests
{
    static bool Active(string panel)
    {
        return ((GameObject)Builder.Get(GUIController.Instance, panel)).activeSelf;
    }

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

    [Fact]
    public void ASmallArmyChargingTheEnemyLosesItsFightsAndTheKilledPlayerContinues()
    {
        SwarmGroupController player = StartMatch();
        int fights = 0;
        SwarmsController.OnSwarmLoosesFight += (owner, origin) => fights++;
        for (int i = 0; i < 150 && player.GetSwarmCount() > 0; i++)
        {
            Vector3 at = player.GetGroupCenter();
            Vector3 enemy = SwarmsController.Instance.GetAllSwarmGroups().Where(g => g != player).SelectMany(g => g.GetSwarms())
                .Where(s => s.gameObject.activeInHierarchy).Select(s => s.GetSwarmPosition()).OrderBy(p => Vector3.Distance(p, at)).First();
            Script.Run(FormattableString.Invariant($"tap {enemy.x} {enemy.z}"));
            EngineLoop.Advance(0.4f);
        }

        Assert.Equal(0, player.GetSwarmCount());
        Assert.True(fights > 0);
        EngineLoop.Advance(6f);
        Assert.True(Active("panelKilledBy"));
        Assert.NotEmpty((string)Builder.Get(UnityEngine.Object.FindObjectOfType<SetKilledByName>(), "killedByName"));
        EngineLoop.Advance(3f);
        Assert.True(Active("panelRespawn"));
        Script.Run("click GuiGameRespawn.ActionOnContinueClick");
        EngineLoop.Advance(8f);
        Assert.True(Active("PanelGameUI"));
        Assert.Equal(1, player.GetSwarmCount());
        Assert.True(player.GetGroupBoidCount() >= 5);
    }
}
