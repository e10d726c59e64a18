/*
 * Keeps two clocks. One is a UTC time fetched once at startup from a web time service and then
 * advanced by one second per wait. The other is a battle countdown worked out from the Photon
 * server timestamp and the room's opening timestamp. Screen, countdown and round events set
 * IsGameRunning, and entering the Battle screen starts the countdown unless one is already
 * running. Listeners learn about time availability and the countdown's start and end through
 * static events, and other code reaches the component through Instance, which is set in Awake.
 */
using UnityEngine;
using System.Collections;
using System;

public class TimeController : MonoBehaviour {

	/// <summary>
	/// Set in Awake with no check for other instances, so the last component to wake wins.
	/// </summary>
	public static TimeController Instance;
	
	public delegate void ServerTimeAvailableAction(bool isAvailable, DateTime currentServerPSTTime);
	public static event ServerTimeAvailableAction OnServerTimeAvailable;
	
	/// <summary>
	/// Stays at the default DateTime until SetUniversalTime succeeds; after that UpdateUTCTime
	/// moves it forward one second per wait.
	/// </summary>
	public DateTime CurrentServerUTCTime;

	/// <summary>
	/// Recomputed each second while a countdown runs, and goes below zero once the room has been
	/// open longer than the round length.
	/// </summary>
	public int LeftTimeInSeconds = 0;

	private float tmpLeftTimeInSeconds = 0f;

	private bool serverTimeIsAvailable = false;
	/// <summary>
	/// Stops OnGameScreenChanged from starting a second countdown and keeps the SetBattleTime loop
	/// going; it is cleared by StopBattleTimer or when time runs out.
	/// </summary>
	private bool isBattleTimeRunning = false;

	private int roomOpenSince;

	public delegate void TimeIsRunningAction(bool isRunning);
	public static event TimeIsRunningAction OnTimeIsRunning;
	
	public bool IsGameRunning {
		get;
		internal set;
	}
	
	/// <summary>
	/// The running coroutine notices on its next one-second tick and ends without calling TimeIsUp
	/// or raising OnTimeIsRunning(false).
	/// </summary>
	public void StopBattleTimer()
	{
		isBattleTimeRunning = false;
	}

	private void Awake() 
	{
		Instance = this;

		// The fetch runs once, while the ticker loops for the whole life of the component.
		StartCoroutine("SetUniversalTime");
		StartCoroutine("UpdateUTCTime");
	}

	private void OnEnable() 
	{
		MainUIController.OnGameScreenChanged += OnGameScreenChanged;
		LogoAnimationCanvas.OnMatchCountdownEnded += HandleOnMatchCountdownEnded;
		LeaderboardController.OnRoundFinished += HandleOnRoundFinished;
	}

	private void OnDisable() 
	{
		MainUIController.OnGameScreenChanged -= OnGameScreenChanged;
		LogoAnimationCanvas.OnMatchCountdownEnded -= HandleOnMatchCountdownEnded;
		LeaderboardController.OnRoundFinished -= HandleOnRoundFinished;
	}

    private void HandleOnMatchCountdownEnded() 
	{
		// The game-started RPC is sent only when the flag goes from false to true, so repeated
		// countdown-end events do not send it again.
		if (this.IsGameRunning == false)
		{
			NetworkController.Instance.SendGameStartedRpc();
		}

		this.IsGameRunning = true;
	}

	private void HandleOnRoundFinished(PhotonPlayer playerWhoWon)
	{
		this.IsGameRunning = false;
	}

	// Start battle timer when the battle screen is loaded
	private void OnGameScreenChanged(GameScreen gameScreen)
	{
		// This check comes before the Battle check, so the Start and Lobby screens clear the flag
		// even though they return early below.
		if (gameScreen == GameScreen.Start || gameScreen == GameScreen.Lobby) 
		{
			this.IsGameRunning = false;
		}

		if (gameScreen != GameScreen.Battle)
		{
			return;
		}
		
		if (isBattleTimeRunning)
		{
			return;
		}

		StartCoroutine("SetBattleTime");
	}
	
	/// <summary>
	/// Unlike the screen handler, this does not check isBattleTimeRunning before starting a
	/// countdown.
	/// </summary>
	public void StartBattleTimer()
	{
		StartCoroutine("SetBattleTime");
	}
	
