using Xunit;

/// <summary>
/// Mission progress through MissionController: matching counts, completion, the reward once, and
/// the next mission.
/// </summary>
[Collection("Engine")]
public class RulesMissionTests
{
    [Fact]
    public void OnlyMatchingEventsCountAndACompletedMissionPaysOnceThenAFreshOneFollows()
    {
        EngineFixture.Start();
        MissionController missions = MissionController.Instance;
        Mission mission = missions.GetCurrentMission();
        MissionType otherType = mission.MissionType == MissionType.Kill ? MissionType.Collect : MissionType.Kill;

        Assert.False(missions.CheckMission(otherType, mission.MissionTarget, 100));
        Assert.Equal(0, mission.CurrentValue);
        Assert.False(mission.IsDone());

        // Progress stops at the target. The first mission is the daily one: a tenth in rubies.
        Assert.True(missions.CheckMission(mission.MissionType, mission.MissionTarget, mission.TargetValue + 5));
        Assert.Equal(mission.TargetValue, mission.CurrentValue);
        int rubies = Player.Instance.Rubies;
        missions.CheckFinishMission();
        missions.CheckFinishMission();
        Assert.Equal(rubies + mission.RewardValue / 10, Player.Instance.Rubies);

        // The next missions pay gold; each starts from nothing, also one of the six that comes
        // back (the missions are shared objects).
        Nation nation = Player.Instance.CurrentNation;
        for (int i = 0; i < 8; i++)
        {
            Mission next = missions.GetCurrentMission();
            Assert.NotEqual(mission.MissionID, next.MissionID);
            Assert.False(next.IsDone(), "mission " + next.MissionID + " starts done");
            Assert.Equal(0, next.CurrentValue);
            int gold = nation.Gold;
            missions.CheckMission(next.MissionType, next.MissionTarget, next.TargetValue);
            missions.CheckFinishMission();
            Assert.Equal(gold + next.RewardValue, nation.Gold);
            mission = next;
        }
    }

    /// <summary>
    /// A mission finished in battle is paid there and stays the current one; saved, it comes back
    /// paid on the next start, where showing it (GuiMission) pays nothing more.
    /// </summary>
    [Fact]
    public void AMissionPaidInBattleIsNotPaidAgainAfterARestart()
    {
        EngineFixture.Start();
        MissionController missions = MissionController.Instance;
        Mission mission = missions.GetCurrentMission();
        MainUIController.Instance.OpenScreen(GameScreen.Battle);
        missions.CheckMission(mission.MissionType, mission.MissionTarget, mission.TargetValue);
        missions.CheckFinishMission();
        Assert.Same(mission, missions.GetCurrentMission());
        JSONObject prefs = new JSONObject(JSONObject.Type.OBJECT);
        prefs.AddField("TutorialStep", 6);
        prefs.AddField("Mission", missions.SaveValues().ToString());

        EngineFixture.Start(prefs.ToString());
        Assert.True(MissionController.Instance.GetCurrentMission().IsDone());
        int rubies = Player.Instance.Rubies;
        MissionController.Instance.CheckFinishMission();

        Assert.Equal(rubies, Player.Instance.Rubies);
    }
}
