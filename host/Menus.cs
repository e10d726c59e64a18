using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The menus' list-item prefabs and what the menu fields get beyond the plain rules.
/// </summary>
public static partial class Game
{
    static partial void MenuTable()
    {
        Dictionary<string, Action<GameObject>> p = Builder.PrefabBuilders;
        p["FriendRow"] = go => go.AddComponent<FriendsListItem>();
        p["Caption"] = go => go.AddComponent<Caption>();
        p["HeroTile"] = go => go.AddComponent<GuiHeroSelector>();
        p["UpgradeTile"] = go => go.AddComponent<GuiUpgradeSelector>();
        p["InappProduct"] = go => go.AddComponent<GuiInappProduct>();
        p["FilterButton"] = go =>
        {
            go.AddComponent<GuiShopFilterButton>();
            go.AddComponent<GuiShopCategoryFilterButton>();
        };
        p["StatsEntry"] = go => go.AddComponent<GuiPlayerStatsEntry>();

        Dictionary<string, object> t = Builder.Table;
        // List-item prefabs
        t["GuiFriendPanel.FriendPref"] = "FriendRow";
        t["GuiLobbyMenu.FriendPref"] = "FriendRow";
        t["GuiTavernMenu.FriendsListItem"] = "FriendRow";
        t["GuiFriendPanel.CaptionPref"] = "Caption";
        t["GuiLobbyMenu.CaptionPref"] = "Caption";
        t["GuiHeroMenu.heroPrefab"] = "HeroTile";
        t["GuiForgeMenu.upgradeSelectorPrefab"] = "UpgradeTile";
        t["GuiIabShop.InappProductPrefab"] = "InappProduct";
        t["GuiShopCurrencyMenu.InappProductPrefab"] = "InappProduct";
        t["GuiIabShop.FilterButtonPrefab"] = "FilterButton";
        t["GuiPlayerStatsList.PlayerStatEntryPrefab"] = "StatsEntry";
        // Art and slots the menus index: three heroes, two passive and one active skill a hero,
        // three legion slots.
        t["GuiBackground.SpritesHeroBackground"] = 3;
        t["GuiBackground.SpritesSoldierBackground"] = 3;
        t["GuiBackground.HeroBackgroundFx"] = 3;
        t["GuiHeroMenu.passiveHeroSkillSelectors"] = 2;
        t["GuiHeroMenu.activeHeroSkillSelectors"] = 1;
        t["GuiLobbyMenu.LobbySpawnItems"] = 3;
        t["GuiLobbyMenu.goOfflineMode"] = 1;
        // The buff overview's two slots, one a buff.
        t["SetBuffOverview.BuffOne"] = typeof(SetActiveBuff);
        t["SetBuffOverview.BuffTwo"] = typeof(SetActiveBuff);
        // The forge's detail panel, which the forge tutorial lifts above its overlay.
        t["TutorialForge.PanelSelectedUpgrade"] = typeof(GuiUpgradeDetails);
        Builder.Shown.Add("TutorialForge.PanelSelectedUpgrade");
        // The network simulation's sliders: milliseconds of lag and jitter, a loss percentage, a
        // package count.
        t["NetworkSimUI.SliderLag"] = WholeSlider("SliderLag", 500);
        t["NetworkSimUI.SliderJit"] = WholeSlider("SliderJit", 100);
        t["NetworkSimUI.SliderLoss"] = WholeSlider("SliderLoss", 100);
        t["NetworkSimUI.DummyPackageCountSlider"] = WholeSlider("DummyPackageCountSlider", 100);
    }

    /// <summary>
    /// A slider of whole numbers from 0 to max.
    /// </summary>
    static Func<Component, object> WholeSlider(string name, float max)
    {
        return owner =>
        {
            Slider slider = Builder.Make(name, owner.transform, typeof(Slider)).GetComponent<Slider>();
            slider.wholeNumbers = true;
            slider.maxValue = max;
            return slider;
        };
    }
}
