/*
 * Each test starts the host as its own process with a script of clicks, shows and waits, then
 * checks the text it printed. Every save starts from a fresh temp PlayerPrefs file that marks the
 * tutorial as finished. The shared Run helper also fails a test on any error output. Tests that
 * cover restarts give one prefs path to two or three runs in a row: each earlier run ends with
 * "pause", and the next run starts from that same file.
 */
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// The menu and meta jobs, each run from the host on a save whose tutorial is done:
/// a PlayerPrefs file with "TutorialStep" 6, as the game writes it once the tutorial ends.
/// </summary>
public class MenuJobTests
{
    /// <summary>
    /// Each call writes to a new temp path, so no two runs share a save unless a test passes the
    /// same path on purpose.
    /// </summary>
    static string DonePrefs()
    {
        string path = HostRun.NewPrefs();
        File.WriteAllText(path, "{\"TutorialStep\": 6}");
        return path;
    }

    /// <summary>
    /// Adds a one-second wait before the script's own commands and uses a fresh finished-tutorial
    /// save, so a test cannot read another test's state.
    /// </summary>
    static string Run(string script, bool debug = false)
    {
        string output = HostRun.Run("wait 1\n" + script, DonePrefs(), debug: debug);
        // HostRun appends stderr after stdout, so this rejects "ERROR" on either stream.
        Assert.DoesNotContain("ERROR", output);
        // Matches a line starting with "! " anywhere except the very first line of output, because
        // the pattern needs a newline before it.
        Assert.DoesNotContain("\n! ", output);
        return output;
    }

    [Fact]
    public void SaveOnPauseIsThereAfterASecondStart()
    {
        string prefs = DonePrefs();
        // The first run changes gold, the name and the legion count, then ends with pause; debug
        // is on here, as in every test in this file that clicks a PlayTest action.
        HostRun.Run("wait 1\nclick PlayTest.ActionAddGold\nclick GuiTopBar.OpenPlayerName\nclick GuiPlayerName.OnEndEdit Eric\nclick LegionController.RemoveLegion 2\npause", prefs, debug: true);

        // A second process on the same prefs file, so every value asserted below must have come
        // back from the save.
        string output = HostRun.Run("wait 1\nshow GuiTopBar\nshow SetLegionsUI", prefs);

        Assert.Contains("GoldCountLabel = \"5000\"", output);
        Assert.Contains("TextPlayerName = \"Eric\"", output);
        Assert.Contains("TextNationName = \"Vikings\"", output);
        // Removing 2 of the 5 legions leaves 3, which shows as "3/5".
        Assert.Contains("LegionCountLabel = \"3/5\"", output);
    }

    [Fact]
    public void PlayerNameRefusesEmptyAndReachesTopBarAndBackend()
    {
        // The empty name is submitted and shown first, then "Eric" is submitted and shown, so the
        // dumps appear in that order in the output.
        string output = Run("click GuiTopBar.OpenPlayerName\nclick GuiPlayerName.OnEndEdit \"\"\nwait 1\nshow GuiTopBar\n"
            + "click GuiPlayerName.OnEndEdit Eric\nwait 1\nshow GuiTopBar");

        // The empty edit leaves the default name in place.
        Assert.Contains("TextPlayerName = \"Player\"", output);
        // Exactly one backend update is expected, the one for "Eric", so the empty edit must not
        // reach the backend.
        Assert.Single(Regex.Matches(output, "UserUpdateSuccessful"));
        Assert.Contains("TextPlayerName = \"Eric\"", output);
    }

