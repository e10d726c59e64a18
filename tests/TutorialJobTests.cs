using System.IO;
using System.Text;
using Xunit;

/// <summary>
/// The in-match tutorial's dialogs, hints and missions advance as the player does what
/// they ask, and the menu tutorial follows to its end (step 6); the start's end: a start after it
/// opens the main screen.
/// </summary>
public class TutorialJobTests
{
    const string Close = "click TutorialUIDialog.ActionCloseDialog\n";

    [Fact]
    public void TutorialRunsFromFirstLaunchToTheMainScreen()
    {
        // First match: dialogs 1-2, move 3 times, collect soldiers, meet the bot each dialog sends
        // the player to, split, then fight the three bots at the bots' spawn points in turn (the
        // slowest match seen needed 22 rounds; once dialog 7 is closed the rest do nothing).
        StringBuilder first = new StringBuilder("wait 6\n" + Close + Close + "tap 60 -60\nwait 1\ntap 40 -40\nwait 1\n");
        for (int i = 0; i < 8; i++)
        {
            first.Append("tap -50 -50\nwait 3\n" + Close);
        }
        string[] spawnPoints = { "110 0", "0 110", "-110 0", "0 -110" };
        for (int i = 0; i < 36; i++)
        {
            first.Append("tap " + spawnPoints[i % 4] + "\nwait 4\n" + Close + "click GuiGame.ActionSplitClick\n");
        }
        // The energy hint, then the rune stone, the bot close-up and the arrows, the forest; the
        // player stops an army by tapping it where it stands.
        first.Append("show GUIHintPanel\nclick GUIHintPanel.CloseHint\nwait 2\nshow GuiMission\n").Append(HostRun.Go(50, 50, 15))
            .Append("wait 5\nshow GuiMission\n" + Close + "wait 1\n" + Close + "wait 6\n" + Close + "wait 1\n" + Close).Append(HostRun.Go(0, 100, 15))
            .Append("wait 5\nshow GuiMission\n" + Close + "wait 1\n" + Close + "wait 8\nclick GuiGameResult.ActionClose\nwait 5\nshow MainUIController\n");
        // Step 1: the forge's range upgrade, then the second match's range attack missions.
        first.Append(Close + "click GuiMainscreen.ActionOpenForgeMenu\nwait 1\n" + Close
            + "click TutorialForge.ActionCloseHintPanel\nwait 2\nclick GuiUpgradeSelector#1.ActionSelectUpgrade\n"
            + "click GuiForgeMenu.ActionStartUpgrade\nwait 1\n" + Close + "click GuiForgeMenu.ActionInstantUpgrade\nwait 1\n" + Close
            + "click GuiForgeMenu.ActionClose\nwait 1\nshow TutorialMainMenu\nclick GuiMainscreen.ActionOpenLobby\nwait 6\n" + Close
            + "wait 1\npinch 0 0\nwait 1\ntap -110 0\nwait 10\nshow GuiMission");
        string match = HostRun.Run(first.ToString());
        Assert.Contains("DialogStep=7,", match);
        // The splits are west of the centre, on screen where the camera follows the army.
        Assert.Contains("play VikingSplit", match);
        Assert.Contains("contentHintEnergy = active", match);
        Assert.Contains("TextDescription = \"Mission.Tutorial.7\"", match);
        Assert.Contains("DialogStep=13,", match);
        Assert.Contains("currentGameScreen = MainScreen", match);
        Assert.Contains("UpgradeBuyItNow_1100", match);
        Assert.Contains("buttonMatchMaking = active", match);
        Assert.Contains("DialogStep=18,", match);
        Assert.Contains("TextMissionCount = \"1/1\"", match);
        Assert.Contains("TextDescription = \"Mission.Tutorial.9\"", match);

        // Steps 3 to 6 in the menus: hero, player name, lobby; then a start opens the main screen.
        // They start from the save that the second match's end writes (step 3), since the chase of
        // its last bot has no fixed script.
        string prefs = HostRun.NewPrefs();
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
