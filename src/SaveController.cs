/*
 * Coordinates saving and loading of game state across many singleton controllers, each through its
 * own SaveValues and LoadValues methods. Local data goes to PlayerPrefs, with optional cloud saves
 * on Android and iPhone. Start loads from an empty SaveGame after 0.5 s. Save does nothing until a
 * load has finished. A cloud save passed to LoadCloudSave is applied only when it holds more play
 * time than the local game, and even then only after the player confirms through
 * OverrideLocalSaveWithCloud. Loading also drives server registration or login once a device id is
 * known.
 */
using System;
using System.Text;
using UnityEngine;

public class SaveController : MonoBehaviour
{
	public static SaveController Instance;
	public delegate void SaveGameLoadedHandler();
	public static event SaveGameLoadedHandler OnSaveGameLoaded;

	#region private fields

	private Audio audioSystem;

	/// <summary>
	/// Set once Register has been requested. A player id arriving later in the same session then
	/// skips the separate Login call.
	/// </summary>
	private bool isRegistered;

	// until our device id is known we can't load our profile, since only the server knows what profile the device_id belongs to
	private bool isPlayerRegisteredOrInOfflineMode;

	public bool SavegameLoaded
	{ 
		get;
		private set;
	}

	/// <summary>
	/// Play time is the ticks stored with the save plus the time since the last load. For example,
	/// 60 min stored and a save made 15 min after loading gives 75 min.
	/// </summary>
	private DateTime timeWhenSaveGameWasLoaded = System.DateTime.MinValue;
	private Int64 ticksTimePlayedInSaveGame = 0;

	#endregion
	
	#region Save

	private SaveGame currentSaveGame;
	
	/// <summary>
	///  CloudSave is active if 1 in PlayerPrefs
	/// </summary>
	public bool IsCloudSaveEnabled()
	{
		// Any stored value other than 1, including the default 0 when the key is unset, counts as
		// disabled.
		return PlayerPrefs.GetInt("CloudSave", 0) == 1;
	}

	public void EnableCloudSave(bool active)
	{
		// The preference is stored on every platform. On iPhone, disabling only stores the
		// preference. On other platforms it is stored but nothing is synced.
		PlayerPrefs.SetInt("CloudSave", active ? 1 : 0);

		switch (Application.platform)
		{
			// Android
            case RuntimePlatform.Android:
                if (active)
				{
					GooglePlayConnection.Instance.Connect();
				}
				else
				{
					GooglePlayConnection.Instance.Disconnect();
				}
				break;
				
			// Apple
            case RuntimePlatform.IPhonePlayer:
                if (active)
                {
                    iCloudManager.Instance.init();
                }
				break;
				
			default:
                DebugController.LogWarning("No Sync for '" + Application.platform + "' integrated!");
				break;
		}
	}

    public void SyncCloudSave()
    {
        switch (Application.platform)
        {
            case RuntimePlatform.Android:
                CloudSaveAndroid.RequestSaveGame();
                break;

            case RuntimePlatform.IPhonePlayer:
                CloudSaveIOS.RequestSaveGames();
                break;

            default:
                DebugController.LogWarning( "No Sync for '" + Application.platform + "' integrated!" );
                break;
        }
    }

