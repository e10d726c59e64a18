/*
 * Keeps the top bar's gold, ruby, player name, nation name, nation level and level progress
 * displays in step with the game, and sends its buttons to shop or feedback screens after logging
 * each press to analytics. While enabled it listens to static events on Nation, Player and
 * SaveController. On enable and after a save loads, it pulls every current value at once through
 * UpdateTopBarValues. The level and progress handlers both set the bar sprite and the max-level
 * effect, so whichever of them runs last decides that state.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Random = UnityEngine.Random;

public class GuiTopBar : MonoBehaviour
{
    [SerializeField]
    Text GoldCountLabel; // note: the text that shows how much gold the user has
    [SerializeField]
    Text RubyCountLabel; // note: the text that shows how much ruby the user has
    [SerializeField]
    Text TextNationLevel;
    [SerializeField]
    Text TextNationName;
    [SerializeField]
    Text TextPlayerName;
    [SerializeField]
    Image ImageNationProgressBar;
    [SerializeField]
    Sprite spriteFillbarMaxLevel;
    [SerializeField]
    Sprite spriteFillbarNormal;
    [SerializeField]
    GameObject goMaxLevelFx;

    public void OnEnable()
    {
        Nation.OnPlayerGoldChanged += SetGoldCountLabel; // subscribe to event
        Nation.OnNationLevelUp += HandleOnNationLevelUp; // subscribe to event
        Nation.OnNationProgressChanged += HandleOnNationProgressChanged; // subscribe to event
        Player.OnPlayerRubiesChanged += SetRubyCountLabel; // subscribe to event
        Player.OnNationChanged += HandleOnNationChanged; // subscribe to event
        Player.OnPlayerNameChanged += HandleOnPlayerNameChanged;
        SaveController.OnSaveGameLoaded += HandleOnSaveGameLoaded;
        // Refresh right away, because change events raised while this component was disabled were
        // not received.
        UpdateTopBarValues();
    }

    // Unsubscribe from events
    public void OnDisable()
    {
        Nation.OnPlayerGoldChanged -= SetGoldCountLabel;
        Nation.OnNationLevelUp -= HandleOnNationLevelUp;
        Nation.OnNationProgressChanged -= HandleOnNationProgressChanged;
        Player.OnPlayerRubiesChanged -= SetRubyCountLabel;
        Player.OnNationChanged -= HandleOnNationChanged;
        Player.OnPlayerNameChanged -= HandleOnPlayerNameChanged;
        SaveController.OnSaveGameLoaded -= HandleOnSaveGameLoaded;
        // Hide the max-level effect while disabled; it comes back only when a level or progress
        // update finds the nation at max level.
        if (goMaxLevelFx != null) goMaxLevelFx.SetActive(false);
    }

    private void HandleOnSaveGameLoaded()
    {
        UpdateTopBarValues();
    }

    /// <summary>
    /// Skips everything if there is no player yet, and skips nation name, gold and level if no
    /// nation is chosen, so it is safe to call before a save is loaded.
    /// </summary>
    private void UpdateTopBarValues()
    {
        if (Player.Instance != null)
        {
            //Upadte Rubies
            SetRubyCountLabel(Player.Instance.Rubies, false);
            //Update Player name
            HandleOnPlayerNameChanged(Player.Instance.PlayerName);
            if (Player.Instance.CurrentNation != null)
            {
                //Update Nation name
                TextNationName.text = I2.Loc.ScriptLocalization.Get("Nation." + Player.Instance.CurrentNation.GetNationType().ToString());
                //Update Gold
                SetGoldCountLabel(Player.Instance.CurrentNation.Gold, false);
                //Update Nation level
                HandleOnNationLevelUp(Player.Instance.CurrentNation.Level);
                //Update Nation rank bar (only possible if level is set already)
                HandleOnNationProgressChanged(Player.Instance.CurrentNation.GetLevelProgress());
            }
        }
    }

    private void HandleOnPlayerNameChanged(string playername)
    {
        TextPlayerName.text = playername;
    }

    private void HandleOnNationChanged(Enums.NationType nationType)
    {
        // Set the name from the event value first, so it shows even when the refresh below finds
        // no current nation; if there is one, the refresh also reloads gold, level and progress.
        TextNationName.text = I2.Loc.ScriptLocalization.Get("Nation." + nationType.ToString());
        UpdateTopBarValues();
    }

    // handler for event nation level up
    void HandleOnNationLevelUp(int lv)
    {
        // Max level is read from the player's current nation, not from lv, so this needs
        // Player.Instance and its CurrentNation to exist when the level-up event fires.
        if (Player.Instance.CurrentNation.HasMaxLevel())
        {
            ImageNationProgressBar.sprite = spriteFillbarMaxLevel;
            goMaxLevelFx.SetActive(true);
            // At max level the number is replaced by the localized 'Level.Max' text, and the
            // max-level sprite and effect are shown.
            TextNationLevel.text = I2.Loc.ScriptLocalization.Get("Level.Max");
        }
        else
        {
            ImageNationProgressBar.sprite = spriteFillbarNormal;
            goMaxLevelFx.SetActive(false);
            TextNationLevel.text = lv.ToString();
        }
    }

    // handler for OnProgressChanged
    void HandleOnNationProgressChanged(float progress)
    {
        if (Player.Instance.CurrentNation.HasMaxLevel())
        {
            // At max level the bar is forced full whatever progress says; below it, progress goes
            // straight into fillAmount, which Unity's Image uses in the 0 to 1 range, e.g. 0.25
            // fills a quarter.
            ImageNationProgressBar.fillAmount = 1;
            ImageNationProgressBar.sprite = spriteFillbarMaxLevel;
            goMaxLevelFx.SetActive(true);
        }
        else
        {
            ImageNationProgressBar.fillAmount = progress;
            ImageNationProgressBar.sprite = spriteFillbarNormal;
            goMaxLevelFx.SetActive(false);
        }
    }

    /// <summary>
    /// Takes the same (int, bool) parameters as the gold event so it can be subscribed directly;
    /// the label shows only the integer, and a missing label is skipped.
    /// </summary>
    void SetGoldCountLabel(int gold, bool increase)
    {
        if (GoldCountLabel != null)
        {
            GoldCountLabel.text = gold.ToString();
        }
    }

    void SetRubyCountLabel(int rubies, bool increase)
    {
        if (RubyCountLabel != null)
        {
            RubyCountLabel.text = rubies.ToString();
        }
    }

    public void OpenPlayerName()
    {
        // Each button handler logs a 'TopBarAction' event with its own action name before opening
        // its screen.
        AnalyticsController.Instance.LogEvent("TopBarAction", "Action", "OpenPlayerName", true);
        UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.PlayerName);
    }

    public void OpenLegionShop()
    {
        AnalyticsController.Instance.LogEvent("TopBarAction", "Action", "OpenLegionShop", true);
        // The legion shop passes its shop type to OpenScreen; the gold, ruby and potion buttons
        // instead open the shop screen first and then pick the shop type and filter through
        // GuiIabShop.
        MainUIController.Instance.OpenScreen(GameScreen.Shop, Enums.IabShopType.Legions);
    }

    public void OpenGoldShop()
    {
        AnalyticsController.Instance.LogEvent("TopBarAction", "Action", "OpenGoldShop", true);
        MainUIController.Instance.OpenScreen(GameScreen.Shop);
        GuiIabShop.Instance.OpenShop(Enums.IabShopType.Currency, Enums.InappShopFilter.InappGold);
    }

    public void OpenRubiesShop()
    {
        AnalyticsController.Instance.LogEvent("TopBarAction", "Action", "OpenRubiesShop", true);
        MainUIController.Instance.OpenScreen(GameScreen.Shop);
        GuiIabShop.Instance.OpenShop(Enums.IabShopType.Currency, Enums.InappShopFilter.InappRubies);
    }

    public void OpenPotionShop()
    {
        AnalyticsController.Instance.LogEvent("TopBarAction", "Action", "OpenPotionShop", true);
        MainUIController.Instance.OpenScreen(GameScreen.Shop);
        GuiIabShop.Instance.OpenShop(Enums.IabShopType.Buffs, Enums.InappShopFilter.All);
    }

    public void OpenBuffOverview()
    {
        AnalyticsController.Instance.LogEvent("TopBarAction", "Action", "OpenBuffOverview", true);
        UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.BuffOverview);
    }
}