    /// <summary>
    /// Each control as the user sets it (Toggle#N and Dropdown#N are the option menu's, the only
    /// ones active), then the handler its change event calls.
    /// </summary>
    [Fact]
    public void OptionMenuSetsAudioLanguageQualityAndEnergySaving()
    {
        // Each control is set first, and then its handler is clicked separately, because setting
        // the value alone does not run the handler here.
        string output = Run("click GuiMainscreen.ActionOpenOptionMenu\nclick Toggle#0.set_isOn False\nclick GuiOptionMenu.ActionToggleMusic\n"
            + "click Toggle#1.set_isOn False\nclick GuiOptionMenu.ActionToggleEffects\nclick Dropdown#0.set_value 1\n"
            + "click GuiOptionMenu.ActionLanguageDropdownUsed\nclick Dropdown#1.set_value 1\nclick GuiOptionMenu.ActionVideoQualitySettingsDropdownUsed\n"
            + "show OptionController\nclick Toggle#2.set_isOn True\nclick GuiOptionMenu.ActionToggleSaveEnergy\nclick GuiOptionMenu.ActionClose\n"
            + "click GuiMainscreen.ActionOpenOptionMenu\nshow GuiOptionMenu\nshow OptionController");

        Assert.Single(Regex.Matches(output, "audio: play UISettings"));
        // Exactly two push initialisations are expected in the whole run.
        Assert.Equal(2, Regex.Matches(output, "\\[Push\\] notifications initialised").Count);
        // Contains does not fix order, so these lines check only that Medium and Low each appear
        // in some dump of the run.
        Assert.Contains("CurrentQuality = Medium", output);
        Assert.Contains("MusicToggle = off", output);
        Assert.Contains("EffectsToggle = off", output);
        // Dropdown value 1 selects a language whose cloud-save label is the German text expected
        // here.
        Assert.Contains("textCloudSave = \"In Google Play speichern\"", output);
        Assert.Contains("CurrentQuality = Low", output);
        Assert.Contains("isSaveEnergyMode = True", output);
    }

    [Fact]
    public void HeroesAreBoughtForGoldOrRubiesAndUsed()
    {
        // Hero #1 is bought with gold, hero #2 fails for lack of rubies until PlayTest adds some,
        // and hero #0 is then equipped; each step is checked by a dump or an equip sound.
        string output = Run("click PlayTest.ActionAddGold\nclick GuiMainscreen.ActionOpenHeroMenu\nclick GuiHeroSelector#1.ActionSelectHero\n"
            + "click GuiHeroMenu.ActionBuyHero\nshow GuiTopBar\nclick GuiHeroSelector#2.ActionSelectHero\nclick GuiHeroMenu.ActionUnlockAndBuyHero\n"
            + "show UIFeedbackController\nclick UINotEnoughCurrency.ActionClose\nclick PlayTest.ActionAddRubies\nclick GuiHeroMenu.ActionUnlockAndBuyHero\n"
            + "show GuiHeroSelector#2\nclick GuiHeroSelector#0.ActionSelectHero\nclick GuiHeroMenu.ActionUseHero\nshow GuiTopBar", debug: true);

        // The gold dump is taken right after the hero bought with gold, so the 5000 from
        // ActionAddGold has dropped to 4500.
        Assert.Contains("GoldCountLabel = \"4500\"", output);
        Assert.Contains("audio: play HeroMjolnarEquip", output);
        // The first unlock attempt has too few rubies and opens the NotEnoughCurrency screen,
        // which is then closed.
        Assert.Contains("currentFeedbackScreen = NotEnoughCurrency", output);
        Assert.Contains("audio: play HeroBjornEquip", output);
        Assert.Contains("RibbonNotOwned = inactive", output);
        Assert.Contains("RubyCountLabel = \"450\"", output);
        Assert.Contains("audio: play HeroNurgrimEquip", output);
    }

    /// <summary>
    /// The active skill (the third selector): a passive one takes 60 s, and the game sets no
    /// reminder for upgrades of 60 s or less. A new player's hero has it from level 1, open to upgrade.
    /// </summary>
    [Fact]
    public void SkillUpgradeRunsAndIsSkippedForRubies()
    {
        // The menu is closed while the upgrade runs, and the skip on its reopening pays for the
        // time still left.
        string output = Run("click PlayTest.ActionAddGold\nclick GuiMainscreen.ActionOpenHeroMenu\nclick GuiHeroSkillSelector#2.ActionSelectSkill\n"
            + "show GuiHeroMenu\nclick GuiHeroMenu.ActionStartSkillUpgrade\nclick GuiHeroMenu.ActionClose\nwait 2\nclick GuiMainscreen.ActionOpenHeroMenu\n"
            + "click GuiHeroSkillSelector#2.ActionSelectSkill\nshow GuiHeroMenu\nclick GuiHeroMenu.ActionInstantSkillUpgrade\nshow GuiHeroMenu\nshow GuiTopBar", debug: true);

        // Only the output before the start-upgrade command is searched, so "active" must have been
        // shown before the upgrade began; if that command text is missing, IndexOf gives -1 and
        // Substring throws.
        Assert.Contains("SkillUpgradeAble = active", output.Substring(0, output.IndexOf("> click GuiHeroMenu.ActionStartSkillUpgrade")));
        Assert.Contains("[Notification] scheduled", output);
        Assert.Contains("textSkillAvailable = \"Upgrading\"", output);
        Assert.Contains("textSkillAvailable = \"Learned\"", output);
        // The regex accepts any number of seconds after "1m", so the exact moment of the dump does
        // not matter.
        Assert.Matches("textSkillUnlockDuration = \"1m \\d+s\"", output);
        // The ruby count after the instant skip, so the skip's price must have been taken.
        Assert.Contains("RubyCountLabel = \"20\"", output);
    }