	public void Save()
	{
		// Without this guard, a pause before the first load would overwrite stored data with
		// values that were never loaded.
		if( !this.SavegameLoaded )
		{
			return;
		}

		this.currentSaveGame = new SaveGame();
		this.currentSaveGame.PlayerData = Player.Instance.SaveValues();
		this.currentSaveGame.UpgradeData = UpgradeController.Instance.SaveValues();
		this.currentSaveGame.HeroSkillData = HeroSkillController.Instance.SaveValues();
		this.currentSaveGame.LegionData = LegionController.Instance.SaveValues();
		this.currentSaveGame.IabData = IABController.Instance.SaveValues();
		this.currentSaveGame.BuffData = BuffController.Instance.SaveValues();
		this.currentSaveGame.MissionData = MissionController.Instance.SaveValues();
		this.currentSaveGame.PlayerStatsData = PlayerStats.Instance.SaveValues();
		this.currentSaveGame.TutorialData = TutorialController.Instance.SaveValues();
		this.currentSaveGame.OptionData = OptionController.Instance.SaveValues();
		GameState.Instance.SaveValues();
		FriendsController.Instance.SaveValues();

		if (this.audioSystem != null)
			this.audioSystem.SaveValues();
		// The result is in ticks (100 ns each) and is also written to PlayerPrefs, where LoadSave
		// reads it back.
		TimeSpan currSaveGameTimePlayed = System.DateTime.Now.Subtract( timeWhenSaveGameWasLoaded );
		this.currentSaveGame.PlayedTime = (Int64) currSaveGameTimePlayed.Ticks + ticksTimePlayedInSaveGame;
		PlayerPrefs.SetString( "PlayedTime", currentSaveGame.PlayedTime.ToString() );

		// Flushes PlayerPrefs to disk, including the strings controllers such as PlayerStats wrote
		// during their SaveValues calls.
		PlayerPrefs.Save();
        DebugController.Log("Game saved local!");
		
		if(this.IsCloudSaveEnabled())
		{

			// The cloud copy is made after the local save, so both hold the same SaveGame.
			this.SaveToCloud( this.currentSaveGame );
		}

	}
	
	public void LoadCloudSave( SaveGame saveGame )
	{
		// Marking the save as cloud-sourced makes LoadSave take the play-time comparison path
		// instead of applying the data.
		saveGame.IsCloudSave = true;
		this.LoadSave( saveGame );
	}
	
	[ContextMenu("TestSave")]
	private void TestSave()
	{
		this.Save();
		// Keeps the just-built SaveGame for TestLoadFromCloud to reload in the Windows editor.
		this.testCloudSaveGame = this.currentSaveGame;
	}
	
	[ContextMenu("TestLoadFromCloud")]
	private void TestLoadFromCloud()
	{
		switch( Application.platform )
		{
			case RuntimePlatform.WindowsEditor:
				if( this.testCloudSaveGame != null )
				{
					// isOverride is true, so the stored save is applied without the play-time
					// check.
					this.LoadSave( this.testCloudSaveGame, true );
				}
				break;
			case RuntimePlatform.Android:
                    DebugController.Log("Show load cloud save");
				SA_Singleton<GooglePlaySavedGamesManager>.Instance.ShowSavedGamesUI( "Tiny Armies Saves", 2, true, true );
				break;
				
			case RuntimePlatform.IPhonePlayer:
                break;
			
			default:
                DebugController.LogWarning("No Sync for '" + Application.platform + "' integrated!");
				break;
		}
	}

	// For testing purposes
	private SaveGame testCloudSaveGame;
    #endregion

	#region CloudSave override

	/// <summary>
	/// Called by GUI
	/// </summary>
	/// <param name="doOverride">If set to <c>true</c> do override.</param>
	public void OverrideLocalSaveWithCloud( bool doOverride )
	{
		// Clears any prompt waiting for the base screen, since the player has already answered.
		this.showOverrideFeedback = false;

		if( doOverride )
		{
			if( this.saveFromCloud != null )
			{
				this.LoadSave( this.saveFromCloud, true );
			}
		}
		else
		{
			// Declining drops the parked cloud save, so a later call with true finds nothing to
			// load.
			this.saveFromCloud = null;
		}
	}

	private SaveGame saveFromCloud;

	private bool showOverrideFeedback;

	#endregion

    #region Control functions

	private void Awake()
	{
		Instance = this;
    }

    private void OnEnable()
    {
        ServerCommunicationController.OnPlayerRegistered += HandleOnPlayerRegistered;
        ServerCommunicationController.OnPlayerRegisteredFailed += HandleOnPlayerRegisteredFailed;
		GameState.OnDeviceIdFetched += HandleOnDeviceIdFetched;
		MainUIController.OnGameScreenChanged += HandleOnGameScreenChanged;
	}

