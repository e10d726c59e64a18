/*
 * Persistent singleton that switches the menu UI between game screens by toggling serialized panel
 * objects. OpenScreen hides the overlay panels, handles a tutorial redirect and sets
 * CurrentGameScreen, then calls the matching Show method. The CurrentGameScreen setter enables the
 * GraphicRaycaster on every screen except Battle and Loading and raises OnGameScreenChanged. Save
 * loading, application pause and the Escape key all route through OpenScreen, and other components
 * such as LogoAnimationCanvas react to the screen-change event.
 */
using UnityEngine;
using UnityEngine.UI;

public class MainUIController : MonoBehaviour
{
	public static MainUIController Instance;

	[SerializeField]
	private GameObject PanelMainScreen;

	[SerializeField]
	private GameObject PanelBarTop;

	[SerializeField]
	private GameObject Background;

	[SerializeField]
	private GameObject PanelLobbyScreen;

	[SerializeField]
	private GameObject PanelTavernScreen;

	[SerializeField]
	private GameObject PanelHeroScreen;

	[SerializeField]
	private GameObject PanelForgeScreen;

	[SerializeField]
	private GameObject PanelShopScreen;

	[SerializeField]
	private GameObject PanelShopMenuScreen;

	[SerializeField]
	private GameObject PanelOptionScreen;

	[SerializeField]
	private GameObject WaitingSpinner;

	/// <summary>
	/// Starts at Loading, so a first OpenScreen(Loading) raises no change event.
	/// </summary>
	private GameScreen currentGameScreen = GameScreen.Loading;
	private GraphicRaycaster graphicRaycaster;

	public delegate void OnGameScreenChangedHandler(GameScreen gameScreen);

	public static event OnGameScreenChangedHandler OnGameScreenChanged;

	public GameScreen CurrentGameScreen
	{
		get
		{
			return currentGameScreen;
		}
		private set
		{
			if (currentGameScreen == value)
			{
				return;
			}

			currentGameScreen = value;
			// Disabling the raycaster makes this canvas ignore UI clicks and touches during Battle
			// and Loading.
			graphicRaycaster.enabled = !(currentGameScreen == GameScreen.Battle || currentGameScreen == GameScreen.Loading);

			if (OnGameScreenChanged != null)
			{
				OnGameScreenChanged(currentGameScreen);
			}
		}
	}

	#region Unity Callbacks

	private void Awake()
	{
		Instance = this;
		graphicRaycaster = GetComponent<GraphicRaycaster>();
		// Stays off until a screen other than Battle or Loading is set through the property.
		graphicRaycaster.enabled = false;

		DontDestroyOnLoad(gameObject);
		// Keeps the device screen from dimming or sleeping.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
	}

	private void OnEnable()
	{
		SaveController.OnSaveGameLoaded += HandleOnSaveGameLoaded;
		NetworkController.OnConnectToRoom += OnConnectToRoom;
		// Calls ShowLoadingScreen directly, so the state and the event are left untouched.
		ShowLoadingScreen();
	}

	private void OnDisable()
	{
		SaveController.OnSaveGameLoaded -= HandleOnSaveGameLoaded;
		NetworkController.OnConnectToRoom -= OnConnectToRoom;
	}

	private void OnApplicationPause(bool pause)
	{
		// Pausing outside Battle and Shop switches to Loading, which hides the main panels and
		// disables input.
		if (pause && currentGameScreen != GameScreen.Battle && currentGameScreen != GameScreen.Shop)
		{
			OpenScreen(GameScreen.Loading);
		}
	}