    [Fact]
    public void ForgeUpgradeSpendsGoldTicksAndFinishes()
    {
        // Step one of upgrade 1000 is started, left to tick for two seconds, finished at once, and
        // shown again.
        string output = Run("click PlayTest.ActionAddGold\nclick GuiMainscreen.ActionOpenForgeMenu\nclick GuiUpgradeSelector.ActionSelectUpgrade\n"
            + "show GuiUpgradeDetails\nclick GuiForgeMenu.ActionStartUpgrade\nwait 2\nshow GuiUpgradeDetails\nshow GuiTopBar\n"
            + "click GuiForgeMenu.ActionInstantUpgrade\nwait 1\nshow GuiUpgradeDetails", debug: true);

        Assert.Contains("TextUpgradeEffectValue1 = \"+5%\"", output);
        Assert.Contains("Starting SubUpgrade(10001) of Upgrade(1000)", output);
        Assert.Contains("UpgradeProgress = active", output);
        // Starting the first step takes gold: 5000 from ActionAddGold becomes 4900.
        Assert.Contains("GoldCountLabel = \"4900\"", output);
        Assert.Contains("Upgrade 1000 finished", output);
        // After the first step finishes, the details show the next step's gold price.
        Assert.Contains("TextUpgradeForGoldLabel = \"250\"", output);
    }

    [Fact]
    public void LegionsRefillUpToTheLimitAndOnceSpentAreBoughtInTheLobby()
    {
        // 5 legions minus 3 gives "2/5". The clock change and 3 s wait bring it to "4/5". Removing
        // 4 leaves none, which locks the lobby's join button until a legion pack is bought.
        string output = Run("click LegionController.RemoveLegion 3\nshow SetLegionsUI\nclick LegionController.TestStart1H15MAgo\nwait 3\nshow SetLegionsUI\n"
            + "click LegionController.RemoveLegion 4\nclick GuiMainscreen.ActionOpenLobby\nwait 2\nshow GuiLobbyMenu\nclick GuiLobbyMenu.ActionOpenLegionShop\nwait 1\n"
            + "click GuiInappProduct#0.ActionPurchaseClicked\nwait 1\nclick UIFeedbackController.CloseAllFeedbackScreens\nclick GuiIabShop.ActionClose\nwait 1\n"
            + "click GuiMainscreen.ActionOpenLobby\nwait 2\nshow GuiLobbyMenu\nclick GuiLobbyMenu.ActionJoinGame\nwait 12\nshow MainUIController");

        Assert.Contains("LegionCountLabel = \"2/5\"", output);
        Assert.Contains("LegionCountLabel = \"4/5\"", output);
        Assert.Contains("[Notification] scheduled", output);
        // The first lobby dump must show join off and the legion shop on, in that order and with
        // only whitespace between them.
        Assert.Matches("Players: 1 / 8 \"\\s+ButtonJoinMatch = inactive\\s+ButtonLegionShop = active", output);
        // After the purchase the two buttons swap state.
        Assert.Matches("ButtonJoinMatch = active\\s+ButtonLegionShop = inactive", output);
        Assert.Contains("currentGameScreen = Battle", output);
    }

    [Fact]
    public void CompletedMissionPaysItsReward()
    {
        // One Split event with the Controls target is enough to complete the shown mission.
        string output = Run("click GUIController.ShowMission True\nshow GuiMission\nclick MissionController.CheckMission Controls Split 1\nshow GuiTopBar");

        Assert.Contains("TextDescription = \"Mission.Controls.Split\"", output);
        Assert.Contains("RubyCountLabel = \"40\"", output);
    }

