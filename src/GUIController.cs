/*
 * Drives the in-battle panels. Many Show methods return early unless IsBattleScreen holds, and the
 * full-screen ones call DisablePanels before they turn on their own panel, so one panel from that
 * set stays visible. Some of them raise static events such as OnGamePanelOpenClose for listeners.
 * Delayed steps use Invoke with method names; for example, a finished round hides the game UI now
 * and shows the result panel 5.5 seconds later. Handlers subscribed in OnEnable route swarm,
 * leaderboard, countdown and screen-change events into these methods. Leaving a battle is a
 * coroutine that records a score, leaves the room, opens the main screen and loads the Empty
 * scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using static Enums;

public class GUIController : Photon.MonoBehaviour
{
    /// <summary>
    /// Set in Awake and OnEnable and cleared in OnDisable, so callers can see null while this object is
    /// disabled.
    /// </summary>
    public static GUIController Instance;

    /// <summary>
    /// Inspector-assigned panels. DisablePanels hides most of them, but panelLevelUpHero,
    /// panelLevelUpNation, panelHint and panelRoundFinished are not in that list. Those four stay
    /// as they are when another panel is switched in.
    /// </summary>
    [SerializeField]
    private GameObject PanelMatchStart;
    [SerializeField]
    private GameObject PanelGameUI;
    [SerializeField]
    private GameObject PanelLeaveGame;
    [SerializeField]
    private GameObject panelResult;
    [SerializeField]
    private GameObject panelRespawn;
    [SerializeField]
    private GameObject panelKilledBy;
    [SerializeField]
    private GameObject panelLevelUpHero;
    [SerializeField]
    private GameObject panelLevelUpNation;
    /// <summary>
    /// This panel is only read in ResetLeaderboard, where whether it is active decides the
    /// leaderboard's vertical offset.
    /// </summary>
    [SerializeField]
    private GuiRoundFinished panelRoundFinished;
    [SerializeField]
    private GameObject panelHint;
    [SerializeField]
    private GameObject panelLeaderboardResult;
    [SerializeField]
    private GameObject panelChooseLegionToContinue;
    [SerializeField]
    private GameObject panelLostConnection;
    [SerializeField]
    private GameObject panelDeathVignette;

    /// <summary>
    /// These two are also hidden by DisablePanels. PanelLeaderboard is turned back on separately by
    /// StartGameUI, ShowLeaderboard, ActionContinueGame and ActionRespawn.
    /// </summary>
    public GameObject PanelMission;
    public GameObject PanelLeaderboard;

    // Events
    public delegate void OnGamePanelOpenCloseHandler(bool isAnyGamePanelOpen);
    /// <summary>
    /// Raised with true when the respawn panel, result panel or hint opens, and with false from
    /// CloseHint and ActionRespawn.
    /// </summary>
    public static event OnGamePanelOpenCloseHandler OnGamePanelOpenClose;

    public delegate void OnHeroLevelUpUiShownHandler();
    public static event OnHeroLevelUpUiShownHandler OnHeroLevelUpScreenShown;

    public delegate void OnNationLevelUpUiShownHandler();
    public static event OnNationLevelUpUiShownHandler OnNationLevelUpScreenShown;

    public delegate void OnShowInGameUIHandler();
    public static event OnShowInGameUIHandler OnShowInGameUI;

    public delegate void OnActivateBlurHandler(bool activate, bool instant);
    public static event OnActivateBlurHandler OnActivateBlur;

    public void OnSwitchToHostClick()
    {
        NetworkStats.Instance.SwitchToHost();
    }

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Turns off every panel in the exclusive set so that the caller can enable exactly one
    /// afterwards.
    /// </summary>
    void DisablePanels()
    {
        this.PanelGameUI.SetActive(false);
        this.PanelLeaderboard.SetActive(false);
        this.panelRespawn.SetActive(false);
        this.PanelMatchStart.SetActive(false);
        this.PanelLeaveGame.SetActive(false);
        this.panelKilledBy.SetActive(false);
        this.panelLeaderboardResult.SetActive(false);
        this.PanelMission.SetActive(false);
        this.panelResult.SetActive(false);
        this.panelChooseLegionToContinue.SetActive(false);
        this.panelLostConnection.SetActive(false);
        this.panelDeathVignette.SetActive(false);
    }

    /// <summary>
    /// Determines whether is in the battle screen.
    /// This function checks if a game panel can shown.
    /// Because some UI shouldn't be shown if the app is in a different screen (e.g. the main screen screen)
    /// </summary>
    /// <returns><c>true</c> if the battle screen is active; otherwise, <c>false</c>.</returns>
    bool IsBattleScreen()
    {
        // The tutorial counts as a battle screen whatever CurrentGameScreen says, so the panels
        // can open during the tutorial too.
        if (TutorialController.Instance.IsInTutorial)
        {
            return true;
        }
        return MainUIController.Instance.CurrentGameScreen == GameScreen.Battle;
    }

    public void ShowLeaveGame()
    {
        if (!IsBattleScreen()){
            return;
        }
        // Once the result panel is up it is not replaced, because DisablePanels would hide it.
        if (panelResult.activeInHierarchy)
        {
            return;
        }

        this.DisablePanels();
        this.PanelLeaveGame.SetActive(true);
    }

    /// <summary>
    /// There is no DisablePanels call here, so the killed-by panel shows on top of whatever is
    /// already open. It is skipped entirely in the tutorial.
    /// </summary>
    public void ShowKilledPlayer(string killedByName)
    {
        if (TutorialController.Instance.IsInTutorial)
        {
            return;
        }
        this.panelKilledBy.SetActive (true);
        this.panelKilledBy.GetComponent<SetKilledByName> ().InitKilledPlayer (killedByName);
    }

    /// <summary>
    /// In the tutorial the killed-by banner is skipped, but the respawn panel is still scheduled.
    /// For example, with seconds = 3 the banner shows at once and ShowRespawnPanel runs 3 seconds
    /// later.
    /// </summary>
    public void ShowKilledByAndRespawnDelayed(string killedByName, float seconds)
    {
        if (!TutorialController.Instance.IsInTutorial)
        {
            this.panelKilledBy.SetActive(true);
            this.panelKilledBy.GetComponent<SetKilledByName>().InitKilledBy(killedByName);
        }
        // Invoke looks the method up by its name string, so renaming ShowRespawnPanel silently
        // stops the respawn panel from appearing.
        Invoke("ShowRespawnPanel", seconds);
    }

    /// <summary>
    /// The screen and result-panel checks run when the delayed call fires, because the state may
    /// have changed during the wait.
    /// </summary>
    void ShowRespawnPanel()
    {
        if (!IsBattleScreen()){
            return;
        }
        if (panelResult.activeInHierarchy)
        {
            return;
        }

        this.DisablePanels ();
        this.panelRespawn.SetActive(true);

        if(OnGamePanelOpenClose != null)
        {
            OnGamePanelOpenClose(true);
        }
    }

    public void ShowResultPanel()
    {
        if (!IsBattleScreen()){
            return;
        }
        DisablePanels();
        this.panelResult.SetActive(true);
        // Swarms stay frozen while the result panel is shown. GUIHintPanel.Close unfreezes them
        // with FrezzeSwarms(false).
        SwarmsController.Instance.FrezzeSwarms(true);

        if (OnGamePanelOpenClose != null)
        {
            OnGamePanelOpenClose(true);
        }
    }

    public void ShowLeaderboardResult()
    {
        if (!IsBattleScreen()){
            return;
        }
        this.DisablePanels ();
        this.panelLeaderboardResult.SetActive (true);
    }

    public void ShowChooseLegionToContinue()
    {
        if (!IsBattleScreen())
        {
            return;
        }
        this.DisablePanels();
        this.panelChooseLegionToContinue.SetActive(true);
    }

    public void ShowHeroLevelUpScreen()
    {
        if (!IsBattleScreen()){
            return;
        }
        // Level-up panels open on top of the current UI without DisablePanels.
        this.panelLevelUpHero.SetActive(true);

        if(OnHeroLevelUpScreenShown != null)
        {
            OnHeroLevelUpScreenShown();
        }
    }

    public void ShowNationLevelUpScreen()
    {
        if (!IsBattleScreen()){
            return;
        }
        this.panelLevelUpNation.SetActive(true);

        if(OnNationLevelUpScreenShown != null)
        {
            OnNationLevelUpScreenShown();
        }
    }

    /// <summary>
    /// Hides all panels and starts the countdown. When LogoAnimationCanvas raises
    /// OnMatchCountdownEnded, the subscribed handler calls StartGameUI.
    /// </summary>
    public void ShowStartMatchUI()
    {
        this.DisablePanels();
        LogoAnimationCanvas.Instance.StartCountdownAnimationAfterRespawn();
    }

    public void StartGameUI()
    {
        if (!IsBattleScreen()){
            return;
        }
        this.DisablePanels();
        this.PanelGameUI.SetActive(true);

        if (OnShowInGameUI != null)
        {
            OnShowInGameUI();
        }

        // Outside the tutorial the respawn action runs on GuiGame and the leaderboard is shown and
        // repositioned; in the tutorial it stays hidden.
        if (!TutorialController.Instance.IsInTutorial)
        {
            GuiGame.Instance.ActionRespawn();
            this.PanelLeaderboard.SetActive(true);
            ResetLeaderboard();
        }
    }

    public void StartTutorialUI()
    {
        this.DisablePanels();
        this.PanelGameUI.SetActive(true);
    }

    public void StartLogoAnimationTimer(bool showMatchStart)
    {
        LogoAnimationCanvas.Instance.StartLogoAnimationTimer();
        CameraController.Instance.Reset();
    }

    public void ShowGameUI(bool showGameUI)
    {
        this.PanelGameUI.SetActive(showGameUI);
    }

    /// <summary>
    /// Called back from GUIHintPanel.Close once the hint's closing delay has passed.
    /// </summary>
    public void CloseHint()
    {
        panelHint.SetActive(false);

        if(OnGamePanelOpenClose != null)
        {
            OnGamePanelOpenClose(false);
        }
    }

    public void ShowHint()
    {
        panelHint.SetActive(true);

        if(OnGamePanelOpenClose != null)
        {
            OnGamePanelOpenClose(true);
        }
    }

    public void ShowLostConnectionUI()
    {
        if (!IsBattleScreen()) {
            return;
        }
        this.DisablePanels();
        this.panelLostConnection.SetActive(true);
    }

    public void ShowMission(bool showMission)
    {
        PanelMission.SetActive(showMission);
    }

    /// <summary>
    /// The leaderboard is never toggled in the tutorial. Each call outside it also reruns
    /// ResetLeaderboard to set the offset for the current state.
    /// </summary>
    public void ShowLeaderboard(bool showLeaderboard)
    {
        if (!TutorialController.Instance.IsInTutorial)
        {
            PanelLeaderboard.SetActive(showLeaderboard);
            ResetLeaderboard();
        }
    }

    /// <summary>
    /// Panels are hidden first, so nothing stays on screen during the frames the coroutine spends
    /// leaving.
    /// </summary>
    public void ActionLeaveBattle()
    {
        this.DisablePanels();
        StartCoroutine(LeaveBattleAndRoom());
   }

    IEnumerator LeaveBattleAndRoom()
    {
        // The leave score is only recorded when the leaderboard, the swarm group and the local
        // player all exist; otherwise the step is skipped.
        if(LeaderboardController.Instance != null && SwarmGroupController.Instance != null && PhotonNetwork.player != null)
        {
            LeaderboardController.Instance.AddScoreToPlayer(SwarmGroupController.Instance.GetGroupId(), PhotonNetwork.player.ID, 0, 0, 0, 2, LeaderboardController.PointIncreaseSource.Mercenary);
        }

        // The flag is set before LeaveRoom is called, so it is already true while the room is
        // being left.
        NetworkController.Instance.IsActiveLeaveRoom = true;
        NetworkController.Instance.LeaveRoom ();
        // Each WaitForEndOfFrame puts the following steps in a later frame: first the room leave,
        // then the screen switch and timer stop, then the scene load.
        yield return new WaitForEndOfFrame ();
        MainUIController.Instance.OpenScreen (GameScreen.MainScreen);
        TimeController.Instance.StopBattleTimer();
        yield return new WaitForEndOfFrame ();
        // LoadScene by name only works if a scene called Empty is in the build settings.
        UnityEngine.SceneManagement.SceneManager.LoadScene("Empty");
    }

    /// <summary>
    /// Checks the mission, hides the panels and records a score with a different value than
    /// LeaveBattleAndRoom. It then shows the Waiting screen and asks NetworkController to leave and
    /// join a new room with an empty string argument.
    /// </summary>
    public void ActionContinueBattle()
    {
        MissionController.Instance.CheckCurrentMission();
        this.DisablePanels();

        LeaderboardController.Instance.AddScoreToPlayer(SwarmGroupController.Instance.GetGroupId(), PhotonNetwork.player.ID, 0, 0, 0, 1, LeaderboardController.PointIncreaseSource.Mercenary);
        MainUIController.Instance.OpenScreen (GameScreen.Waiting);
        NetworkController.Instance.LeaveAndJoinNewRoom ("");
    }

    /// <summary>
    /// Only the leave dialog closes here. The result panel follows 0.5 seconds later through
    /// ShowResultPanel, which checks IsBattleScreen again at that time.
    /// </summary>
    public void ActionCancelGame()
    {
        this.PanelLeaveGame.SetActive(false);
        Invoke("ShowResultPanel", 0.5f);
    }

    public void ActionContinueGame()
    {
        this.DisablePanels();
        this.PanelGameUI.SetActive(true);
        if (!TutorialController.Instance.IsInTutorial)
        {
            this.PanelLeaderboard.SetActive(true);
        }
    }

    /// <summary>
    /// ShowStartMatchUI runs DisablePanels, which hides PanelLeaderboard again. Outside the
    /// tutorial, StartGameUI shows it once the countdown ends.
    /// </summary>
    public void ActionRespawn()
    {
        this.PanelLeaderboard.SetActive(true);
		this.PanelLeaderboard.GetComponent<LeaderboardUI>().ResetLeaderboard();
        ResetLeaderboard();
        InputController.Instance.ActionFreezeCoolDownIsActive = false;
        this.ShowStartMatchUI();

        if (OnGamePanelOpenClose != null)
        {
            OnGamePanelOpenClose(false);
        }
    }
   
    public void OnRestartClick()
    {
        GameController.Instance.RestartGame();
    }

    /// <summary>
    /// Each += here has a matching -= in OnDisable. A missing pair would leave static events
    /// calling into a disabled object, or calling a handler twice after re-enabling.
    /// </summary>
    void OnEnable()
    {
        Instance = this;
        SwarmGroupController.OnFocusOnDeathPosition += HandleOnFocusOnDeathPosition;
        SwarmGroupController.OnPlayerKilled += HandleOnPlayerKilled;
        LeaderboardController.OnRoundFinished += HandleOnRoundFinished;
        LogoAnimationCanvas.OnMatchCountdownTimerInitialized += HandleOnMatchCountdownTimerInitialized;
        LogoAnimationCanvas.OnMatchCountdownEnded += HandleOnMatchCountdownEnded;
        MainUIController.OnGameScreenChanged += HandleOnGameScreenChanged;
    }

    void OnDisable()
    {
        SwarmGroupController.OnFocusOnDeathPosition -= HandleOnFocusOnDeathPosition;
        SwarmGroupController.OnPlayerKilled -= HandleOnPlayerKilled;
        LeaderboardController.OnRoundFinished -= HandleOnRoundFinished;
        LogoAnimationCanvas.OnMatchCountdownTimerInitialized -= HandleOnMatchCountdownTimerInitialized;
        LogoAnimationCanvas.OnMatchCountdownEnded -= HandleOnMatchCountdownEnded;
        MainUIController.OnGameScreenChanged -= HandleOnGameScreenChanged;

        GUIController.Instance = null;
    }

    /// <summary>
    /// Only a focusOn of true opens the vignette; false leaves it as it is.
    /// </summary>
    void HandleOnFocusOnDeathPosition(bool focusOn)
    {
        if (focusOn)
        {
            ShowDeathVignette();
        }
    }

    /// <summary>
    /// Returning to the main screen from any path leaves the Photon room and loads the Empty scene.
    /// </summary>
    void HandleOnGameScreenChanged(GameScreen gameScreen)
    {
        if (gameScreen == GameScreen.MainScreen)
        {
            NetworkController.Instance.LeaveRoom();
            UnityEngine.SceneManagement.SceneManager.LoadScene("Empty");
        }
    }

    void HandleOnMatchCountdownTimerInitialized()
    {
        this.ShowMission(true);
    }

    void HandleOnMatchCountdownEnded()
    {
        this.StartGameUI();
    }

    /// <summary>
    /// Only the local player's own death hides the game UI; kills of other players are ignored
    /// here.
    /// </summary>
    void HandleOnPlayerKilled(int id, int winnerId, bool isPlayerGroup)
    {
        if (id == PhotonNetwork.player.ID)
        {
            PanelGameUI.SetActive(false);
        }
    }

    /// <summary>
    /// For example, a round won at time t hides the game UI at t and opens the result panel at t +
    /// 5.5 s.
    /// </summary>
    void HandleOnRoundFinished(PhotonPlayer playerWhoWon)
    {
        if (!IsBattleScreen()){
            return;
        }
        PanelGameUI.SetActive(false);
        Invoke("ShowResultPanel", 5.5f);
    }

    void ShowDeathVignette()
    {
        panelDeathVignette.SetActive(true);
        PanelLeaderboard.SetActive(false);
    }
    
    /// <summary>
    /// Keeps the current x and only moves the leaderboard vertically. After that it tells
    /// LeaderboardUI to reset its contents.
    /// </summary>
    void ResetLeaderboard()
    {
        Vector2 pos = PanelLeaderboard.GetComponent<RectTransform>().anchoredPosition;
        if (!panelRoundFinished.gameObject.activeInHierarchy)
        {
            // The y is -50 while the round-finished panel is inactive and -10 while it is active.
            pos.y = -50f;
        }
        else
        {
            pos.y = -10f;
        }
        PanelLeaderboard.GetComponent<RectTransform>().anchoredPosition = pos;

        PanelLeaderboard.GetComponent<LeaderboardUI>().ResetLeaderboard();
    }
}
