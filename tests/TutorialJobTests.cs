using System.IO;
using System.Text;
using Xunit;

/// <summary>
/// Job 20: the in-match tutorial's dialogs, hints and missions advance as the player does what
/// they ask, and the menu tutorial follows to its end (step 6); job 1's end: a start after it
/// opens the main screen.
/// </summary>
public class TutorialJobTests
{
    const string Close = "click TutorialUIDialog.ActionCloseDialog\n";

    [Fact]
    public void TutorialRunsFromFirstLaunchToTheMainScreen()
    {
        // First match: dialogs 1-2, move 3 times, collect soldiers, meet the bot each dialog sends
        // the player to (back and forth across the map), split, fight the three bots.
        StringBuilder first = new StringBuilder("wait 6\n" + Close + Close + "tap 60 -60\nwait 1\ntap 40 -40\nwait 1\n");
        for (int i = 0; i < 8; i++)
        {
            first.Append("tap -50 -50\nwait 3\n" + Close);
        }
        for (int i = 0; i < 20; i++)
        {
            first.Append(i % 2 == 0 ? "tap 110 0\n" : "tap -60 0\n").Append("wait 4\n" + Close + "click GuiGame.ActionSplitClick\n");
        }
        string match = HostRun.Run(first + "show GUIHintPanel\nclick GUIHintPanel.CloseHint\nwait 2\nshow GuiMission");
        Assert.Contains("DialogStep=7,", match);
        Assert.Contains("contentHintEnergy = active", match);
        Assert.Contains("TextDescription = \"Mission.Tutorial.6\"", match);

        // Step 1: the forge's range upgrade, then the second match's range attack missions.
        string prefs = HostRun.NewPrefs();
        File.WriteAllText(prefs, "{\"TutorialStep\": 1}");
        string forge = HostRun.Run("wait 3\n" + Close + "click GuiMainscreen.ActionOpenForgeMenu\nwait 1\n" + Close
            + "click TutorialForge.ActionCloseHintPanel\nwait 2\nclick GuiUpgradeSelector#1.ActionSelectUpgrade\n"
            + "click GuiForgeMenu.ActionStartUpgrade\nwait 1\n" + Close + "click GuiForgeMenu.ActionInstantUpgrade\nwait 1\n" + Close
            + "click GuiForgeMenu.ActionClose\nwait 1\nshow TutorialMainMenu\nclick GuiMainscreen.ActionOpenLobby\nwait 6\n" + Close
            + "wait 1\npinch 0 0\nwait 1\ntap -110 0\nwait 10\nshow GuiMission", prefs);
        Assert.Contains("UpgradeBuyItNow_1100", forge);
        Assert.Contains("buttonMatchMaking = active", forge);
        Assert.Contains("DialogStep=18,", forge);
        Assert.Contains("TextMissionCount = \"1/1\"", forge);
        Assert.Contains("TextDescription = \"Mission.Tutorial.9\"", forge);

        // Steps 3 to 6 in the menus: hero, player name, lobby; then a start opens the main screen.
        File.WriteAllText(prefs, "{\"TutorialStep\": 3}");
        string menus = HostRun.Run("wait 3\n" + Close + Close + "click GuiMainscreen.ActionOpenHeroMenu\nwait 1\n"
            + "click GuiHeroSelector#1.ActionSelectHero\nclick GuiHeroMenu.ActionBuyHero\nwait 1\n" + Close + Close
            + "wait 1\nclick GuiPlayerName.OnEndEdit Ragnar\nclick GuiPlayerName.ActionClose\nwait 1\n" + Close + Close
            + "click GuiHeroMenu.ActionClose\nwait 1\n" + Close + Close + "click GuiMainscreen.ActionOpenLobby\nwait 1\n" + Close
            + "show TutorialBarTop\n" + Close + "wait 5", prefs);
        Assert.Contains("DialogStep=271,", menus);
        Assert.Contains("tutorialLegions = active", menus);
        Assert.Contains("TutorialFinished", menus);
        string restart = HostRun.Run("wait 3\nshow MainUIController", prefs);
        Assert.Contains("currentGameScreen = MainScreen", restart);
        Assert.DoesNotContain("TutorialStarted", restart);
    }
}
