using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

/// <summary>
/// The menu and meta jobs (2-11, 21-25), each run from the host on a save whose tutorial is done:
/// a PlayerPrefs file with "TutorialStep" 6, as the game writes it once the tutorial ends.
/// </summary>
public class MenuJobTests
{
    static string DonePrefs()
    {
        string path = HostRun.NewPrefs();
        File.WriteAllText(path, "{\"TutorialStep\": 6}");
        return path;
    }

    static string Run(string script, bool debug = false, string profile = null)
    {
        string output = HostRun.Run("wait 1\n" + script, DonePrefs(), profile, debug);
        Assert.DoesNotContain("ERROR", output);
        Assert.DoesNotContain("\n! ", output);
        return output;
    }

    [Fact]
    public void SaveOnPauseIsThereAfterASecondStart()
    {
        string prefs = DonePrefs();
        HostRun.Run("wait 1\nclick PlayTest.ActionAddGold\nclick GuiTopBar.OpenPlayerName\nclick GuiPlayerName.OnEndEdit Eric\nclick LegionController.RemoveLegion 2\npause", prefs, debug: true);

        string output = HostRun.Run("wait 1\nshow GuiTopBar\nshow SetLegionsUI", prefs);

        Assert.Contains("GoldCountLabel = \"5000\"", output);
        Assert.Contains("TextPlayerName = \"Eric\"", output);
        Assert.Contains("LegionCountLabel = \"3/5\"", output);
    }

    [Fact]
    public void PlayerNameReachesTopBarAndBackend()
    {
        string output = Run("click GuiTopBar.OpenPlayerName\nclick GuiPlayerName.OnEndEdit Eric\nwait 1\nshow GuiTopBar");

        Assert.Contains("[Backend] UserUpdateSuccessful", output);
        Assert.Contains("TextPlayerName = \"Eric\"", output);
    }

    [Fact]
    public void OptionsMuteMusicAndSwitchLanguage()
    {
        string output = Run("click GuiMainscreen.ActionOpenOptionMenu\nclick AudioController.set_MusicEnabled False\n"
            + "click OptionController.ChangeLanguage 1\nclick GuiOptionMenu.ActionClose\nclick GuiMainscreen.ActionOpenOptionMenu\n"
            + "show GuiOptionMenu\nshow AudioController");

        Assert.Contains("textCloudSave = \"In Google Play speichern\"", output);
        Assert.Contains("musicEnabledState = False", output);
    }

    [Fact]
    public void HeroIsUsedAndShortCurrencyOpensThePopup()
    {
        string output = Run("click GuiMainscreen.ActionOpenHeroMenu\nclick GuiHeroSelector.ActionSelectHero\nclick GuiHeroMenu.ActionUseHero\n"
            + "click GuiHeroSkillSelector.ActionSelectSkill\nclick GuiHeroMenu.ActionStartSkillUpgrade\nshow UIFeedbackController");

        Assert.Contains("audio: play HeroNurgrimEquip", output);
        Assert.Contains("currentFeedbackScreen = NotEnoughCurrency", output);
    }

    [Fact]
    public void SkillUpgradeRunsAndIsSkippedForRubies()
    {
        string output = Run("click PlayTest.ActionAddGold\nclick GuiMainscreen.ActionOpenHeroMenu\nclick GuiHeroSkillSelector.ActionSelectSkill\n"
            + "click GuiHeroMenu.ActionStartSkillUpgrade\nwait 2\nshow GuiHeroMenu\nclick GuiHeroMenu.ActionInstantSkillUpgrade\nshow GuiHeroMenu", debug: true);

        Assert.Contains("[Notification] scheduled", output);
        Assert.Contains("textSkillAvailable = \"Upgrading\"", output);
        Assert.Contains("textSkillAvailable = \"Learned\"", output);
    }

    [Fact]
    public void ForgeUpgradeSpendsGoldTicksAndFinishes()
    {
        string output = Run("click PlayTest.ActionAddGold\nclick GuiMainscreen.ActionOpenForgeMenu\nclick GuiUpgradeSelector.ActionSelectUpgrade\n"
            + "show GuiUpgradeDetails\nclick GuiForgeMenu.ActionStartUpgrade\nwait 2\nshow GuiUpgradeDetails\nshow GuiTopBar\n"
            + "click GuiForgeMenu.ActionInstantUpgrade\nwait 1\nshow GuiUpgradeDetails", debug: true);

        Assert.Contains("TextUpgradeEffectValue1 = \"+5%\"", output);
        Assert.Contains("Starting SubUpgrade(10001) of Upgrade(1000)", output);
        Assert.Contains("UpgradeProgress = active", output);
        Assert.Contains("GoldCountLabel = \"4900\"", output);
        Assert.Contains("Upgrade 1000 finished", output);
        Assert.Contains("TextUpgradeForGoldLabel = \"250\"", output);
    }

