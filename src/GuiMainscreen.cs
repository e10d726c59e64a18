/*
 * Handles the main menu buttons: each one logs an analytics event and then asks MainUIController
 * to open its screen, with the lobby buttons passing a room name or a friend to invite along with
 * the screen. Awake stores the component in a static Instance for other code to reach. While
 * enabled it follows the network offline state, showing an offline indicator and switching the
 * play button between its online and offline sprites.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class GuiMainscreen : MonoBehaviour
{
	/// <summary>
	/// Set in Awake, so it refers to the last instance that woke.
	/// </summary>
	public static GuiMainscreen Instance;
    #region GAMEOBJEKTS
    [SerializeField]
    private GameObject goOfflineMode;
    [SerializeField]
    private Image imagePlayButton;
    [SerializeField]
    private Sprite spriteButtonOnline;
    [SerializeField]
    private Sprite spriteButtonOffline;
    #endregion

	public delegate void OnGameMenuOpenedHandler(GameScreen gameScreen);
	public static event OnGameMenuOpenedHandler OnGameMenuOpened;

    #region ButtonActions

    public void ActionOpenHeroMenu()
    {
		AnalyticsController.Instance.LogEvent("MainScreenAction", "Action", "OpenHeroMenu");

        MainUIController.Instance.OpenScreen(GameScreen.Hero);
    }

    public void ActionOpenForgeMenu()
    {
		AnalyticsController.Instance.LogEvent("MainScreenAction", "Action", "OpenForgeMenu");

        MainUIController.Instance.OpenScreen(GameScreen.Forge);
    }

    public void ActionOpenShopMenu()
    {
		AnalyticsController.Instance.LogEvent("MainScreenAction", "Action", "OpenShopMenu");

        MainUIController.Instance.OpenScreen(GameScreen.ShopMenu);
    }
	
	public void ActionOpenTavernMenu()
	{
		AnalyticsController.Instance.LogEvent("MainScreenAction", "Action", "OpenTavernMenu");
		MainUIController.Instance.OpenScreen(GameScreen.Tavern);
	}

    public void ActionOpenOptionMenu()
    {
		AnalyticsController.Instance.LogEvent("MainScreenAction", "Action", "OpenOptionMenu");

        MainUIController.Instance.OpenScreen(GameScreen.Options);
    }

    /// <summary>
    /// The optional room name is passed through unchanged; the default is an empty string.
    /// </summary>
    public void ActionOpenLobby(string roomName = "")
    {
		AnalyticsController.Instance.LogEvent("MainScreenAction", "Action", "OpenLobbyMenu");

		MainUIController.Instance.OpenScreen(GameScreen.Lobby, roomName);
	}
	/// <summary>
	/// Opens the lobby with the friend's PlayerData in place of a room name, and logs no analytics
	/// event.
	/// </summary>
	public void ActionOpenLobbyAndInviteFriend(PlayerData playerData)
	{
		MainUIController.Instance.OpenScreen(GameScreen.Lobby, playerData);
	}
	#endregion

	#region MONOBEHAVIOUR

	void Awake()
	{
		Instance = this;
	}

	void OnEnable()
	{
		NetworkController.OnPlayerIsOffline += HandleOnPlayerIsOffline;

		// Applies the current mode right away, so the screen is correct before any offline event
		// arrives.
		HandleOnPlayerIsOffline(NetworkController.Instance.UseOfflineMode);
	}

	void OnDisable()
	{
		NetworkController.OnPlayerIsOffline -= HandleOnPlayerIsOffline;
	}
	#endregion

	#region HANDLE_BUTTONS

	/// <summary>
	/// Indicator and sprite always change together: offline shows the indicator and the offline
	/// sprite, and online hides it and restores the online sprite.
	/// </summary>
	private void HandleOnPlayerIsOffline(bool isOffline)
	{
		goOfflineMode.SetActive(isOffline);

		if (isOffline)
		{
			imagePlayButton.sprite = spriteButtonOffline;
		}
		else
		{
			imagePlayButton.sprite = spriteButtonOnline;
		}
	}
	#endregion
}
