using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// Range attack and hero skills, map objectives, bots, score and round end, each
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

    /// <summary>
    /// Mjolnar's lightning, learnt: a long press makes the army aim it, and the aiming army's own
    /// feedback names the skill, not every army's.
    /// </summary>
    [Fact]
    public void ALongPressAimsTheLightningAndTheAimingArmyShowsIt()
    {
        string prefs = Prefs(", \"Vikings\": {\"Level\": 1, \"CurrentHero\": 101, \"Heros\": [{\"ID\": 101, \"Ownership\": 0, \"Locked\": 1, "
            + "\"Skills\": [{\"ID\": 20003, \"LockState\": 1, \"SkillState\": 2}]}]}");
        string output = HostRun.Run("wait 1\n" + Join + "wait 16\npress 110 0 1.1\nshow SwarmGroupController\n"
            + string.Concat(Enumerable.Range(0, 10).Select(i => "show Valkyrie.IngameGameFeedback#" + i + "\n")), prefs, debug: true);

        Assert.Contains("currentSwarmState = HeroRangeAttack", output);
        int named = Regex.Matches(output, "TextFeedback = \"Lightning strike\"").Count;
        Assert.InRange(named, 1, Regex.Matches(output, "TextFeedback = ").Count - 1);
    }

    /// <summary>
    /// A three-legion army (nation level 8), larger than any bot at the start, hides in the forest
    /// north of the centre picking up free soldiers, holds a rune stone and then a camp long enough
    /// to outlast a bot's cooldown, and waits in the forest again beside the power-up point (0, 90),
    /// which holds a power-up by then; it leaves 20 s before the end, so its buff has run out. The
    /// forest's vignette darkens the screen while it hides and is gone once it has left.
    /// </summary>
    [Fact]
    public void ThePlayerCollectsConquersTakesAPowerUpAndHides()
    {
        string levels = string.Concat(Enumerable.Repeat("click PlayTest.ActionLevelUpNation\n", 7));
        string[] expected = { "play PickupSoldier", "play VikingHide", "play EnergyGain", "play TakePotion", "textBuffValue = \"+25%\"", "! no active UIActiveBuff",
            "vignetteImage = none fill 1 alpha 0.75" };
        string output = null;
        // The room's seed is the clock's, and now and then a strong bot kills the army or takes an
        // objective first: then the match is played again, up to three times.
        for (int i = 0; i < 3 && (output == null || !expected.All(output.Contains) || !Regex.IsMatch(output, CampThenSoldiers)); i++)
        {
            output = HostRun.Run("wait 1\n" + levels + Join.Replace("click GuiLobbyMenu.ActionJoin", "click UILobbySpawnItem#2.OnLegionButtonClicked\nclick GuiLobbyMenu.ActionJoin")
                + HostRun.Go(0, 100, 20) + "show ShowHideVignetteHideInTrees\n" + HostRun.Go(50, 50, 40) + HostRun.Go(-50, 50, 40) + HostRun.Go(0, 100, 60) + HostRun.Go(40, 110, 20)
                + "show UIBuffCollectFeedback\nshow UIActiveBuff\nshow ShowHideVignetteHideInTrees", Prefs(), debug: true).Replace("\r", "");
        }

        // Free soldiers, the forest, the rune stone's energy, the power-up's buff that runs out.
        foreach (string line in expected)
        {
            Assert.Contains(line, output);
        }
        Assert.Matches(CampThenSoldiers, output);
        Assert.Contains("disabled", output.Substring(output.LastIndexOf("vignetteImage")));
    }

    /// <summary>
    /// The player's own camp: its soldiers join at once.
    /// </summary>
    const string CampThenSoldiers = "play MercenaryCamp .*\n(.*\n){0,2}.*play PickupSoldier";

    [Fact]
    public void BotsConquerShootAndChase()
    {
        // The player's army waits by the centre, where the bots meet: their arrows sound only on screen.
        string output = HostRun.Run("wait 1\n" + Join + "tap 20 0\nwait 75\nshow RuneStone#0\nshow RuneStone#1\nshow SwarmGroupController#1", Prefs(), debug: true);

        // Without the range upgrade the player can't shoot: the arrows are the bots'.
        Assert.Contains("play ArrowShot", output);
        Assert.Matches("CurrentOwner = 10\\d\\d", output);
        Assert.Contains("isPlayerGroup = False", output);
        Assert.DoesNotContain("currentTargetPosition = (0.0, 0.0, 0.0)", output.Substring(output.IndexOf("isPlayerGroup = False")));
    }

    /// <summary>
    /// The army gathers soldiers, the round ends (its time-up call), the results rank the player,
    /// and the XP earned takes the nation and the hero, each a few XP short, to a new level, each
    /// with its screen; the final standings follow. The rank reward reads the wall clock (half
    /// after 60 s in the room): the rules tests pay it.
    /// </summary>
    [Fact]
    public void TheRoundEndsAndPaysByRankWithLevelUpScreens()
    {
        string prefs = Prefs(", \"Vikings\": {\"Level\": 8, \"XP\": 2290, \"CurrentHero\": 100, \"Heros\": [{\"ID\": 100, \"Ownership\": 0, \"Locked\": 1, \"Lv\": 1, \"XP\": 35}]}");
        string output = HostRun.Run("wait 1\n" + Join.Replace("click GuiLobbyMenu.ActionJoin", "click UILobbySpawnItem#2.OnLegionButtonClicked\nclick GuiLobbyMenu.ActionJoin")
            + HostRun.Go(0, 100, 15) + HostRun.Go(50, 50, 15) + "click LeaderboardController.TimeIsUp\nwait 9\n"
            + "show UILevelUpNation\nclick UILevelUpNation.ActionClose\nwait 8\nshow UILevelUpHero\nclick UILevelUpHero.ActionClose\nwait 5\n"
            + "show GameController\nshow GuiGameResult\nclick GuiGameResult.ActionClose\nwait 1\nshow Valkyrie.LeaderboardItemData#0", prefs);

        Assert.Matches("CurrentRank>k__BackingField = [1-8]\\b", output);
        Assert.Contains("TextTitle = \"Nation level 9\"", output);
        Assert.Contains("TextTitle = \"Hero level 2\"", output);
        Assert.Contains("textRankNationXp = \"0\"", output);
        // The final standings: the player's row, and whether a bot did better.
        Assert.Contains("nameText = \"Player\"", output);
        Assert.Matches("event (PlayerIsBetterThanBots|ABotIsBetterThanPlayer)", output);
    }
}
