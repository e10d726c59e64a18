using System.IO;
using Xunit;

/// <summary>
/// The start scene's controllers come up without a network, the save loads and the
/// first-launch tutorial starts its in-match tutorial.
/// </summary>
public class StartJobTests
{
    [Fact]
    public void FirstLaunchStartsTheInMatchTutorial()
    {
        string output = HostRun.Run("wait 5");

        Assert.Contains("PUN offline: CreateRoom", output);
        Assert.Contains("[Flurry] event TutorialStarted", output);
        Assert.DoesNotContain("ERROR", output);
    }

    /// <summary>
    /// The back key on the main screen closes an open pop-up first, and only then asks to exit.
    /// </summary>
    [Fact]
    public void BackKeyClosesThePopUpBeforeAskingToExit()
    {
        string prefs = HostRun.NewPrefs();
        File.WriteAllText(prefs, "{\"TutorialStep\": 6}");

        string output = HostRun.Run("wait 1\nclick GuiTopBar.OpenPlayerName\nkey Escape\nshow UIFeedbackController\nkey Escape\nshow UIFeedbackController", prefs);

        int closed = output.IndexOf("currentFeedbackScreen = None");
        Assert.True(closed > 0, output);
        Assert.True(output.IndexOf("currentFeedbackScreen = ExitGame") > closed, output);
    }
}