	private void OnDisable()
    {
        ServerCommunicationController.OnPlayerRegistered -= HandleOnPlayerRegistered;
        ServerCommunicationController.OnPlayerRegisteredFailed -= HandleOnPlayerRegisteredFailed;
		GameState.OnDeviceIdFetched -= HandleOnDeviceIdFetched;
		MainUIController.OnGameScreenChanged -= HandleOnGameScreenChanged;
    }
	
	private void Start()
	{
		this.audioSystem = AudioLocator.GetAudio();

		// The delay gives other controllers time to set up their Instance fields before LoadSave
		// calls into them.
		Invoke( "LoadSave", 0.5f );
	}

	private void OnApplicationPause( bool pause )
	{
		// If the application is paused --> save.
		// This allows saving on system side exits and start of other apps via home button
		if( pause )
		{
			// Saving on pause covers exits via the home button or the system. Save itself returns
			// early if nothing has been loaded yet.
			this.Save();
		}
		else
		{
			if( this.SavegameLoaded )
			{
				// On resume the game reloads from local storage, but only if a load had already
				// succeeded before.
				Invoke( "LoadSave", 0.5f );
			}
		}
	}
    #endregion

    #region CloudSave functions

	private void SaveToCloud( SaveGame saveGame )
	{
		switch( Application.platform )
		{
			case RuntimePlatform.Android:
			// The Windows editor uses the Android cloud path.
			case RuntimePlatform.WindowsEditor:
				CloudSaveAndroid.SaveGame( saveGame );
				break;
				
			case RuntimePlatform.IPhonePlayer:
			    CloudSaveIOS.SaveGame(saveGame);
                break;
                
			default:
                DebugController.LogWarning("No Sync for '" + Application.platform + "' integrated!");
				break;
		}
	}
	#endregion

	#region Load

	private void LoadSave()
	{
		this.LoadSave( new SaveGame() );
	}
	
