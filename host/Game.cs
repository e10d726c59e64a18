/*
 * Starts the game and builds its two kinds of scene in code. Start registers the backend handler,
 * collects every table part into Builder.Table and Builder.PrefabBuilders, registers a builder for
 * each scene, builds every prefab template and loads the start scene. Each scene builder makes its
 * root objects through Builder.Make, adds table entries that point at objects it has just made,
 * then calls Builder.FillScene, which fills the fields of every root made since the last fill. In
 * the start scene, the steps that need filled fields (buff slots, the audio mixer and the
 * balancing data) come after that call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Services.Backend;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// The game's scenes and prefabs as tables of objects and components, and what their fields get.
/// </summary>
public static partial class Game
{
    public static readonly Assembly Assembly = typeof(MainUIController).Assembly;

    public const string StartScene = "Start";
    /// <summary>
    /// The first entry is the match scene; BuildBattle turns bot spawning on only for it.
    /// </summary>
    public static readonly string[] BattleScenes = { "SwarmPrototype_scene", "Tutorial", "Tutorial_02" };

    /// <summary>
    /// The game type of that name.
    /// </summary>
    public static Type Type(string name)
    {
        // Looks up the full name in the game assembly first, then falls back to the first type in
        // MonoBehaviour's assembly whose simple name matches; if neither finds one, it throws.
        Type type = Assembly.GetType(name) ?? typeof(MonoBehaviour).Assembly.GetTypes().FirstOrDefault(t => t.Name == name);
        if (type == null)
        {
            throw new ArgumentException("no type " + name);
        }
        return type;
    }

    /// <summary>
    /// Registers the backend, the scenes and the prefabs, then loads the start scene.
    /// </summary>
    public static void Start()
    {
        // The backend handler goes in first, so web requests made while scenes are built, such as
        // the balancing request in BuildStart, already have it.
        WWW.RegisterHandler(new GameBackend(PlayerPrefs.FilePath + ".backend.json").Handle);
        // Table must run before the prefab loop below, since it fills PrefabBuilders, and before
        // any scene is built, since FillScene reads its entries.
        Table();
        SceneManager.RegisterScene(StartScene, BuildStart);
        foreach (string battle in BattleScenes)
        {
            // All three battle scenes share BuildBattle, which tells them apart by the active
            // scene's name.
            SceneManager.RegisterScene(battle, BuildBattle);
        }
        SceneManager.RegisterScene("Empty", () => { });
        foreach (string prefab in Builder.PrefabBuilders.Keys.ToList())
        {
            // Asks for every registered prefab once, so each template exists and is registered
            // with Resources before the start scene loads; later requests for a name return the
            // same cached template.
            Builder.Prefab(prefab);
        }
        SceneManager.LoadScene(StartScene);
    }

    /// <summary>
    /// Packs its arguments into an array, so both arms of a conditional and the rows of a jagged
    /// array can be written inline.
    /// </summary>
    static Type[] Types(params Type[] types)
    {
        return types;
    }

    /// <summary>
    /// The start scene: the persistent controllers, the menus and the loading canvas.
    /// </summary>
    static void BuildStart()
    {
        // The root that parents the controllers, the in-match canvas, input and the camera.
        GameObject controllers = Builder.Make("Controllers", null, typeof(DontDestroyOnLoad));
        Type[] order =
        {
            typeof(Balancing), typeof(HeroSkillController), typeof(Player), typeof(GameState), typeof(PlayerStats),
            typeof(LegionController), typeof(MissionController), typeof(BuffController), typeof(UpgradeController),
            typeof(NetworkController), typeof(ServerCommunicationController), typeof(IABController), typeof(FacebookController),
            typeof(FriendsController), typeof(AnalyticsController), typeof(AppPackageController), typeof(LocalNotificationController),
            typeof(RemoteNotificationController), typeof(OptionController), typeof(TimeController), typeof(TutorialController),
            typeof(AudioController), typeof(AudioEventHandler), typeof(ExitController), typeof(PerformanceMonitorController),
            typeof(SaveController), typeof(EventSystem),
        };
        // Each controller becomes its own child named after its type, in the order listed;
        // NetworkController gets a PhotonView first, which Builder.Make numbers as a scene view.
        foreach (Type type in order)
        {
            Builder.Make(type.Name, controllers.transform, type == typeof(NetworkController) ? Types(typeof(PhotonView), type) : Types(type));
        }
        Builder.Make("AnalyticsController", controllers.transform, typeof(AdjustIoController));
        GameObject menu = Builder.Make("MainCanvas", null, typeof(Canvas), typeof(GraphicRaycaster), typeof(MainUIController));
        foreach (Type type in new[] { typeof(UIFeedbackController), typeof(TutorialUIDialog), typeof(SetLegionsUI), typeof(SetXPText),
            typeof(SetFacebookConnect), typeof(GUILegionInfo), typeof(PlayTest), typeof(NetworkStats), typeof(NetworkSimUI) })
        {
            Builder.Make(type.Name, menu.transform, type);
        }
        // The screens with the views they hold: the menu tutorial's overlays, so each sets itself up
        // for the current step as its screen opens, and the main screen's friend panel.
        Type[][] screens =
        {
            Types(typeof(GuiTopBar), typeof(TutorialBarTop)), Types(typeof(GuiMainscreen), typeof(TutorialMainMenu), typeof(GuiFriendPanel)),
            Types(typeof(GuiLobbyMenu), typeof(TutorialLobby)), Types(typeof(GuiHeroMenu), typeof(TutorialHero)),
            Types(typeof(GuiForgeMenu), typeof(TutorialForge)),
        };
        string[] screenFields = { "PanelBarTop", "PanelMainScreen", "PanelLobbyScreen", "PanelHeroScreen", "PanelForgeScreen" };
        // screens and screenFields pair by index: row i's first type goes on the object named
        // screenFields[i], e.g. PanelHeroScreen carries GuiHeroMenu, with TutorialHero as a child
        // view.
        for (int i = 0; i < screens.Length; i++)
        {
            GameObject screen = Builder.Make(screenFields[i], menu.transform, screens[i][0]);
            foreach (Type view in screens[i].Skip(1))
            {
                Builder.Make(view.Name, screen.transform, typeof(RectTransform), view);
            }
            // The table entry is the screen object itself, so MainUIController's field gets this
            // object rather than a new child; it has to be set before FillScene reads the table.
            Builder.Table["MainUIController." + screenFields[i]] = screen;
            // Builder hides only children it makes from a type entry, so a screen given as an
            // object is hidden here; Fill still reaches components on inactive objects.
            screen.SetActive(false);
        }
        Builder.Make("Blur", menu.transform, typeof(BlurOptimized), typeof(BlurController));
        Builder.Make("LogoAnimationCanvas", null, typeof(Canvas), typeof(LogoAnimationCanvas));
        // The in-match interface is kept across scenes: a tutorial room opens it before its scene
        // has loaded.
        GameObject canvas = Builder.Make("GameCanvas", controllers.transform, typeof(RectTransform), typeof(Canvas));
        GameObject hud = Builder.Make("GUI", canvas.transform, typeof(GUIController));
        GameObject gameUI = Builder.Make("PanelGameUI", hud.transform, typeof(GuiGame));
        // As with the menu screens, these GUIController fields get the objects made here, and each
        // is hidden by hand once its children are in place.
        Builder.Table["GUIController.PanelGameUI"] = gameUI;
        foreach (Type type in new[] { typeof(GuiAnnouncer), typeof(UIBuffFeedback), typeof(UIDamageFeedback),
            typeof(UIBuffCollectFeedback), typeof(XpWidget), typeof(PointsWidget), typeof(TutorialGameUI), typeof(ShowHideVignetteHideInTrees) })
        {
            Builder.Make(type.Name, gameUI.transform, type);
        }
        gameUI.SetActive(false);
        // The results screen shows the round's mission (which pays it), the final standings the
        // screen after it.
        GameObject result = Builder.Make("panelResult", hud.transform, typeof(GuiGameResult));
        Builder.Table["GUIController.panelResult"] = result;
        // Set before FillScene, whose fill skips a field that has no table entry and already holds
        // a value; a bool field always counts as holding one.
        Builder.Set(Builder.Make("PanelMission", result.transform, typeof(GuiMission)).GetComponent<GuiMission>(), "isResultScreen", true);
        result.SetActive(false);
        GameObject standings = Builder.Make("panelLeaderboardResult", hud.transform, typeof(GuiLeaderboardResult));
        Builder.Table["GUIController.panelLeaderboardResult"] = standings;
        // With isFinalResult true, the signText entry in BattleTable returns nothing, so this
        // leaderboard gets no sign button.
        Builder.Set(Builder.Make("Leaderboard", standings.transform, typeof(LeaderboardUI)).GetComponent<LeaderboardUI>(), "isFinalResult", true);
        standings.SetActive(false);
        // Input too: a tutorial room tells it the room is open (taps allowed) before its scene loads.
        Builder.Make("InputController", controllers.transform, typeof(TapRecognizer), typeof(PinchRecognizer), typeof(LongPressRecognizer), typeof(InputController));
        GameObject camera = Builder.Make("Main Camera", controllers.transform, typeof(Camera), typeof(CameraController));
        camera.tag = "MainCamera";
        // Fills Controllers, MainCanvas and LogoAnimationCanvas, the roots made since the last
        // fill, together with everything beneath them.
        Builder.FillScene();
        // The buff bar's slots wait hidden until a power-up's buff takes one.
        foreach (UIActiveBuff slot in gameUI.GetComponentsInChildren<UIActiveBuff>(true))
        {
            slot.gameObject.SetActive(false);
        }
        // Mixer reads the controller's audio source fields, so FillScene must have given them
        // objects first.
        Mixer(controllers.GetComponentInChildren<AudioController>());
        // The scene's balancing values are the data the backend serves.
        WWW balancing = new WWW("https://data.example/cp/balancing.json");
        // The response text is read right after the request is created, then passed through the
        // response parser to Balancing.
        controllers.GetComponentInChildren<Balancing>().ParseJSON(ServerResponsePaser.ParseServerResponse(balancing.text).JsonData);
    }

    /// <summary>
    /// The audio mixer asset: one group a channel, each with the exposed volume the game mutes it
    /// by, and the audio sources routed to them.
    /// </summary>
    static void Mixer(AudioController audio)
    {
        UnityEngine.Audio.AudioMixer mixer = new UnityEngine.Audio.AudioMixer();
        Builder.Set(audio, "mainMixer", mixer);
        // Each row names the group field, the exposed volume parameter, then the source fields
        // routed there: music has two sources, effects and interface one each.
        string[][] channels =
        {
            new[] { "musicAudioGroup", "VolumeMusic", "musicMainAudioSource", "musicBattleAudioSource" },
            new[] { "effectAudioGroup", "VolumeEffects", "soundEffectAudioSource" },
            new[] { "uiAudioGroup", "VolumeUi", "uiEffectAudioSource" },
        };
        // The music sources hold their tracks and loop; the main theme plays from the start.
        AudioSource main = (AudioSource)Builder.Get(audio, "musicMainAudioSource");
        AudioSource battle = (AudioSource)Builder.Get(audio, "musicBattleAudioSource");
        main.clip = Resources.Load<AudioClip>("Music/MainTheme");
        battle.clip = Resources.Load<AudioClip>("Music/BattleTheme01");
        main.loop = battle.loop = true;
        battle.playOnAwake = false;
        foreach (string[] channel in channels)
        {
            UnityEngine.Audio.AudioMixerGroup group = new UnityEngine.Audio.AudioMixerGroup(mixer, channel[0], channel[1]);
            Builder.Set(audio, channel[0], group);
            // Skip(2) leaves only the source names, e.g. musicMainAudioSource and
            // musicBattleAudioSource for the music row.
            foreach (string source in channel.Skip(2))
            {
                ((AudioSource)Builder.Get(audio, source)).outputAudioMixerGroup = group;
            }
        }
    }

    /// <summary>
    /// The battlefield with its controllers, objectives and in-match interface.
    /// </summary>
    static void BuildBattle()
    {
        // The ground's box is centred at y = -1 with a height of 2, so its top face lies at y = 0,
        // the height of the spawn points below; 1000 across covers their ring of radius 110.
        GameObject ground = Builder.Make("Ground", null, typeof(BoxCollider));
        ground.layer = LayerMask.NameToLayer("Ground");
        ground.transform.position = new Vector3(0f, -1f, 0f);
        ground.GetComponent<BoxCollider>().size = new Vector3(1000f, 2f, 1000f);
        Builder.Make("Environment", null, typeof(EnvironmentController));
        Builder.Make("GameController", null, typeof(PhotonView), typeof(GameController));
        Builder.Make("LeaderboardController", null, typeof(PhotonView), typeof(LeaderboardController));
        Builder.Make("UnitCreator", null, typeof(PhotonView), typeof(UnitCreator));
        foreach (Type type in new[] { typeof(SwarmsController), typeof(BoidPool), typeof(BattlefieldInfo), typeof(FXPool), typeof(SwarmIndicatorController), typeof(PowerUpController) })
        {
            Builder.Make(type.Name, null, type);
        }
        GameObject spawn = Builder.Make("SwarmSpawnController", null, typeof(SwarmSpawnController));
        // The match scene fills its room with bots; the tutorial makes its own.
        spawn.GetComponent<SwarmSpawnController>().SpawnBots = SceneManager.GetActiveScene().name == BattleScenes[0];
        // Eight points spaced 45 degrees apart on a circle of radius 110: i = 0 sits at (110, 0,
        // 0), i = 2 at about (0, 0, 110).
        for (int i = 0; i < 8; i++)
        {
            GameObject point = Builder.Make("SpawnPoint" + i, spawn.transform, typeof(SpriteRenderer), typeof(SwarmSpawnPoint));
            point.tag = "SpawnPoint";
            float angle = i * Mathf.PI / 4f;
            point.transform.position = new Vector3(110f * Mathf.Cos(angle), 0f, 110f * Mathf.Sin(angle));
        }
        // Objectives are made before FillScene, so roots made there through Builder.Make are
        // filled with the rest of the scene.
        BuildObjectives();
        Builder.FillScene();
    }

    static partial void MenuTable();

    static partial void BattleTable();

    static partial void ObjectivesTable();

    static partial void TutorialTable();

    /// <summary>
    /// The map's objectives: conquer objects, trees, power-up spawn points, borders.
    /// </summary>
    static partial void BuildObjectives();

    /// <summary>
    /// What the scenes and prefabs give the fields that the plain rules don't cover.
    /// </summary>
    static void Table()
    {
        MenuTable();
        BattleTable();
        ObjectivesTable();
        TutorialTable();
        // A swarm's energy feedback sits in the swarm's own interface.
        Builder.PrefabBuilders["Swarm"] += go => Builder.Make("EnergyFeedback", go.transform, typeof(UISwarmEnergyFeedback));
        Dictionary<string, object> t = Builder.Table;
        // Data
        t["Player.jsonNation"] = "Nations";
        t["HeroSkillController.jsonHeroSkills"] = "HeroSkills";
        t["MissionController.MissionTextAsset"] = "Missions";
        t["MissionController.TutorialMissionTextAsset"] = "TutorialMissions";
        t["BuffController.Buffs"] = "Buffs";
        t["TutorialUIDialog.dialog"] = typeof(Animator);
        // Makes four elements named buffPool0 to buffPool3; component elements each get a new
        // child of their own.
        t["UIBuffFeedback.buffPool"] = 4;
        // A name without a leading [ or { is loaded as a Resources text file, then read into the
        // field's type, with enum values written as names.
        t["IABController.DefaultIABItems"] = new Json("IabItems");
        t["AudioController.soundEffectGroups"] = new Json("Sounds");
        // This inline JSON starts with [, so it is used as it stands: one object per shop, each
        // listing its categories and filters by enum name.
        t["GuiIabShop.IabShops"] = new Json(@"[
            {""ShopType"": ""Currency"", ""ListedIabCategories"": [""Special"", ""Goldpack"", ""Rubypack""], ""Filter"": [""All"", ""InappSpecials"", ""InappGold"", ""InappRubies""]},
            {""ShopType"": ""Legions"", ""ListedIabCategories"": [""Legions"", ""LegionLimit""], ""Filter"": [""InappLegions""]},
            {""ShopType"": ""Buffs"", ""ListedIabCategories"": [""BuffXp"", ""BuffGold"", ""BuffAttack"", ""BuffDefense"", ""BuffSpeed"", ""BuffEnergy"", ""InappBuff""],
             ""Filter"": [""All"", ""BuffXp"", ""BuffGold"", ""BuffAttack"", ""BuffDefense"", ""BuffSpeed"", ""BuffEnergy""]},
            {""ShopType"": ""Packages"", ""ListedIabCategories"": [""Pack"", ""Heroes""], ""Filter"": [""All"", ""InappHeroes""]}]");
        // Menu panels and their scripts
        t["MainUIController.Background"] = typeof(GuiBackground);
        t["MainUIController.PanelTavernScreen"] = typeof(GuiTavernMenu);
        t["MainUIController.PanelShopScreen"] = typeof(GuiIabShop);
        t["MainUIController.PanelShopMenuScreen"] = typeof(GuiShopMenu);
        t["MainUIController.PanelOptionScreen"] = typeof(GuiOptionMenu);
        // Pop-ups
        t["UIFeedbackController.CreateOwnRoom"] = typeof(UICreateOwnRoom);
        t["UIFeedbackController.ExitScreen"] = typeof(UIExitGame);
        t["UIFeedbackController.PlayerName"] = typeof(GuiPlayerName);
        t["UIFeedbackController.IABPackageInfo"] = typeof(UIInappPackageInfo);
        t["UIFeedbackController.NotEnoughCurrency"] = typeof(UINotEnoughCurrency);
        t["UIFeedbackController.NotInternetConnection"] = typeof(UINoInternetConnection);
        t["UIFeedbackController.FacebookConnect"] = typeof(UIFacebookConnect);
        t["UIFeedbackController.FacebookInvite"] = typeof(UIFacebookInvite);
        t["UIFeedbackController.BuffOverview"] = typeof(SetBuffOverview);
        t["UIFeedbackController.ShopBought"] = typeof(UIShopBoughtFeedback);
        t["UIFeedbackController.ShopRestore"] = typeof(UIShopRestoreFeedback);
        t["UIFeedbackController.OverrideSave"] = typeof(UIOverrideSaveFeedback);
        foreach (string popup in new[] { "SwitchHost", "ShopError" })
        {
            t["UIFeedbackController." + popup] = typeof(RectTransform);
        }
        // In-match panels
        t["GUIController.PanelMatchStart"] = typeof(GuiMatchStart);
        t["GUIController.PanelLeaveGame"] = typeof(GuiLeaveGame);
        t["GUIController.panelRespawn"] = typeof(GuiGameRespawn);
        t["GUIController.panelKilledBy"] = typeof(SetKilledByName);
        t["GUIController.panelLevelUpHero"] = typeof(UILevelUpHero);
        t["GUIController.panelLevelUpNation"] = typeof(UILevelUpNation);
        t["GUIController.panelHint"] = typeof(GUIHintPanel);
        t["GUIController.panelChooseLegionToContinue"] = typeof(GuiGameDefeatedPanel);
        t["GUIController.panelLostConnection"] = typeof(GuiLostConnection);
        t["GUIController.panelDeathVignette"] = typeof(ShowDeathVignette);
        t["GUIController.PanelMission"] = typeof(GuiMission);
        t["GUIController.PanelLeaderboard"] = typeof(LeaderboardUI);
    }
}
