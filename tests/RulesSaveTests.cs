using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// The save format: what SaveController.Save gathers from each controller, serialized to bytes
/// and loaded into a fresh start as a confirmed cloud save is.
/// </summary>
[Collection("Engine")]
public class RulesSaveTests
{
    [Fact]
    public void ASaveGameRoundTripRestoresEachControllersProgress()
    {
        EngineFixture.Start();
        Player.Instance.AddReward(new Reward(RewardType.Gold, 250));
        Player.Instance.AddRubies(500);
        UpgradeController.Instance.InstantUpgrade(UpgradeController.Instance.GetUpgradeByID(1000));
        BuffController.Instance.StartOrUpdateBuff(2);
        Mission mission = MissionController.Instance.GetCurrentMission();
        MissionController.Instance.CheckMission(mission.MissionType, mission.MissionTarget, 1);
        Player.Instance.PlayerName = "Saved Name";
        int gold = Player.Instance.CurrentNation.Gold;
        int rubies = Player.Instance.Rubies;
        SaveController.Instance.Save();
        SaveGame saved = (SaveGame)typeof(SaveController).GetField("currentSaveGame", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(SaveController.Instance);
        byte[] bytes = saved.SerializeByteData();

        EngineFixture.Start();
        Assert.NotEqual(rubies, Player.Instance.Rubies);
        SaveGame loaded = new SaveGame();
        Assert.True(loaded.DeserializeByteData(bytes));
        Assert.Equal(saved.PlayedTime, loaded.PlayedTime);
        typeof(SaveController).GetMethod("LoadSave", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(SaveGame), typeof(bool) }, null)
            .Invoke(SaveController.Instance, new object[] { loaded, true });

        Assert.Equal("Saved Name", Player.Instance.PlayerName);
        Assert.Equal(gold, Player.Instance.CurrentNation.Gold);
        Assert.Equal(rubies, Player.Instance.Rubies);
        Assert.Equal(1.05f, UpgradeController.Instance.GetActiveArmyUpgradEffects().Attack, 3);
        Assert.Equal(1.5f, BuffController.Instance.GoldModifier, 3);
        Assert.Equal(mission.MissionID, MissionController.Instance.GetCurrentMission().MissionID);
        Assert.Equal(mission.CurrentValue, MissionController.Instance.GetCurrentMission().CurrentValue);
        // The confirmed cloud save's play time is the one counted on, so the next sync compares
        // against it.
        Assert.Equal(saved.PlayedTime.ToString(), PlayerPrefs.GetString("PlayedTime"));
    }

    /// <summary>
    /// Friends saved with the game (FriendsController) come back on the next start, each under
    /// its own id.
    /// </summary>
    [Fact]
    public void SavedFriendsComeBackUnderTheirOwnIds()
    {
        EngineFixture.Start();
        new PlayerData("100000000000002", "Alex", string.Empty, 3, Enums.NationType.Vikings, PlayerStatus.Online);
        new PlayerData("100000000000003", "Sam", string.Empty, 5, Enums.NationType.Vikings, PlayerStatus.Online);
        SaveController.Instance.Save();
        JSONObject prefs = new JSONObject(JSONObject.Type.OBJECT);
        prefs.AddField("TutorialStep", 6);
        prefs.AddField("Friends", PlayerPrefs.GetString("Friends"));

        EngineFixture.Start(prefs.ToString());

        Assert.Equal("Alex", FriendsController.Instance.GetFriendById("100000000000002").PlayerName);
        Assert.Equal(5, FriendsController.Instance.GetFriendById("100000000000003").PlayerLevel);
    }
}