	private void LoadSave( SaveGame saveGame, bool isOverride = false )
	{
		// A cloud save is never applied on this path; it may only be parked for the player to
		// confirm.
		if( !isOverride && saveGame.IsCloudSave )
		{
			// The prompt can be turned off with the ShowOverrideCloudSave preference, which
			// defaults to 1. It is also skipped while no local play time is known.
			if( PlayerPrefs.GetInt("ShowOverrideCloudSave", 1) == 1 && ticksTimePlayedInSaveGame > 0) 
			{

				// Local time is the stored ticks plus the time since loading. With 60 min stored
				// and loaded 10 min ago, local time is 70 min: a 90 min cloud save triggers the
				// prompt, while a 50 min one is ignored.
				if( saveGame.PlayedTime > (Int64) System.DateTime.Now.Subtract( timeWhenSaveGameWasLoaded ).Ticks + ticksTimePlayedInSaveGame )
				{
					this.saveFromCloud = saveGame;

					// Outside the base screen, the prompt is deferred until
					// HandleOnGameScreenChanged sees the base screen again.
					if( MainUIController.Instance.CurrentGameScreen == GameScreen.BASE )
					{
						UIFeedbackController.Instance.OpenFeedbackScreen( FeedbackScreen.OverrideWithCloudSave );
					}
					else
					{
						this.showOverrideFeedback = true;
					}
				}
			}
			return;
		}

		// Player loads first because UpgradeController needs the current nation type from it.
		Player.Instance.LoadValues( saveGame.PlayerData );
		UpgradeController.Instance.LoadValues( Player.Instance.CurrentNation.GetNationType(), saveGame.UpgradeData );
		HeroSkillController.Instance.LoadValues( saveGame.HeroSkillData );
		LegionController.Instance.LoadValues( saveGame.LegionData );
		IABController.Instance.LoadValues( saveGame.IabData );
		BuffController.Instance.LoadValues( saveGame.BuffData );
		MissionController.Instance.LoadValues( saveGame.MissionData );
		GameState.Instance.LoadValues();
		PlayerStats.Instance.LoadValues( saveGame.PlayerStatsData );
		TutorialController.Instance.LoadValues( saveGame.TutorialData );
		OptionController.Instance.LoadValues( saveGame.OptionData );
		FriendsController.Instance.LoadValues();

		// If the device id is already known, the player is registered or logged in now. Otherwise
		// GameState fetches it, and HandleOnDeviceIdFetched continues from there.
		if( !string.IsNullOrEmpty( GameState.Instance.DeviceId ) )
		{
			HandleOnPlayerRegistered( GameState.Instance.MHeroId );
		}
		else
		{
			GameState.Instance.LoadDeviceID();
		}

		// Local loads take play time from PlayerPrefs, defaulting to "0". An override takes the
		// cloud save's time and stores it. Int64.Parse throws if the stored string is not a
		// number.
		string ptString = PlayerPrefs.GetString( "PlayedTime", "0" );
		if( isOverride )
		{
			ptString = saveGame.PlayedTime.ToString();
			PlayerPrefs.SetString( "PlayedTime", ptString );
		}
		this.ticksTimePlayedInSaveGame = Int64.Parse( ptString );
		// The flag is set before listeners are notified, so a listener that calls Save is not
		// blocked by the guard in Save.
		this.SavegameLoaded = true;

		if( OnSaveGameLoaded != null )
		{
			OnSaveGameLoaded();
		}

		DebugController.Log( "Game Loaded!" );
		// Resets the session start, so play time counts from this load onward.
		this.timeWhenSaveGameWasLoaded = System.DateTime.Now;
        Balancing.Instance.LoadBalancingData();
	}
	#endregion

    #region EventHandler

    private void HandleOnGameScreenChanged(GameScreen gameScreen)
	{
		// A deferred override prompt is shown only on the base screen and only outside the
		// tutorial. After that it is cleared.
		if( gameScreen == GameScreen.BASE
			&& TutorialController.Instance != null
			&& !TutorialController.Instance.IsInTutorial )
		{
			if( this.showOverrideFeedback )
			{
				UIFeedbackController.Instance.OpenFeedbackScreen( FeedbackScreen.OverrideWithCloudSave );
				this.showOverrideFeedback = false;
			}
		}
	}

	private void HandleOnDeviceIdFetched( string deviceId )
	{
		GameState.Instance.DeviceId = deviceId;
        // Once the device id is fetched, registration goes ahead with whatever player id GameState
        // holds.
        HandleOnPlayerRegistered(GameState.Instance.MHeroId);
    }
    #endregion

    #region Register

	/// <summary>
	/// Handles the on player registered.
	/// </summary>
	/// <param name="playerId"></param>
	private void HandleOnPlayerRegistered( string playerId)
	{
		// After the first success or failure, further registration events are ignored for the rest
		// of the component's life.
		if( this.isPlayerRegisteredOrInOfflineMode )
		{
			return;
		}

		// An empty id or "-1" asks the server to register a new player. Any other id is adopted
		// and, unless Register was already requested in this session, a Login is requested.
		if (string.IsNullOrEmpty(playerId) || string.Equals(playerId,"-1"))
		{
			ServerCommunicationController.Instance.Register();
			this.isRegistered = true;
		}
        else
        {
            if (!this.isRegistered)
            {
                ServerCommunicationController.Instance.Login();
            }

            GameState.Instance.MHeroId = playerId;
            this.isPlayerRegisteredOrInOfflineMode = true;
        }
	}

