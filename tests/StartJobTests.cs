using Xunit;

/// <summary>
/// Job 1: the start scene's controllers come up without a network, the save loads and the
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
}
