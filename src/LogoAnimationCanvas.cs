/*
 * Persistent singleton canvas that drives an Animator through named triggers for the loading,
 * waiting, countdown, round-end and idle states, and fills a panel with entries for players
 * joining a room. Network and UI events switch the triggers. The PlayTimer coroutine runs the
 * pre-match sequence: it waits for a room, lists the connecting players, counts down, starts the
 * countdown animation, opens the battle screen, unfreezes swarms and finally raises
 * OnMatchCountdownEnded. StartNewAnimation remembers the last trigger in oldTrigger, so repeats
 * are ignored and the previous trigger is reset before a new one is set. Static events let other
 * code react to the countdown phases and to reaching idle.
 */
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class LogoAnimationCanvas : MonoBehaviour
{
	public static LogoAnimationCanvas Instance;

	[SerializeField]
	private GameObject connectingPlayerPanel;

	[SerializeField]
	private GameObject connectingPlayerPrefab;

	[SerializeField]
	private Transform connectingPlayerContent;

	[SerializeField]
	private GameObject targetPointsPanel;

	[SerializeField]
	private Text targetPointsText;

	[SerializeField]
	private GameObject waitingTimePanel;

	[SerializeField]
	private Text waitingTime;

	[SerializeField]
	private Text roundFinishedTitleText;

	[SerializeField]
	private Text roundFinishedWinnerText;

	/// <summary>
	/// The serialized value is always overwritten at the start of PlayTimer.
	/// </summary>
	[SerializeField]
	private int waitingTimer = 20;

	[SerializeField]
	private Animator animator;

	/// <summary>
	/// True only during the first 3.5 s after Awake, until the Invoke below clears it.
	/// </summary>
	private bool isInAppLoadingAnimation = true;
	/// <summary>
	/// Players that already have an entry; AddPlayer uses it to avoid duplicates.
	/// </summary>
	private List<PhotonPlayer> connectingPlayerList;

	private IEnumerator setTriggerTask;
	/// <summary>
	/// Last trigger that was set; empty until the first animation starts.
	/// </summary>
	private string oldTrigger;

	#region Unity Callbacks

	private void Awake()
	{
		Instance = this;
		DontDestroyOnLoad(gameObject);
		connectingPlayerList = new List<PhotonPlayer>();

		// Invoke looks the method up by its name string, so renaming ResetAppLoadingAnimation
		// silently breaks this call; the same applies to the other Invoke calls in this class.
		Invoke("ResetAppLoadingAnimation", 3.5f);
	}

	private void OnEnable()
	{
		NetworkController.OnUpdatePlayersInRoom += HandleOnUpdatePlayersInRoom;
		NetworkController.OnPrepareToConnectToRoom += HandleOnPrepareToConnectToRoom;
		MainUIController.OnGameScreenChanged += HandleOnGameScreenChanged;
		LeaderboardController.OnRoundFinished += HandleOnRoundFinished;
		// Hidden on every enable; PlayTimer shows it while players connect.
		connectingPlayerPanel.SetActive(false);
	}

	private void OnDisable()
	{
		NetworkController.OnUpdatePlayersInRoom -= HandleOnUpdatePlayersInRoom;
		NetworkController.OnPrepareToConnectToRoom -= HandleOnPrepareToConnectToRoom;
		MainUIController.OnGameScreenChanged -= HandleOnGameScreenChanged;
		LeaderboardController.OnRoundFinished -= HandleOnRoundFinished;
	}

	#endregion

	#region External Call

	public void StartLogoAnimationTimer()
	{
		StartCoroutine(PlayTimer());
	}

	public void StartCountdownAnimationAfterRespawn()
	{
		StartCoroutine(PlayCountdownAfterRespawn());
	}

	public void StartShowGameStart()
	{
		// Reuses the prepare-to-connect path: waiting animation, target text, then the Loading
		// screen.
		HandleOnPrepareToConnectToRoom();
	}

	public void GoToIdleAfterTutorialSceneLoaded()
	{
		GoToIdle();
	}

	#endregion

	private void HandleOnRoundFinished(PhotonPlayer playerWhoWon)
	{
		StartNewAnimation("StartEndLoading");

		// In the tutorial the title and winner texts are blanked. Idle follows 4 s later either
		// way.
		if (TutorialController.Instance.IsInTutorial)
		{
			roundFinishedTitleText.text = string.Empty;
			roundFinishedWinnerText.text = string.Empty;
		}
		else
		{
			roundFinishedTitleText.text = ScriptLocalization.Get("Panel.Match.Winner");
			roundFinishedWinnerText.text = playerWhoWon.name;
		}

		Invoke("GoToIdle", 4f);
	}

	private void HandleOnGameScreenChanged(GameScreen gameScreen)
	{
		switch (gameScreen)
		{
			case GameScreen.MainScreen:
				// While the app-loading flag is still set, idle is deferred by 4 s instead of
				// being triggered at once.
				if (!isInAppLoadingAnimation)
				{
					StartNewAnimation("StartIdle");
				}
				else
				{
					Invoke("GoToIdle", 4f);
				}

				break;
		}
	}

	private void HandleOnPrepareToConnectToRoom()
	{
		connectingPlayerList.Clear();
		StartNewAnimation("StartWaiting");
		// Builds the target text from two localized strings around
		// Balancing.Instance.PointsNeededToWinRound.
		targetPointsText.text = ScriptLocalization.Get("Panel.Match.Reach") + " " + Balancing.Instance.PointsNeededToWinRound + " " + ScriptLocalization.Get("Panel.Match.Points");
		waitingTime.text = ScriptLocalization.Get ("EmptySpace");
		// The Loading screen opens 0.5 s after the waiting animation has been triggered.
		Invoke("HideUiToPrepareToConnectToRoom", 0.5f);
	}

	private void HideUiToPrepareToConnectToRoom()
	{
		MainUIController.Instance.OpenScreen(GameScreen.Loading);
	}

	private void GoToIdle()
	{
		// OnLogoAnimationInIdle is still raised when StartNewAnimation skips a repeated StartIdle.
		StartNewAnimation("StartIdle");

		if (OnLogoAnimationInIdle != null)
		{
			OnLogoAnimationInIdle();
		}
	}

	private void ResetAppLoadingAnimation()
	{
		isInAppLoadingAnimation = false;
	}

	/// <summary>
	/// Example: calling StartIdle twice sets the trigger once. Going from StartIdle to
	/// StartCountdown resets StartIdle, sets StartCountdown and stores it as oldTrigger.
	/// </summary>
	private void StartNewAnimation(string animationTrigger)
	{
		if (oldTrigger == animationTrigger)
		{
			return;
		}

		DebugController.Log("### SetAnimatorTrigger - animationTrigger: " + animationTrigger);
		if (!string.IsNullOrEmpty(oldTrigger))
		{
			animator.ResetTrigger(oldTrigger);
		}

		animator.SetTrigger(animationTrigger);
		oldTrigger = animationTrigger;
	}

	private void HandleOnUpdatePlayersInRoom(PhotonPlayer[] players)
	{
		if (TutorialController.Instance.IsInTutorial)
		{
			return;
		}

		// The players argument is ignored; the current PhotonNetwork.playerList is read instead,
		// and AddPlayer skips players already listed.
		foreach (PhotonPlayer player in PhotonNetwork.playerList)
		{
			AddPlayer(player);
		}
	}

	private void AddPlayer(PhotonPlayer player)
	{
		if (!connectingPlayerList.Contains(player))
		{
			connectingPlayerList.Add(player);
			GameObject item = Instantiate(connectingPlayerPrefab, Vector3.zero, gameObject.transform.rotation) as GameObject;
			item.GetComponent<GuiConnectingPlayer>().Init(player.name);
			item.transform.SetParent(connectingPlayerContent);
			item.transform.localScale = Vector3.one;
			item.transform.localPosition = Vector3.zero;
		}
	}

	public delegate void OnMatchCountdownTimerInitializedHandler();

	public static event OnMatchCountdownTimerInitializedHandler OnMatchCountdownTimerInitialized;

	public delegate void OnMatchCountdownStartedHandler();

	public static event OnMatchCountdownStartedHandler OnMatchCountdownStarted;

	public delegate void OnMatchCountdownEndedHandler();

	public static event OnMatchCountdownEndedHandler OnMatchCountdownEnded;

	public delegate void OnLogoAnimationInIdleHandler();

	public static event OnLogoAnimationInIdleHandler OnLogoAnimationInIdle;

	/// <summary>
	/// In tutorial steps 0 and 2 the room wait is skipped: it raises started, waits 3 s, raises
	/// ended and stops.
	/// </summary>
	private IEnumerator PlayTimer()
	{
		if (Balancing.Instance != null)
		{
			waitingTimer = Balancing.Instance.WaitingScreenTimeToWait;
		}
		else
		{
			waitingTimer = 3;
		}

		if (TutorialController.Instance != null && (TutorialController.Instance.CurrentTutorialStep == 0 || TutorialController.Instance.CurrentTutorialStep == 2))
		{
			if (OnMatchCountdownStarted != null)
			{
				OnMatchCountdownStarted();
			}

			yield return new WaitForSeconds(3f);
			if (OnMatchCountdownEnded != null)
			{
				OnMatchCountdownEnded();
			}

			yield break;
		}

		// Polls every 0.1 s until a room exists.
		while (PhotonNetwork.room == null)
		{
			yield return new WaitForSeconds(0.1f);
		}

		if (OnMatchCountdownTimerInitialized != null)
		{
			OnMatchCountdownTimerInitialized();
		}

		bool createdNewRoom = NetworkController.Instance.IsCreatedNewRoom;
		connectingPlayerPanel.SetActive(true);
		ClearConnectingPlayerList();
		var waitingCounter = waitingTimer;

		// redefine, for bots we should wait 3s
		waitingCounter = 3;

		// add players on start
		HandleOnUpdatePlayersInRoom(PhotonNetwork.playerList);

		if (createdNewRoom)
		{
			// For a new room the countdown runs 3 s and the label shows "2 sec", "1 sec" and then
			// "0 sec".
			while (waitingCounter > 0)
			{
				yield return new WaitForSeconds(1f);
				waitingTime.text = (--waitingCounter) + " sec";
			}
		}
		else
		{
			// When joining a room the counter becomes 4. If waitingTimer is below 4 (such as the
			// fallback 3), the label is cleared and there is no wait. Otherwise the clamp to [3,
			// waitingTimer] keeps 4, so it shows "4 sec" and counts down over 4 s.
			waitingCounter++;
			if (waitingCounter > waitingTimer)
			{
				waitingTime.text = string.Empty;
			}
			else
			{
				waitingCounter = Mathf.Clamp(waitingCounter, 3, waitingTimer);
				waitingTime.text = waitingCounter + " sec";
				while (waitingCounter > 0)
				{
					yield return new WaitForSeconds(1f);
					waitingTime.text = (--waitingCounter) + " sec";
				}
			}
		}

		yield return new WaitForSeconds(1f);
		connectingPlayerPanel.SetActive(false);

		if (OnMatchCountdownStarted != null)
		{
			OnMatchCountdownStarted();
		}

		yield return new WaitForEndOfFrame();
		// Polls until a UnitCreator exists before spawning the player.
		while (UnitCreator.Instance == null)
		{
			yield return new WaitForSeconds(0.1f);
		}

		UnitCreator.Instance.StartCreatePlayer(true);
		StartNewAnimation("StartCountdown");
		waitingTimePanel.SetActive(false);

		// The battle screen opens and swarms unfreeze 4 s after the countdown trigger; the ended
		// event follows 1 s later.
		yield return new WaitForSeconds(4f);
		MainUIController.Instance.OpenScreen(GameScreen.Battle);
		SwarmsController.Instance.FrezzeSwarms(false);

		GoToIdleAndInitPlayerAfterCountdown();

		yield return new WaitForSeconds(1f);
		FinishCountdown();
	}

	/// <summary>
	/// Same countdown tail as PlayTimer, without the room wait, the battle-screen switch or the
	/// swarm unfreeze.
	/// </summary>
	private IEnumerator PlayCountdownAfterRespawn()
	{
		connectingPlayerPanel.SetActive(false);
		if (OnMatchCountdownStarted != null)
		{
			OnMatchCountdownStarted();
		}

		if (SwarmGroupController.Instance != null)
		{
			// Respawns through the existing swarm group if there is one; otherwise a player is
			// created through UnitCreator.
			SwarmGroupController.Instance.Respawn(NetworkController.Instance.UsedSlot, false);
		}
		else
		{
			UnitCreator.Instance.StartCreatePlayer(true);
		}

		StartNewAnimation("StartCountdown");
		waitingTimePanel.SetActive(false);

		yield return new WaitForSeconds(4f);
		GoToIdleAndInitPlayerAfterCountdown();

		yield return new WaitForSeconds(1f);
		FinishCountdown();
	}

	private void GoToIdleAndInitPlayerAfterCountdown()
	{
		StartNewAnimation("StartIdle");
	}

	private void FinishCountdown()
	{
		if (OnMatchCountdownEnded != null)
		{
			OnMatchCountdownEnded();
		}
	}

	private void ClearConnectingPlayerList()
	{
		// GetComponentInChildren<Transform> returns the content's own transform, so this loop
		// enumerates its direct children. Destroy takes effect at the end of the frame.
		foreach (Transform child in connectingPlayerContent.GetComponentInChildren<Transform>())
		{
			Destroy(child.gameObject);
		}

		connectingPlayerList.Clear();
	}
}