	/// <summary>
	/// Handles the on player registered failed.
	/// </summary>
	private void HandleOnPlayerRegisteredFailed()
	{
		if( this.isPlayerRegisteredOrInOfflineMode )
		{
			return;
		}

        // A failed registration sets the id to "-1" and the game continues without a server
        // account.
        GameState.Instance.MHeroId = "-1";
        this.isPlayerRegisteredOrInOfflineMode = true;
    }
	#endregion
}

/// <summary>
/// Carries one snapshot of all controller data as JSON, plus play time in ticks, where -1 means
/// unknown. It converts to and from UTF-8 JSON bytes for cloud storage.
/// </summary>
public class SaveGame
{
    #region SaveGame

    public JSONObject PlayerData;
    public JSONObject UpgradeData;
    public JSONObject HeroSkillData;
    public JSONObject LegionData;
    public JSONObject IabData;
    public JSONObject BuffData;
    public JSONObject MissionData;
    public JSONObject GameStateData;
    public JSONObject PlayerStatsData;
    public JSONObject TutorialData;
    public JSONObject OptionData;

    /// <summary>
    /// LoadCloudSave sets this flag, and it makes LoadSave compare play time instead of applying
    /// the data.
    /// </summary>
    public bool IsCloudSave;

    public Int64 PlayedTime = -1;
    #endregion
    #region Serialization

    public JSONObject SerializeData()
    {
        JSONObject jsonData = new JSONObject();
        jsonData.AddField("PlayerData", this.PlayerData);
        jsonData.AddField("UpgradeData", this.UpgradeData);
        jsonData.AddField("HeroSkillData", this.HeroSkillData);
        jsonData.AddField("LegionData", this.LegionData);
        jsonData.AddField("IabData", this.IabData);
        jsonData.AddField("BuffData", this.BuffData);
        jsonData.AddField("MissionData", this.MissionData);
        jsonData.AddField("GameStateData", this.GameStateData);
        jsonData.AddField("PlayerStatsData", this.PlayerStatsData);
        jsonData.AddField("TutorialData", this.TutorialData);
        jsonData.AddField("OptionData", this.OptionData);
        // The JSON key is PlayTime rather than PlayedTime. DeserializeData reads back the same
        // key.
        jsonData.AddField("PlayTime", this.PlayedTime);

        return jsonData;
    }

    public byte[] SerializeByteData()
    {
        JSONObject jsonData = this.SerializeData();
        // The serialized JSON text is encoded as UTF-8. DeserializeByteData reverses this.
        byte[] bytes = Encoding.UTF8.GetBytes(jsonData.ToString());
        return bytes;
    }

    public bool DeserializeData(JSONObject jsonData)
    {
        // Returns false for null input and true otherwise. Missing fields come back as whatever
        // GetField returns for an absent key.
        if (jsonData == null)
        {
            return false;
        }

        this.PlayerData = jsonData.GetField("PlayerData");
        this.UpgradeData = jsonData.GetField("UpgradeData");
        this.HeroSkillData = jsonData.GetField("HeroSkillData");
        this.LegionData = jsonData.GetField("LegionData");
        this.IabData = jsonData.GetField("IabData");
        this.BuffData = jsonData.GetField("BuffData");
        this.MissionData = jsonData.GetField("MissionData");
        this.GameStateData = jsonData.GetField("GameStateData");
        this.PlayerStatsData = jsonData.GetField("PlayerStatsData");
        this.TutorialData = jsonData.GetField("TutorialData");
        this.OptionData = jsonData.GetField("OptionData");
        // Play time falls back to -1 when the key is missing.
        jsonData.GetField(out this.PlayedTime, "PlayTime", -1L);

        return true;
    }

    public bool DeserializeByteData(byte[] bytes)
    {
        string jsonString = Encoding.UTF8.GetString(bytes);

        // An empty byte array decodes to an empty string and returns false before any JSON
        // parsing.
        if (string.IsNullOrEmpty(jsonString))
        {
            return false;
        }

        JSONObject jsonData = new JSONObject(jsonString);
        return this.DeserializeData(jsonData);
    }
    #endregion
}
