using System.IO;
using Xunit;

/// <summary>
/// Jobs 16-19: range attack and hero skills, map objectives, bots, score and round end, each
/// through a match a returning player joins from the lobby.
/// </summary>
public class ObjectiveJobTests
{
    const string Join = "click GuiMainscreen.ActionOpenLobby\nwait 2\nclick GuiLobbyMenu.ActionJoinGame\nwait 12\n";

    static string Prefs(string nation = "")
    {
        string prefs = HostRun.NewPrefs();
        File.WriteAllText(prefs, "{\"TutorialStep\": 6" + nation + "}");
        return prefs;
    }

    [Fact]
    public void PinchAimsArrowsAndLongPressUsesTheHeroSkill()
    {
        // The forge's range upgrade (bought at once) and Nurgrim's active skill, learnt.
        string prefs = Prefs(", \"Vikings\": {\"Level\": 1, \"CurrentHero\": 100, \"Heros\": [{\"ID\": 100, \"Ownership\": 0, \"Locked\": 1, "
            + "\"Skills\": [{\"ID\": 10003, \"LockState\": 1, \"SkillState\": 2}]}]}");
        string output = HostRun.Run("wait 1\nclick PlayTest.ActionAddGold\nclick GuiMainscreen.ActionOpenForgeMenu\n"
            + "click GuiUpgradeSelector#1.ActionSelectUpgrade\nclick GuiForgeMenu.ActionStartUpgrade\nclick GuiForgeMenu.ActionInstantUpgrade\n"
            + "click GuiForgeMenu.ActionClose\n" + Join
            + "pinch 0 0\nwait 0.5\ntap 0 0\nwait 3\npress 0 0 1.5\nshow SwarmGroupController\nshow GuiGame", prefs, debug: true);

        string match = output.Substring(output.IndexOf("BattleStart"));
        Assert.Contains("play ArrowDraw", match);
        Assert.Contains("play ArrowHit", match.Substring(match.IndexOf("play ArrowShot")));
        Assert.Contains("play HeroNurgrimSkill", match);
        // 50 energy for the arrows, 100 for the skill, and both cool down.
        Assert.Contains("TargetSwarmEnergy = 350", match);
        Assert.Contains("isRangeAttackCooldownActive = True", match);
        Assert.Contains("heroAbilityCooldown = 15", match);
    }

    [Fact]
    public void ObjectivesAreCollectedConqueredAndPowerUpsSpawn()
    {
        // The army heads for the forest north of the centre and stops in it.
        string steer = string.Concat(System.Linq.Enumerable.Repeat("tap 0 100\nwait 1\n", 20));
        string output = HostRun.Run("wait 1\n" + Join + steer + "wait 60\nshow PowerUp\nshow MercenaryCamp#0\nshow RuneStone#0", Prefs(), debug: true);

        Assert.Contains("play PickupSoldier", output);
        Assert.Contains("play ObjectiveWon", output);
        Assert.Contains("PowerUp on PowerUp(Clone):\n  goPowerUp = active", output.Replace("\r", ""));
        Assert.Matches("conquerState = (CoolDown|Conquering)", output);
    }

    [Fact]
    public void BotsConquerShootAndChase()
    {
        string output = HostRun.Run("wait 1\n" + Join + "wait 75\nshow RuneStone#0\nshow RuneStone#1\nshow SwarmGroupController#1", Prefs(), debug: true);

        // Without the range upgrade the player can't shoot: the arrows are the bots'.
        Assert.Contains("play ArrowShot", output);
        Assert.Matches("CurrentOwner = 10\\d\\d", output);
        Assert.Contains("isPlayerGroup = False", output);
        Assert.DoesNotContain("currentTargetPosition = (0.0, 0.0, 0.0)", output.Substring(output.IndexOf("isPlayerGroup = False")));
    }

    [Fact]
    public void TimeUpEndsTheRoundWithTheResultScreen()
    {
        // The clock runs down from 600 s; its end (LeaderboardController.TimeIsUp) is called at once.
        string output = HostRun.Run("wait 1\n" + Join + "wait 30\nshow TimeController\nclick LeaderboardController.TimeIsUp\nwait 20\n"
            + "show GameController\nshow GuiGameResult", Prefs(), debug: true);

        Assert.Matches("LeftTimeInSeconds = 5[6-8]\\d", output);
        Assert.Matches("CurrentRank>k__BackingField = [1-8]", output);
        string result = output.Substring(output.IndexOf("GuiGameResult on panelResult"));
        Assert.Contains("play XPReward", output);
        Assert.Contains("play CoinReward", output);
        Assert.DoesNotContain("textEarnedNationXp = \"0\"", result);
    }
}
