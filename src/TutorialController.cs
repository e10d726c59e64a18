/*
 * Runs a scripted tutorial as a state machine keyed on CurrentTutorialStep, moved forward by
 * events raised elsewhere: dialog closings, mission completions, screen changes, upgrades, hero
 * switches and the end of a match countdown. Steps 0 and 2 run inside an offline match. There,
 * closing one dialog usually opens the next one or generates a tutorial mission, and completing
 * that mission opens the next dialog. The other steps run on the menu screens, where
 * CurrentDialogIndex, the last closed dialog, keeps screen handlers from repeating a finished
 * dialog. Balancing limits changed for the match steps are kept in fields and written back when
 * each match step ends, and the step is persisted through PlayerPrefs and JSON.
 */
using UnityEngine;
using System.Collections;
using System;
using Random = UnityEngine.Random;

public class TutorialController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake to the most recently awakened instance; the handlers here and the other
    /// tutorial components reach the controller through it.
    /// </summary>
    public static TutorialController Instance;

    public delegate void OnCurrentTutorialStepChangedHandler(int currentTutorialStep);
    /// <summary>
    /// Raised by the CurrentTutorialStep setter only when the value actually changes; LoadValues
    /// writes the backing field directly and raises nothing.
    /// </summary>
    public static event OnCurrentTutorialStepChangedHandler OnCurrentTutorialStepChanged;

    /// <summary>
    /// Reset to true by LoadValues, recomputed by StartInGameTutorial, and set to true again when
    /// dialogs 6 and 21 close and the split button is switched on.
    /// </summary>
    public bool IsShowSplitButton;
    /// <summary>
    /// Indicator distance saved when dialog 4 or 18 closes, before it is multiplied by four, and
    /// written back when dialog 13 closes or mission 11 completes.
    /// </summary>
    private float maxIndiciatorDisplayDistancePreTutorial;
    /// <summary>
    /// MaxBoidAmount saved when dialog 1 or 18 closes, before it is lowered, and written back at
    /// the same points as the indicator distance.
    /// </summary>
    private int maxBoidCountPreTutorial;
    /// <summary>
    /// Holds the range-attack coroutine so that mission 7 and OnSaveGameLoaded can stop it; it is
    /// replaced each time dialog 9 or 11 closes.
    /// </summary>
    private IEnumerator startRangeAttacksAroundPlayerTask;
    /// <summary>
    /// Energy after dialog 7, None after dialog 8, Attack after dialog 21.
    /// </summary>
    private Enums.HintType currentHint;
    /// <summary>
    /// Set only by OnSaveGameLoaded; until then IsInTutorial and OnMatchCountdownEnded reload the
    /// step from PlayerPrefs each time they run.
    /// </summary>
    private bool isSaveLoaded;
    /// <summary>
    /// Read when mission 9 completes to choose dialog 19 over dialog 190; nothing in this class
    /// sets it.
    /// </summary>
    public bool HasHitHurnir;

    private int currentTutorialStep;
    public int CurrentTutorialStep
    {
        get
        {
            return currentTutorialStep;
        }
        set
        {
            // Assigning the current value is a no-op, so listeners see each change exactly once.
            if (currentTutorialStep == value)
            {
                return;
            }
            currentTutorialStep = value;
            if (OnCurrentTutorialStepChanged != null)
            {
                OnCurrentTutorialStepChanged(currentTutorialStep);
            }
        }
    }

    /// <summary>
    /// The in-match values of CurrentTutorialStep.
    /// </summary>
    public static class TutorialStep
    {
        public const int Intro = 0;
        public const int Split = 2;
    }

    /// <summary>
    /// Returns the index of the last closed tutorial dialog
    /// </summary>
    public int CurrentDialogIndex
    {
        get;
        private set;
    }

    /// <summary>
    /// True for steps 0 through 5; closing dialog 32 sets step 6, which ends the tutorial. Until
    /// the save has loaded, each read reloads the step from PlayerPrefs with a default of 0, so a
    /// player with no stored step counts as in the tutorial.
    /// </summary>
    public bool IsInTutorial
    {
        get
        {
            if (!isSaveLoaded)
            {
                LoadValues();
            }
            return CurrentTutorialStep <= 5;
        }
    }

    /// <summary>
    /// Writes the step to PlayerPrefs, which LoadValues reads when it gets no JSON, and also into
    /// the returned JSON object under the same key.
    /// </summary>
    public JSONObject SaveValues()
    {
        JSONObject json = new JSONObject();

        PlayerPrefs.SetInt("TutorialStep", CurrentTutorialStep);
        json.AddField("TutorialStep", CurrentTutorialStep);

        return json;
    }
    /// <summary>
    /// Restores the step from the given JSON or, when it is null, from PlayerPrefs with 0 as the
    /// default. It writes the backing field directly, so OnCurrentTutorialStepChanged is not
    /// raised, and it does not set isSaveLoaded.
    /// </summary>
    public void LoadValues(JSONObject jsonTut = null)
    {
        IsShowSplitButton = true;

        if (jsonTut == null)
        {
            currentTutorialStep = PlayerPrefs.GetInt("TutorialStep", 0);
        }
        else
        {
            int tutorialStep;
            jsonTut.GetField(out tutorialStep, "TutorialStep");
            currentTutorialStep = tutorialStep;
        }
    }

    public void StartInGameTutorial()
    {
        // Parsed as (step != 0 && step != 2) || step > 4. This gives false for the match steps 0
        // and 2, and true for 1, 3, 4, 5 and above; in the match, dialogs 6 and 21 switch the
        // split button on later.
        IsShowSplitButton = CurrentTutorialStep != 0 && CurrentTutorialStep != 2 || CurrentTutorialStep > 4;
        NetworkController.Instance.SwitchToOfflineMode();
        // The room is created in offline mode and is given the step number; the match continues in
        // OnMatchCountdownEnded.
        NetworkController.Instance.CreateTutorialRoom(CurrentTutorialStep);
        MainUIController.Instance.OpenScreen(GameScreen.Loading);
    }

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Each handler subscribed here is removed again in OnDisable, so a disabled controller reacts
    /// to none of these events.
    /// </summary>
    void OnEnable()
    {
        SaveController.OnSaveGameLoaded += OnSaveGameLoaded;
        LogoAnimationCanvas.OnMatchCountdownEnded += OnMatchCountdownEnded;
        TutorialUIDialog.OnTutorialDialogClosed += OnTutorialDialogClosed;
        MissionController.OnMissionComplete += OnMissionComplete;
        MainUIController.OnGameScreenChanged += OnGameScreenChanged;
        UpgradeController.OnUpgradeStarted += OnUpgradeStarted;
        UpgradeController.OnUpgradeFinished += OnUpgradeFinished;
        GuiHeroMenu.OnHeroSwitched += OnHeroSwitched;
        UIFeedbackController.OnFeedbackScreenChanged += OnFeedbackScreenChanged;
    }

    void OnDisable()
    {
        SaveController.OnSaveGameLoaded -= OnSaveGameLoaded;
        LogoAnimationCanvas.OnMatchCountdownEnded -= OnMatchCountdownEnded;
        TutorialUIDialog.OnTutorialDialogClosed -= OnTutorialDialogClosed;
        MissionController.OnMissionComplete -= OnMissionComplete;
        MainUIController.OnGameScreenChanged -= OnGameScreenChanged;
        UpgradeController.OnUpgradeStarted -= OnUpgradeStarted;
        UpgradeController.OnUpgradeFinished -= OnUpgradeFinished;
        GuiHeroMenu.OnHeroSwitched -= OnHeroSwitched;
        UIFeedbackController.OnFeedbackScreenChanged -= OnFeedbackScreenChanged;
    }

    /// <summary>
    /// Closing dialog 270 opens the player name feedback screen. When that screen closes (None)
    /// while 270 is still the last closed dialog, dialog 271 continues the chain.
    /// </summary>
    void OnFeedbackScreenChanged(FeedbackScreen feedbackScreen)
    {
        if (CurrentDialogIndex == 270)
        {
            if (feedbackScreen == FeedbackScreen.None)
            {
                TutorialUIDialog.Instance.ShowDialog(271, Enums.TutorialCharacter.Nurgrim);
            }
        }
    }

    /// <summary>
    /// Switching hero during step 3 shows dialog 27 and moves to step 4; later switches do nothing
    /// here.
    /// </summary>
    void OnHeroSwitched(Hero hero)
    {
        if (CurrentTutorialStep == 3)
        {
            TutorialUIDialog.Instance.ShowDialog(27, Enums.TutorialCharacter.Nurgrim);
            CurrentTutorialStep = 4;
        }
    }

    /// <summary>
    /// During step 1 the start of an upgrade shows dialog 16.
    /// </summary>
    void OnUpgradeStarted(int nationID, int upgradeID)
    {
        if (CurrentTutorialStep == 1)
        {
            TutorialUIDialog.Instance.ShowDialog(16, Enums.TutorialCharacter.SoldierNeutral);
        }
    }

    /// <summary>
    /// During step 1 a finished upgrade shows dialog 17; once 17 has been closed,
    /// OnGameScreenChanged stops showing dialog 14.
    /// </summary>
    void OnUpgradeFinished(int nationID, int upgradeID)
    {
        if (CurrentTutorialStep == 1)
        {
            TutorialUIDialog.Instance.ShowDialog(17, Enums.TutorialCharacter.SoldierHappy);
        }
    }

    void OnGameScreenChanged(GameScreen gameScreen)
    {
        // The menu steps' dialogs open on the main screen (coming back from a match, the forge or
        // the hero screen) as well as in the lobby.
        if (gameScreen == GameScreen.Lobby || gameScreen == GameScreen.MainScreen)
        {
            // Dialog 14 is shown on each visit to the lobby or main screen during step 1, as long
            // as dialog 17 is not the last closed dialog. Gold is topped up to exactly 500: with
            // 320 gold AddGold(180) is called, and with 600 nothing is added.
            if (CurrentTutorialStep == 1 && CurrentDialogIndex != 17)
            {
                if (Player.Instance.CurrentNation.Gold < 500)
                {
                    Player.Instance.CurrentNation.AddGold(500 - Player.Instance.CurrentNation.Gold);
                }
                TutorialUIDialog.Instance.ShowDialog(14);
            }
            // Same pattern for step 3, with a floor of 700 gold and dialog 28 as the stop marker.
            if (CurrentTutorialStep == 3 && CurrentDialogIndex != 28)
            {
                if (Player.Instance.CurrentNation.Gold < 700)
                {
                    Player.Instance.CurrentNation.AddGold(700 - Player.Instance.CurrentNation.Gold);
                }
                TutorialUIDialog.Instance.ShowDialog(25, Enums.TutorialCharacter.SoldierHappy);
            }
            // Steps 4 and 5 show their dialog on every visit to these screens; closing dialog 30
            // or 32 moves the step on, so the dialog stops appearing.
            if (CurrentTutorialStep == 4)
            {
                TutorialUIDialog.Instance.ShowDialog(29);
            }
            if (CurrentTutorialStep == 5)
            {
                TutorialUIDialog.Instance.ShowDialog(31);
            }
        }
        // Entering the forge during step 1 shows dialog 15; TutorialForge reacts to its closing by
        // pointing at an upgrade.
        if (gameScreen == GameScreen.Forge)
        {
            if (CurrentTutorialStep == 1)
            {
                TutorialUIDialog.Instance.ShowDialog(15);
            }
        }
    }

    void OnMissionComplete(bool wasDailyMission, Mission mission)
    {
        StartCoroutine(OnMissionCompleteTask(mission));
    }

    /// <summary>
    /// Waits 0 s after mission 8, 1 s after mission 9 and 3 s after every other mission, then acts
    /// on the mission ID. Each in-match mission either generates the next tutorial mission or opens
    /// a dialog whose closing does; mission 11 ends the second match step.
    /// </summary>
    IEnumerator OnMissionCompleteTask(Mission mission)
    {
        if (mission.MissionID == "8")
        {
            yield return new WaitForSeconds(0f);
        }
        else if (mission.MissionID == "9")
        {
            yield return new WaitForSeconds(1f);
        }
        else
        {
            yield return new WaitForSeconds(3f);
        }

        switch (mission.MissionID)
        {
            case "1":   //move target
                MissionController.Instance.GenerateTutorialMission(2);  //share troops
                break;

            case "2":   //share troops
                TutorialUIDialog.Instance.ShowDialog(3, Enums.TutorialCharacter.SoldierHappy);
                break;

            case "3":   //spawn at friend
                KillBots();
                TutorialUIDialog.Instance.ShowDialog(5);
                break;

            case "4":   //split
                MissionController.Instance.GenerateTutorialMission(5);  //collect points
                // Bots for the collect points mission are created here with size
                // MaxCollectableBoids[0], and KillBots removes them when mission 5 completes.
                UnitCreator.Instance.CreateBots(3, Balancing.Instance.MaxCollectableBoids[0]);
                break;

            case "5":   //collect points
                KillBots();
                TutorialUIDialog.Instance.ShowDialog(7);
                // The energy target is cleared here and again when dialog 7 closes.
                SwarmGroupController.Instance.TargetSwarmEnergy = 0;
                break;

            case "6":   //spawn at farm
                TutorialUIDialog.Instance.ShowDialog(8);
                break;

            case "7":   //spawn at camp
                // Stops the looped range attacks started when dialog 11 closed; the field must
                // still hold that coroutine.
                StopCoroutine(startRangeAttacksAroundPlayerTask);
                StartCoroutine(ShowDialog(12, 2, Enums.TutorialCharacter.SoldierHappy));
                break;

            case "8":   //hide in tree
                MissionController.Instance.GenerateTutorialMission(9);  //first attack
                GUIController.Instance.ShowGameUI(true);

                // The camera follows the first locally owned group that is not the player's, the
                // same test KillBots uses to recognise bots.
                for (int i = 0; i < SwarmsController.Instance.GetAllSwarmGroups().Count; i++)
                {
                    SwarmGroupController _swarmGroup = SwarmsController.Instance.GetAllSwarmGroups()[i];
                    if (_swarmGroup.photonView.isMine && !_swarmGroup.IsPlayerGroup())
                    {
                        CameraController.Instance.OverrideFollowSwarm(_swarmGroup);
                        break;
                    }
                }
                break;

            case "9":   //first attack
                // Timing after mission 9: a 1 s wait, then 2 s. The dialog coroutine then waits 3
                // s while this one waits 2 s, so the camera returns to the player about 5 s after
                // completion and dialog 19 or 190 appears at about 6 s.
                yield return new WaitForSeconds(2.0f);
                if (HasHitHurnir == true)
                {
                    StartCoroutine(ShowDialog(19, 3, Enums.TutorialCharacter.SoldierHappy));
                }
                else
                {
                    StartCoroutine(ShowDialog(190, 3, Enums.TutorialCharacter.SoldierWorried));
                }
                yield return new WaitForSeconds(2.0f);
                CameraController.Instance.OverrideFollowSwarm(null);
                GUIController.Instance.ShowGameUI(true);
                break;

            case "10":  //kill bots
                KillBots();
                TutorialUIDialog.Instance.ShowDialog(22, Enums.TutorialCharacter.HunirBeaten);
                break;

            case "11":  //move to forest
                TutorialUIDialog.Instance.HideDialog();
                LeaderboardController.Instance.TimeIsUp();
                // Ends the second match: the leaderboard timer is ended, step 3 starts the menu
                // part, and the Balancing values saved when dialog 18 closed are restored.
                CurrentTutorialStep = 3;
                Balancing.Instance.MaxIndiciatorDisplayDistance = maxIndiciatorDisplayDistancePreTutorial;
                Balancing.Instance.MaxBoidAmount = maxBoidCountPreTutorial;
                break;
        }
    }

    /// <summary>
    /// Records the closed dialog first, so the screen and feedback handlers see it, then moves the
    /// chain on. Most cases either show the next dialog, or hide the dialog box and generate a
    /// tutorial mission whose completion OnMissionCompleteTask handles.
    /// </summary>
    void OnTutorialDialogClosed(int dialogIndex)
    {
        CurrentDialogIndex = dialogIndex;
        switch (dialogIndex)
        {
            case 1:
                TutorialUIDialog.Instance.ShowDialog(2);
                maxBoidCountPreTutorial = Balancing.Instance.MaxBoidAmount;
                // Caps the army one below the size at index 4 of MaxCollectableBoids; for example,
                // it is 39 if that entry is 40. The old value comes back when dialog 13 closes.
                Balancing.Instance.MaxBoidAmount = Balancing.Instance.MaxCollectableBoids[4] - 1; 
                break;

            case 2:
                TutorialUIDialog.Instance.HideDialog();
                MissionController.Instance.GenerateTutorialMission(1);  //move troops
                break;

            case 3:
                // Creates a bot and points the camera at it while dialog 4 is shown; closing
                // dialog 4 returns the camera with OverrideFollowSwarm(null).
                UnitCreator.Instance.CreateBots(1, Balancing.Instance.MaxCollectableBoids[0], 0);
                for (int i = 0; i < SwarmsController.Instance.GetAllSwarmGroups().Count; i++)
                {
                    SwarmGroupController _swarmGroup = SwarmsController.Instance.GetAllSwarmGroups()[i];
                    if (_swarmGroup.photonView.isMine && !_swarmGroup.IsPlayerGroup())
                    {
                        CameraController.Instance.OverrideFollowSwarm(_swarmGroup);
                        break;
                    }
                }
                TutorialUIDialog.Instance.ShowDialog(4);
                break;

            case 4:
                CameraController.Instance.OverrideFollowSwarm(null);
                TutorialUIDialog.Instance.HideDialog();
                MissionController.Instance.GenerateTutorialMission(3);  //spawn at friend
                Balancing.Instance.HideIndicatorOfSmallerPlayers = false;
                maxIndiciatorDisplayDistancePreTutorial = Balancing.Instance.MaxIndiciatorDisplayDistance;
                // For the spawn at friend mission, indicators of smaller players are shown and the
                // indicator distance is quadrupled, so 50 becomes 200.
                Balancing.Instance.MaxIndiciatorDisplayDistance = Balancing.Instance.MaxIndiciatorDisplayDistance * 4;
                break;

            case 5:
                TutorialUIDialog.Instance.ShowDialog(6);
                break;

            case 6:
                TutorialUIDialog.Instance.HideDialog();
                MissionController.Instance.GenerateTutorialMission(4);  //split
                IsShowSplitButton = true;
                GuiGame.Instance.SwitchSplitButton(false, 1, true);
                break;

            case 7:
                KillBots();
                TutorialUIDialog.Instance.HideDialog();
                MissionController.Instance.GenerateTutorialMission(6);  //spawn at farm
                SwarmGroupController.Instance.TargetSwarmEnergy = 0;
                // Swarms stay frozen while dialog 8 shows the energy hint; closing dialog 8
                // unfreezes them.
                SwarmsController.Instance.FrezzeSwarms(true);
                currentHint = Enums.HintType.Energy;
                GUIController.Instance.ShowHint();
                break;

            case 8:
                currentHint = Enums.HintType.None;
                SwarmsController.Instance.FrezzeSwarms(false);
                // The bot created here is one below the size at index 3, and each of its swarms
                // has movement disabled, so it stays in place while the camera shows it during
                // dialog 9.
                UnitCreator.Instance.CreateBots(1, Balancing.Instance.MaxCollectableBoids[3] - 1, 100);
                for (int i = 0; i < SwarmsController.Instance.GetAllSwarmGroups().Count; i++)
                {
                    SwarmGroupController _swarmGroup = SwarmsController.Instance.GetAllSwarmGroups()[i];
                    if (_swarmGroup.photonView.isMine && !_swarmGroup.IsPlayerGroup())
                    {
                        foreach (SwarmController swarm in _swarmGroup.GetSwarms())
                        {
                            swarm.CanMoveSwarm = false;
                        }

                        CameraController.Instance.OverrideFollowSwarm(_swarmGroup);
                        break;
                    }
                }
                TutorialUIDialog.Instance.ShowDialog(9, Enums.TutorialCharacter.Hunir);
                break;

            case 9:
                // The bot is destroyed two seconds later through Invoke. Meanwhile the single-pass
                // range attack coroutine fires one attack if the army is not hidden in trees;
                // otherwise it waits one second and ends without attacking.
                Invoke("KillBots", 2);
                CameraController.Instance.OverrideFollowSwarm(null);
                TutorialUIDialog.Instance.HideDialog();
                startRangeAttacksAroundPlayerTask = StartRangeAttacksAroundPlayer(false);
                StartCoroutine(startRangeAttacksAroundPlayerTask);
                StartCoroutine(ShowDialog(10, 5, Enums.TutorialCharacter.SoldierWorried));
                break;

            case 10:
                TutorialUIDialog.Instance.ShowDialog(11, Enums.TutorialCharacter.SoldierWorried);
                break;

            case 11:
                TutorialUIDialog.Instance.HideDialog();
                // This time the attacks loop: one every 8 to 12 s while the army is exposed, with
                // a recheck each second while it is hidden. The loop runs until mission 7
                // completes and stops it.
                startRangeAttacksAroundPlayerTask = StartRangeAttacksAroundPlayer(true);
                StartCoroutine(startRangeAttacksAroundPlayerTask);
                MissionController.Instance.GenerateTutorialMission(7);
                //Work around!
                if (SwarmGroupController.Instance.IsWholeArmyHiddenInTrees())
                {
                    // Reports the hide-in-tree progress at once when the army is already hidden at
                    // the moment mission 7 is generated.
                    MissionController.Instance.CheckMission(MissionType.Hide, MissionTarget.Tree, 1);
                }
                break;

            case 12:
                TutorialUIDialog.Instance.ShowDialog(13);
                break;

            case 13:
                TutorialUIDialog.Instance.HideDialog();
                LeaderboardController.Instance.TimeIsUp();
                // Ends the first match: step 1 starts the forge part, and the Balancing values
                // saved by dialogs 1 and 4 are restored.
                CurrentTutorialStep = 1;
                Balancing.Instance.MaxIndiciatorDisplayDistance = maxIndiciatorDisplayDistancePreTutorial;
                Balancing.Instance.MaxBoidAmount = maxBoidCountPreTutorial;
                break;

            case 14:
                TutorialUIDialog.Instance.HideDialog();
                break;

            case 15:
                TutorialUIDialog.Instance.HideDialog();
                break;

            case 16:
                TutorialUIDialog.Instance.HideDialog();
                break;

            case 17:
                TutorialUIDialog.Instance.HideDialog();
                break;

            case 18:    //spawn bots
                // Start of the second match: saves and changes the same Balancing values as
                // dialogs 1 and 4, this time capping the army below the size at index 5. The
                // swarms stay frozen for the hide-in-tree mission.
                maxIndiciatorDisplayDistancePreTutorial = Balancing.Instance.MaxIndiciatorDisplayDistance;
                Balancing.Instance.MaxIndiciatorDisplayDistance = Balancing.Instance.MaxIndiciatorDisplayDistance * 4;
                maxBoidCountPreTutorial = Balancing.Instance.MaxBoidAmount;
                Balancing.Instance.MaxBoidAmount = Balancing.Instance.MaxCollectableBoids[5] - 1; 
                GUIController.Instance.ShowGameUI(true);
                SwarmsController.Instance.FrezzeSwarms(true);
                TutorialUIDialog.Instance.HideDialog();
                MissionController.Instance.GenerateTutorialMission(8);  //hide in tree
                break;

            case 19:
            // Both outcomes of the first attack lead to dialog 20, with the camera on the bot.
            case 190:   //first hit         
                for (int i = 0; i < SwarmsController.Instance.GetAllSwarmGroups().Count; i++)
                {
                    SwarmGroupController _swarmGroup = SwarmsController.Instance.GetAllSwarmGroups()[i];
                    if (_swarmGroup.photonView.isMine && !_swarmGroup.IsPlayerGroup())
                    {
                        CameraController.Instance.OverrideFollowSwarm(_swarmGroup);
                        break;
                    }
                }
                TutorialUIDialog.Instance.ShowDialog(20, Enums.TutorialCharacter.Hunir);
                break;

            case 20:
                CameraController.Instance.OverrideFollowSwarm(null);
                TutorialUIDialog.Instance.ShowDialog(21);
                break;

            case 21:
                TutorialUIDialog.Instance.HideDialog();
                IsShowSplitButton = true;
                GuiGame.Instance.SwitchSplitButton(false, 1, true);
                MissionController.Instance.GenerateTutorialMission(10);  //kill bots
                currentHint = Enums.HintType.Attack;
                GUIController.Instance.ShowHint();
                break;

            case 22:
                TutorialUIDialog.Instance.ShowDialog(23, Enums.TutorialCharacter.SoldierHappy);
                break;

            case 23:
                TutorialUIDialog.Instance.ShowDialog(24, Enums.TutorialCharacter.SoldierHappy);
                break;

            case 24:
                TutorialUIDialog.Instance.HideDialog();
                MissionController.Instance.GenerateTutorialMission(11);  //move to forest
                break;

            case 25:
                TutorialUIDialog.Instance.ShowDialog(26);
                break;

            case 26:
                TutorialUIDialog.Instance.HideDialog();
                break;

            case 27:
                // Chains to dialog 270, whose closing opens the player name screen;
                // OnFeedbackScreenChanged shows dialog 271 after that screen closes.
                TutorialUIDialog.Instance.ShowDialog(270, Enums.TutorialCharacter.Nurgrim);
                break;

            case 270:
                TutorialUIDialog.Instance.HideDialog();
                UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.PlayerName);
                break;

            case 271:
                TutorialUIDialog.Instance.ShowDialog(28);
                break;

            case 28:
                TutorialUIDialog.Instance.HideDialog();
                break;

            case 29:
                TutorialUIDialog.Instance.ShowDialog(30);
                break;

            case 30:
                TutorialUIDialog.Instance.HideDialog();
                // Step 5 makes OnGameScreenChanged show dialog 31 on the next visit to the lobby
                // or main screen.
                CurrentTutorialStep = 5;
                break;

            case 31:
                TutorialUIDialog.Instance.ShowDialog(32);
                break;

            case 32:
                TutorialUIDialog.Instance.HideDialog();
                // Step 6 makes IsInTutorial false; the Save call then stores it along with the
                // first regular mission. The analytics and Adjust events record the end of the
                // tutorial.
                CurrentTutorialStep = 6;
                MissionController.Instance.CreateFirstMissionAfterTutorial();
                SaveController.Instance.Save();

                AnalyticsController.Instance.LogEvent("TutorialFinished");
                AnalyticsController.Instance.LogEndTimedEvent("TutorialDuration");
                com.adjust.sdk.AdjustEvent adjustEvent = new com.adjust.sdk.AdjustEvent("ADJUST_EVENT_TOKEN");
                com.adjust.sdk.Adjust.trackEvent(adjustEvent);
                break;
        }
    }

    /// <summary>
    /// Treats every group that is locally owned and not the player's as a bot. Its indicator is
    /// removed when an indicator controller exists, its network object is destroyed, and the bot is
    /// taken off the leaderboard.
    /// </summary>
    void KillBots()
    {
        for (int i = 0; i < SwarmsController.Instance.GetAllSwarmGroups().Count; i++)
        {
            SwarmGroupController _swarmGroup = SwarmsController.Instance.GetAllSwarmGroups()[i];
            if (_swarmGroup.photonView.isMine && !_swarmGroup.IsPlayerGroup())
            {
                if (SwarmIndicatorController.Instance)
                {
                    SwarmIndicatorController.Instance.RemoveSwarmInidicator(_swarmGroup.GetGroupId());
                }
                PhotonNetwork.Destroy(_swarmGroup.gameObject);
                LeaderboardController.Instance.RemoveBot(_swarmGroup.GetComponent<SwarmGroupAIController>().BotPlayer);
            }
        }
    }

    /// <summary>
    /// Reloads the step first if the save has not arrived yet, and cancels pending invokes. After
    /// that, only the match steps 0 and 2 set up the HUD and create the player.
    /// </summary>
    void OnMatchCountdownEnded()
    {
        if (!isSaveLoaded)
        {
            LoadValues();
        }

        CancelInvoke("CreatePlayer");
        CancelInvoke("ShowDialog");

        if (CurrentTutorialStep == 0 || CurrentTutorialStep == 2)
        {
            MainUIController.Instance.CloseScreens();
            GUIController.Instance.ShowMission(false);
            GUIController.Instance.ShowLeaderboard(false);
            GUIController.Instance.ShowGameUI(true);
            GuiGame.Instance.ShowHidePanelTop(false);
            CreatePlayer();
        }

        if (CurrentTutorialStep == 0)
        {
            StartCoroutine(ShowDialog(1, 2, Enums.TutorialCharacter.SoldierHappy));
        }
        if (CurrentTutorialStep == 2)
        {
            // Overrides the ShowGameUI(true) above, so step 2 starts with the game UI hidden until
            // dialog 18 closes and shows it again.
            GUIController.Instance.ShowGameUI(false);
            UnitCreator.Instance.CreateBots(1, Balancing.Instance.MaxCollectableBoids[3] - 1, 100);
            StartCoroutine(ShowDialog(18, 2));
            SwarmsController.Instance.FrezzeSwarms(true);
        }
    }

    /// <summary>
    /// An existing player group is respawned in the network slot and reused. Otherwise the legion
    /// count is set (2 for step 0, 3 for step 2, unchanged for any other step) before the player is
    /// created.
    /// </summary>
    void CreatePlayer()
    {
        //Check if player was already created
        if (SwarmGroupController.Instance != null)
        {
            SwarmGroupController.Instance.Respawn(NetworkController.Instance.UsedSlot, false);
            return;
        }

        if (CurrentTutorialStep == 0)
        {
            LegionController.Instance.SelectedLegionCount = 2;
        }
        if (CurrentTutorialStep == 2)
        {
            LegionController.Instance.SelectedLegionCount = 3;
        }

        if (UnitCreator.Instance != null)
        {
            UnitCreator.Instance.StartCreatePlayer(true);
        }
    }

    /// <summary>
    /// On pause, remembers whether a tutorial with a loaded save was running. On resume, it then
    /// aborts the current mission and closes any hint, each only when its controller exists.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            tutorialInProgress = IsInTutorial && isSaveLoaded;
        }
        else if (tutorialInProgress)
        {
            CleanupCurrentTutorialProgressForRestart();
        }
    }

    void CleanupCurrentTutorialProgressForRestart()
    {
        if (MissionController.Instance != null)
        {
            MissionController.Instance.AbortCurrentMission();
        }
        if (GUIController.Instance != null)
        {
            GUIController.Instance.CloseHint();
        }
    }

    /// <summary>
    /// Once the save has loaded, a player at step 0 or 2 goes straight into the offline tutorial
    /// match. Any range-attack coroutine still held is stopped first, and the logo animation is
    /// sent to idle four seconds later.
    /// </summary>
    void OnSaveGameLoaded()
    {
        isSaveLoaded = true;
        if (CurrentTutorialStep == 0 || CurrentTutorialStep == 2)
        {
            if (startRangeAttacksAroundPlayerTask != null)
            {
                StopCoroutine(startRangeAttacksAroundPlayerTask);
            }
            StartInGameTutorial();
            Invoke("HideLogoAnimationCanvas", 4);
        }
    }

    void HideLogoAnimationCanvas()
    {
        LogoAnimationCanvas.Instance.GoToIdleAfterTutorialSceneLoaded();
    }

    /// <summary>
    /// Aims five units behind the group centre, against its movement direction, plus a random
    /// offset within radius 5. For example, a centre of (10,0,0) moving along (1,0,0) gives (5,0,0)
    /// before the offset. Nothing fires while the whole army is hidden in trees.
    /// </summary>
    private IEnumerator StartRangeAttacksAroundPlayer(bool isLooped)
    {
        do
        {
            if (!SwarmGroupController.Instance.IsWholeArmyHiddenInTrees())
            {
                Vector3 targetPosition = SwarmGroupController.Instance.GetGroupCenter() - SwarmGroupController.Instance.GetSwarmDirection() * 5 + Helpers.Vector2ToVector3(Random.insideUnitSphere * 5);
                UnitCreator.Instance.CreateRangeAttackTargetZone(targetPosition, 10, 1, 3, Balancing.Instance.RangeAttackDelay * 1.5f, true, SwarmGroupController.Instance.GetGroupId());
                yield return new WaitForSeconds(Random.Range(8f, 12f));
            }
            else
            {
                yield return new WaitForSeconds(1);
            }
        } while (isLooped);
    }

    /// <summary>
    /// Shows a dialog a fixed time after it is started; the coroutine is started without waiting
    /// for it, so the caller continues at once.
    /// </summary>
    private IEnumerator ShowDialog(int step, float delay = 0, Enums.TutorialCharacter character = Enums.TutorialCharacter.SoldierNeutral)
    {
        yield return new WaitForSeconds(delay);
        TutorialUIDialog.Instance.ShowDialog(step, character);
    }

    /// <summary>
    /// Returns the hint chosen by the last dialog handler that set it; GUIController.ShowHint is
    /// called right after each change to Energy or Attack.
    /// </summary>
    public Enums.HintType GetCurrentHint()
    {
        return currentHint;
    }

    /// <summary>
    /// Set on pause and read on resume by OnApplicationPause.
    /// </summary>
    private bool tutorialInProgress;
}