	private IEnumerator SetBattleTime()
	{
		if (OnTimeIsRunning != null) 
		{
			OnTimeIsRunning(true);
		}

		// With no room, no elapsed time is computed and the loop below is skipped, but
		// OnTimeIsRunning(true) has already been raised.
		if (PhotonNetwork.room != null)
		{
			// Polls once a second until the room carries its opening timestamp.
			while (!PhotonNetwork.room.customProperties.ContainsKey("OpenRoomServerTimestamp"))
			{
				yield return new WaitForSeconds(1.0f);
			}

			object openSinceObj;
			PhotonNetwork.room.customProperties.TryGetValue("OpenRoomServerTimestamp", out openSinceObj);
			if (openSinceObj != null)
			{
				roomOpenSince = (int)openSinceObj;
				// This is integer arithmetic: with ServerTimestamp 125500 and roomOpenSince 5000
				// it gives 120 seconds, so a 180-second round leaves 60.
				tmpLeftTimeInSeconds = (Mathf.Abs(PhotonNetwork.ServerTimestamp - roomOpenSince))/1000;
				LeftTimeInSeconds = Balancing.Instance.RoundTimeInSeconds - (int)tmpLeftTimeInSeconds;
				isBattleTimeRunning = true;
			}
		}

		while (isBattleTimeRunning && PhotonNetwork.room != null)
		{
			yield return new WaitForSeconds(1.0f);
			
			tmpLeftTimeInSeconds = (Mathf.Abs(PhotonNetwork.ServerTimestamp - roomOpenSince))/1000;
			LeftTimeInSeconds = Balancing.Instance.RoundTimeInSeconds - (int)tmpLeftTimeInSeconds;
			
			// The flag and the room are checked again because either can change during the
			// one-second wait.
			if (LeftTimeInSeconds <= 0 && isBattleTimeRunning && PhotonNetwork.room != null)
			{
				isBattleTimeRunning = false;
				this.IsGameRunning = false;
				// TimeIsUp is skipped during the tutorial or when no leaderboard exists.
				if (!TutorialController.Instance.IsInTutorial && LeaderboardController.Instance != null)
				{
					LeaderboardController.Instance.TimeIsUp();
				}

				if (OnTimeIsRunning != null)
				{
					OnTimeIsRunning(false);
				}
			}
		}
	}

	private IEnumerator SetUniversalTime() 
	{
		DebugController.Log("#### SetUniversalTime");

		DateTime timeNow = DateTime.UtcNow;
		WWW www = new WWW("http://nist.time.gov/actualtime.cgi");
		yield return www;

		if (string.IsNullOrEmpty(www.error)) 
		{
			// Takes the text between time=" and the next quote. Dividing it by 1000 and adding it
			// as milliseconds since 1970 treats it as microseconds, so 1,000,000 becomes one
			// second after the epoch.
			string time = System.Text.RegularExpressions.Regex.Match(www.text, @"(?<=\btime="")[^""]*").Value;
			double milliseconds = Convert.ToInt64(time) / 1000.0;
			timeNow = new DateTime(1970, 1, 1).AddMilliseconds(milliseconds);
		}
		else 
		{
			// On error the flag stays false and listeners receive the device's UTC clock, so
			// UpdateUTCTime never advances the value.
			if (OnServerTimeAvailable != null) 
			{
				serverTimeIsAvailable = false;
				DebugController.Log("### TimeController - OnServerTimeAvailable false");
				OnServerTimeAvailable(false, timeNow);
			}
			yield break;
		}

		// The result is published only after waiting for the end of the frame.
		yield return new WaitForEndOfFrame();

		CurrentServerUTCTime = timeNow;
		serverTimeIsAvailable = true;
		DebugController.Log("### TimeController - OnServerTimeAvailable true: " + CurrentServerUTCTime);
		if (OnServerTimeAvailable != null) 
		{
			OnServerTimeAvailable(true, CurrentServerUTCTime);
		}
	}

	private IEnumerator UpdateUTCTime() 
	{
		while (true) 
		{
			// Each pass adds one second, and the outer loop rechecks availability once a second
			// until the fetch succeeds.
			while (serverTimeIsAvailable) 
			{
				CurrentServerUTCTime = CurrentServerUTCTime.AddSeconds(1);
				yield return new WaitForSeconds(1.0f);
			}
			yield return new WaitForSeconds(1.0f);
		}
	}

	public bool ServerTimeIsAvailable 
	{
		get 
		{
			return serverTimeIsAvailable;
		}
	}
}