    [Fact]
    public void LegionsRefillUpToTheLimit()
    {
        string output = Run("click LegionController.RemoveLegion 3\nshow SetLegionsUI\nclick LegionController.TestStart1H15MAgo\nwait 3\nshow SetLegionsUI");

        Assert.Contains("LegionCountLabel = \"2/5\"", output);
        Assert.Contains("LegionCountLabel = \"4/5\"", output);
        Assert.Contains("[Notification] scheduled", output);
    }

    [Fact]
    public void CompletedMissionPaysItsReward()
    {
        string output = Run("click GUIController.ShowMission True\nshow GuiMission\nclick MissionController.CheckMission Controls Split 1\nshow GuiTopBar");

        Assert.Contains("TextDescription = \"Mission.Controls.Split\"", output);
        Assert.Contains("RubyCountLabel = \"40\"", output);
    }

    [Fact]
    public void BuffBoughtForRubiesCountsDown()
    {
        string output = Run("click GuiTopBar.OpenPotionShop\nwait 1\nclick GuiInappProduct.ActionPurchaseClicked\nwait 1\n"
            + "click GuiTopBar.OpenBuffOverview\nwait 1\nshow SetActiveBuff\nshow GuiTopBar");

        Assert.Contains("imageBuff = Potion_02_XP", output);
        Assert.Matches("textBuffDuration = \"5[0-9]s\"", output);
        Assert.Contains("RubyCountLabel = \"20\"", output);
    }

    [Fact]
    public void ShopFailsRealMoneyAndGrantsExchange()
    {
        string output = Run("click GuiMainscreen.ActionOpenShopMenu\nclick GuiShopMenu.ActionOpenCurrencyShop\nclick GuiInappProduct.ActionPurchaseClicked\n"
            + "wait 1\nshow UIFeedbackController\nclick GuiIabShop.ActionCategoryFilterButtonClicked Legions\nwait 1\n"
            + "click GuiInappProduct.ActionPurchaseClicked\nwait 1\nshow GuiTopBar\nshow SetLegionsUI");

        Assert.Contains("purchase tinyarmy.special.starter failed", output);
        Assert.Contains("currentFeedbackScreen = ShopError", output);
        Assert.Contains("RubyCountLabel = \"20\"", output);
        Assert.Contains("LegionCountLabel = \"10/5\"", output);
    }

    [Fact]
    public void BackendRegistersAndGetsBalancingAndPush()
    {
        string output = Run("click GuiMainscreen.ActionOpenOptionMenu\nwait 1");

        Assert.Contains("[Backend] UserRegistered", output);
        Assert.Contains("[Backend] BalancingValues", output);
        Assert.Contains("[Backend] UserPushActivated", output);
    }

    [Fact]
    public void FacebookSignInReplacesTheName()
    {
        string profile = Path.Combine(Root(), "stubs/Services/Facebook/profile.sample.json");
        string output = Run("click GuiMainscreen.ActionOpenOptionMenu\nclick GuiOptionMenu.ActionFacebookConnect\nwait 2\nshow GuiTopBar", profile: profile);

        Assert.Contains("[Facebook] Logged in as Robin Sample", output);
        Assert.Contains("TextPlayerName = \"Robin\"", output);
    }

    [Fact]
    public void ScreensReachAnalytics()
    {
        string output = Run("click GuiMainscreen.ActionOpenHeroMenu\nclick GuiHeroMenu.ActionClose");

        Assert.Contains("[Flurry] event ScreenHero", output);
        Assert.Contains("[Flurry] event MainScreenAction {Action=OpenHeroMenu", output);
    }

    [Fact]
    public void DebugPanelsChangeCurrenciesAndShowNetwork()
    {
        string output = Run("click PlayTest.ActionAddRubies\nclick PlayTest.ActionLevelUpNation\nshow GuiTopBar\nshow NetworkStats\nshow NetworkSimUI", debug: true);

        Assert.Contains("RubyCountLabel = \"530\"", output);
        Assert.Contains("TextNationLevel = \"2\"", output);
        Assert.Contains("ClientAmountText = \"Clients: 1\"", output);
        Assert.Contains("DummyPackageCountText", output);
    }

    static string Root([CallerFilePath] string file = null)
    {
        return Path.GetDirectoryName(Path.GetDirectoryName(file));
    }
}