	private void Update()
	{
		if (Input.GetKeyUp(KeyCode.Escape))
		{
			// in game
			if (PhotonNetwork.inRoom && currentGameScreen == GameScreen.Battle)
			{
				// In a battle, Escape offers to leave only after tutorial step 3 and when a
				// GUIController exists.
				if (TutorialController.Instance.CurrentTutorialStep > 3 && GUIController.Instance != null)
				{
					GUIController.Instance.ShowLeaveGame();
				}
			}
			else
			{
				// some window is open ?
				if (UIFeedbackController.Instance.GetCurrentFeedbackScreen() != FeedbackScreen.None)
				{
					UIFeedbackController.Instance.CloseAllFeedbackScreens();
					return;
				}

				// lobby > main screen
				if (currentGameScreen == GameScreen.MainScreen)
				{
					UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.ExitGame);
				}
				else
				{
					OpenScreen(GameScreen.MainScreen);
				}
			}
		}
	}

	#endregion

	private void OnConnectToRoom()
	{
	}

	private void ShowMainScreen()
	{
		PanelLobbyScreen.SetActive(false);
		PanelMainScreen.SetActive(true);
		PanelBarTop.SetActive(true);
		Background.SetActive(true);
	}

	public void ShowWaitingSpinner()
	{
		WaitingSpinner.SetActive(true);
	}

	public void HideWaitingSpinner()
	{
		WaitingSpinner.SetActive(false);
	}

	private void HandleOnSaveGameLoaded()
	{
		// Tutorial steps 0 and 2 go straight to Battle. Otherwise the main screen opens only if
		// the UI is still on Loading, so a screen already reached is kept.
		if (TutorialController.Instance.CurrentTutorialStep == 0 || TutorialController.Instance.CurrentTutorialStep == 2)
		{
			OpenScreen(GameScreen.Battle);
		}
		else
		{
			if (CurrentGameScreen == GameScreen.Loading)
			{
				OpenScreen(GameScreen.MainScreen);
			}
		}
	}

	private void OnNetworkLeaveChannel()
	{
		Debug.Log("OnNetworkLeaveChannel -> MainUI");
		ShowMainScreen();
	}

	public void OpenScreen(GameScreen gameScreen, object parameter = null)
	{
		// Overlays close before the tutorial check, so the redirect below also hides them.
		CloseScreens();

		// In tutorial step 1, asking for the lobby moves the tutorial to step 2 and starts the
		// in-game tutorial. It returns without changing CurrentGameScreen or showing the lobby.
		if (TutorialController.Instance.CurrentTutorialStep == 1 && gameScreen == GameScreen.Lobby)
		{
			TutorialController.Instance.CurrentTutorialStep = 2;
			TutorialController.Instance.StartInGameTutorial();
			graphicRaycaster.enabled = false;

			return;
		}

		// The state and event are updated before any panel is shown.
		CurrentGameScreen = gameScreen;
		switch (gameScreen)
		{
			case GameScreen.MainScreen:
				ShowMainScreen();
				break;
			case GameScreen.Lobby:
				ShowLobbyScreen(parameter);
				break;
			case GameScreen.Hero:
				ShowHeroScreen();
				break;
			case GameScreen.Forge:
				ShowForgeScreen();
				break;
			case GameScreen.Shop:
				ShowShopScreen(parameter);
				break;
			case GameScreen.ShopMenu:
				ShowShopMenuScreen();
				break;
			case GameScreen.Tavern:
				ShowTavernScreen();
				break;
			case GameScreen.Options:
				ShowOptionsScreen();
				break;
			case GameScreen.Battle:
				ShowBattleScreen();
				break;
			case GameScreen.Loading:
				ShowLoadingScreen();
				break;
			case GameScreen.Waiting:
				ShowWaitingScreen();
				break;
			default:
				// currentGameScreen already equals gameScreen at this point.
				Debug.LogWarning("No Screen of type '" + currentGameScreen + "' found!");
				break;
		}
	}

	/// <summary>
	/// Leaves PanelMainScreen, PanelBarTop and Background to the Show methods.
	/// </summary>
	public void CloseScreens()
	{
		PanelLobbyScreen.SetActive(false);
		PanelHeroScreen.SetActive(false);
		PanelForgeScreen.SetActive(false);
		PanelShopScreen.SetActive(false);
		PanelShopMenuScreen.SetActive(false);
		PanelOptionScreen.SetActive(false);
		PanelTavernScreen.SetActive(false);
		WaitingSpinner.SetActive(false);
	}

	private void ShowLobbyScreen(object parameter)
	{
		PanelMainScreen.SetActive(false);
		PanelBarTop.SetActive(true);
		Background.SetActive(true);
		PanelLobbyScreen.SetActive(true);

		GuiLobbyMenu guiLobbyMenu = PanelLobbyScreen.GetComponent<GuiLobbyMenu>();
		// A PlayerData parameter invites that player. A null or empty string joins a room, and a
		// non-empty string initialises the lobby for that room name. Other parameter types only
		// show the panel.
		if (parameter != null)
		{
			if (parameter is PlayerData)
			{
				guiLobbyMenu.ActionInvitePlayer((PlayerData)parameter);
			}

			if (parameter is string)
			{
				if (string.IsNullOrEmpty((string)parameter))
				{
					guiLobbyMenu.ActionJoinRoom();
				}
				else
				{
					guiLobbyMenu.InitLobbyForRoom((string)parameter);
				}
			}
		}
		else
		{
			guiLobbyMenu.ActionJoinRoom();
		}
	}

	private void ShowHeroScreen()
	{
		PanelMainScreen.SetActive(false);
		PanelBarTop.SetActive(true);
		Background.SetActive(true);

		PanelHeroScreen.SetActive(true);
	}

	private void ShowForgeScreen()
	{
		PanelMainScreen.SetActive(false);
		PanelBarTop.SetActive(true);
		Background.SetActive(true);

		PanelForgeScreen.SetActive(true);
	}

	private void ShowTavernScreen()
	{
		PanelMainScreen.SetActive(false);
		PanelBarTop.SetActive(true);
		Background.SetActive(true);

		PanelTavernScreen.SetActive(true);
	}

	private void ShowShopScreen(object param)
	{
		PanelMainScreen.SetActive(false);
		PanelBarTop.SetActive(true);
		Background.SetActive(true);

		PanelShopScreen.SetActive(true);

		// Only an IabShopType parameter opens a shop tab, always with the All filter, and unlisted
		// values open Packages. Any other parameter leaves the panel open without calling
		// OpenShop.
		if (param is Enums.IabShopType)
		{
			var shopType = (Enums.IabShopType)param;
			switch (shopType)
			{
				case Enums.IabShopType.Currency:
					GuiIabShop.Instance.OpenShop(Enums.IabShopType.Currency, Enums.InappShopFilter.All);
					break;
				case Enums.IabShopType.Legions:
					GuiIabShop.Instance.OpenShop(Enums.IabShopType.Legions, Enums.InappShopFilter.All);
					break;
				case Enums.IabShopType.Buffs:
					GuiIabShop.Instance.OpenShop(Enums.IabShopType.Buffs, Enums.InappShopFilter.All);
					break;
				case Enums.IabShopType.Packages:
					GuiIabShop.Instance.OpenShop(Enums.IabShopType.Packages, Enums.InappShopFilter.All);
					break;
				default:
					GuiIabShop.Instance.OpenShop(Enums.IabShopType.Packages, Enums.InappShopFilter.All);
					break;
			}
		}
	}

	private void ShowShopMenuScreen()
	{
		PanelMainScreen.SetActive(false);
		PanelBarTop.SetActive(true);
		Background.SetActive(true);

		PanelShopMenuScreen.SetActive(true);
	}

	private void ShowOptionsScreen()
	{
		PanelMainScreen.SetActive(false);
		PanelBarTop.SetActive(true);
		Background.SetActive(true);

		PanelOptionScreen.SetActive(true);
		// Every opening of the options screen calls ChangedNotificationSettings(true).
		RemoteNotificationController.Instance.ChangedNotificationSettings(true);
	}

	private void ShowBattleScreen()
	{
		PanelMainScreen.SetActive(false);
		PanelBarTop.SetActive(false);
		Background.SetActive(false);
	}

	private void ShowLoadingScreen()
	{
		PanelMainScreen.SetActive(false);
		PanelBarTop.SetActive(false);
		Background.SetActive(false);
	}

	/// <summary>
	/// Unlike Battle and Loading, Background is left in whatever state it was.
	/// </summary>
	private void ShowWaitingScreen()
	{
		PanelMainScreen.SetActive(false);
		PanelBarTop.SetActive(false);
	}
}