    /// <summary>
    /// The XP buff runs 6 s of the wall clock; a resume reloads the save without stacking it, and
    /// the reload after its end expires it (the open overview then shows no buff); two buffs then
    /// bought show in their own slots.
    /// </summary>
    [Fact]
    public void BuffBoughtForRubiesCountsDownAndExpires()
    {
        // Calls HostRun directly so realtime can be on, because the buff counts down against the
        // wall clock; the waits of 1 and 7 seconds are measured against the 6 s buff.
        string output = HostRun.Run("wait 1\nclick GuiTopBar.OpenPotionShop\nwait 1\nclick GuiInappProduct.ActionPurchaseClicked\nwait 1\n"
            + "click GuiTopBar.OpenBuffOverview\nwait 1\nshow SetActiveBuff\nshow GuiTopBar\npause\nresume\nwait 1\nshow BuffController\n"
            + "wait 7\npause\nresume\nwait 2\nshow BuffController\nshow SetBuffOverview\nclick GuiTopBar.OpenPotionShop\nwait 1\n"
            + "click GuiInappProduct#1.ActionPurchaseClicked\nclick GuiInappProduct#0.ActionPurchaseClicked\nclick GuiTopBar.OpenBuffOverview\nwait 1\n"
            + "show SetActiveBuff#0\nshow SetActiveBuff#1", DonePrefs(), realtime: true);
        // The last echoed "show BuffController" splits the output into the part before the buff
        // expired and the dump after it.
        int expired = output.LastIndexOf("show BuffController");

        Assert.Contains("imageBuff = Potion_02_XP", output);
        Assert.Matches("textBuffDuration = \"[1-6]s\"", output);
        Assert.Contains("RubyCountLabel = \"20\"", output);
        Assert.Contains("_xpModifier = 1.5", output.Substring(0, expired));
        // Carriage returns are removed so "1\n" matches a line ending; without the newline, "1.5"
        // would also match "1".
        Assert.Contains("_xpModifier = 1\n", output.Substring(expired).Replace("\r", ""));
        Assert.Contains("BuffsInactive = active", output.Substring(expired));
        // The gold potion, bought second, must land in the second slot with its full duration
        // still in the 50s.
        Assert.Matches("BuffTwo:\\s+textBuffDuration = \"5\\ds\"\\s+imageBuff = Potion_02_Gold", output);
    }

    [Fact]
    public void ShopFailsRealMoneyAndGrantsExchange()
    {
        // The currency shop's first product costs real money and fails; the Legions category's
        // first product is an exchange and goes through.
        string output = Run("click GuiMainscreen.ActionOpenShopMenu\nclick GuiShopMenu.ActionOpenCurrencyShop\nclick GuiInappProduct.ActionPurchaseClicked\n"
            + "wait 1\nshow UIFeedbackController\nclick GuiIabShop.ActionCategoryFilterButtonClicked Legions\nwait 1\n"
            + "click GuiInappProduct.ActionPurchaseClicked\nwait 1\nshow GuiTopBar\nshow SetLegionsUI");

        Assert.Contains("purchase tinyarmy.special.starter failed", output);
        Assert.Contains("currentFeedbackScreen = ShopError", output);
        Assert.Contains("RubyCountLabel = \"20\"", output);
        // The legion count may go past the limit: 10 shown against a maximum of 5.
        Assert.Contains("LegionCountLabel = \"10/5\"", output);
    }

    /// <summary>
    /// The backend registers a new player, and logs them in at the next start with the same prefs.
    /// </summary>
    [Fact]
    public void BackendRegistersAndGetsBalancingAndPush()
    {
        string prefs = DonePrefs();
        // Ends with pause, so the second run on the same prefs starts as a returning player.
        string output = HostRun.Run("wait 1\nclick GuiMainscreen.ActionOpenOptionMenu\nwait 1\npause", prefs);
        string second = HostRun.Run("wait 1\nclick GuiMainscreen.ActionOpenOptionMenu\nwait 1", prefs);

        Assert.Contains("[Backend] UserRegistered", output);
        Assert.Contains("[Backend] BalancingValues", output);
        Assert.Contains("[Backend] UserPushActivated", output);
        // The same prefs make the second run log in instead of registering again.
        Assert.Contains("[Backend] UserLoggedIn", second);
        Assert.Contains("[Backend] UserPushActivated", second);
    }

    /// <summary>
    /// The sign-in, the friends in the main screen's panel, one invited from there into the lobby,
    /// then the one-time reward at the next two starts.
    /// </summary>
    [Fact]
    public void FacebookSignInNamesLoadsFriendsAndRewardsOnce()
    {
        string prefs = DonePrefs();
        // The sample profile is found from the source tree through Root, not from the build output
        // folder.
        string profile = Path.Combine(Root(), "stubs/Services/Facebook/profile.sample.json");
        string output = HostRun.Run("wait 1\nclick GuiMainscreen.ActionOpenOptionMenu\nclick GuiOptionMenu.ActionFacebookConnect\nwait 2\n"
            + "show GuiTopBar\nclick GuiOptionMenu.ActionClose\nclick GuiMainscreen.ActionOpenTavernMenu\nwait 1\nclick GuiTavernMenu.ActionClose\n"
            + "wait 2\nclick FriendsListItem#0.OnInvitePlayer\nwait 2\nshow Caption#0\nshow Caption#1\nshow FriendsListItem#3\npause", prefs, profile);
        // The second and third starts use the same prefs and profile; the reward must show in the
        // second and must not grow in the third.
        string second = HostRun.Run("wait 1\nshow GuiTopBar\nshow SetLegionsUI\npause", prefs, profile);
        string third = HostRun.Run("wait 1\nshow GuiTopBar", prefs, profile);

        // This run skips the Run helper, so this is its only check for error lines, and "ERROR" is
        // not checked.
        Assert.DoesNotContain("\n! ", output);
        Assert.Contains("[Facebook] Logged in as Robin Sample", output);
        Assert.Contains("TextPlayerName = \"Robin\"", output);
        Assert.Contains("textCaption = \"Caption.Invited\"", output);
        Assert.Contains("textCaption = \"Caption.Offline\"", output);
        Assert.Contains("friendName = \"Kim\"", output);
        Assert.Contains("RubyCountLabel = \"35\"", second);
        Assert.Contains("LegionCountLabel = \"∞/5\"", second);
        // Still 35 at the third start, so the one-time reward was not paid again.
        Assert.Contains("RubyCountLabel = \"35\"", third);
    }

    /// <summary>
    /// A UI sound plays; with effects off (UI and effect channels muted) neither the UI nor the
    /// battle's event sounds are heard, while the battle music is.
    /// </summary>
    [Fact]
    public void SoundsPlayAndMutedChannelsStaySilent()
    {
        // The hero menu is opened once before effects are muted and once after, so the UI sound
        // should be heard only the first time.
        string output = Run("click GuiMainscreen.ActionOpenHeroMenu\nclick GuiHeroMenu.ActionClose\nclick GuiMainscreen.ActionOpenOptionMenu\n"
            + "click Toggle#1.set_isOn False\nclick GuiOptionMenu.ActionToggleEffects\nclick GuiOptionMenu.ActionClose\nclick GuiMainscreen.ActionOpenHeroMenu\n"
            + "click GuiHeroMenu.ActionClose\nclick GuiMainscreen.ActionOpenLobby\nwait 1\nclick GuiLobbyMenu.ActionJoinGame\nwait 12");

        // Single fails if the second hero-menu opening also played the sound.
        Assert.Single(Regex.Matches(output, "audio: play UIHeroes on uiEffectAudioSource"));
        Assert.Contains("audio: play BattleTheme01 on musicBattleAudioSource", output);
        // No sound at all may be played on the effect source, battle included.
        Assert.DoesNotContain("on soundEffectAudioSource", output);
    }

    [Fact]
    public void ScreensReachAnalytics()
    {
        string output = Run("click GuiMainscreen.ActionOpenHeroMenu\nclick GuiHeroMenu.ActionClose");

        // The screen opening and the main-screen action each send their own event.
        Assert.Contains("[Flurry] event ScreenHero", output);
        Assert.Contains("[Flurry] event MainScreenAction {Action=OpenHeroMenu", output);
    }

    [Fact]
    public void DebugPanelsChangeCurrenciesAndShowNetwork()
    {
        // Slider #0 sets the lag to 120 and slider #3 sets the dummy package count to 40; the
        // network panel dump then shows both values.
        string output = Run("click PlayTest.ActionAddRubies\nclick PlayTest.ActionLevelUpNation\nshow GuiTopBar\nshow NetworkStats\n"
            + "click NetworkSimUI.ActionSimulateToggle True\nclick Slider#0.set_value 120\nclick Slider#3.set_value 40\nwait 0.1\nshow NetworkSimUI", debug: true);

        Assert.Contains("RubyCountLabel = \"530\"", output);
        Assert.Contains("TextNationLevel = \"2\"", output);
        Assert.Contains("ClientAmountText = \"Clients: 1\"", output);
        Assert.Contains("TextLag = \"Lag : 120\"", output);
        Assert.Contains("DummyPackageCountText = \"Swarm Packages (a 27 Byte): 40\"", output);
    }

    /// <summary>
    /// CallerFilePath is filled in at compile time with this source file's path, so the result
    /// depends on the source tree still being at that path when the tests run.
    /// </summary>
    static string Root([CallerFilePath] string file = null)
    {
        // Two steps up from tests/MenuJobTests.cs give the folder that holds the tests folder.
        return Path.GetDirectoryName(Path.GetDirectoryName(file));
    }
}
