/*
 * Opens and closes a fixed set of feedback screens by activating or deactivating scene objects
 * chosen from a FeedbackScreen value. The current screen is kept in a property that reports every
 * change. A static Instance points at the most recently awakened controller. Open and close calls
 * raise static events in a set order: first the change notification from the property setter, then
 * the opened or closed event. Screens that need data take it through an untyped param and are
 * initialised with it after activation.
 */
using UnityEngine;

public class UIFeedbackController : MonoBehaviour {

	public static UIFeedbackController Instance;

	[SerializeField]
	private GameObject CreateOwnRoom;
	[SerializeField]
	private GameObject ExitScreen;
	[SerializeField]
	private GameObject PlayerName;
	[SerializeField]
	private GameObject IABPackageInfo;
	[SerializeField]
	private GameObject NotEnoughCurrency;
	[SerializeField]
	private GameObject NotInternetConnection;
	[SerializeField]
	private GameObject SwitchHost;
	[SerializeField]
	private GameObject FacebookConnect;
	[SerializeField]
	private GameObject FacebookInvite;
	[SerializeField]
	private GameObject BuffOverview;
	[SerializeField]
	private GameObject ShopBought;

	[SerializeField]
	private GameObject ShopError;

	[SerializeField]
	private GameObject ShopRestore;
	[SerializeField]
	private GameObject OverrideSave;

	/// <summary>
	/// Backing field for CurrentFeedbackScreen; only assignments through the property raise
	/// OnFeedbackScreenChanged.
	/// </summary>
	private FeedbackScreen currentFeedbackScreen;

	public FeedbackScreen CurrentFeedbackScreen
	{
		get { return currentFeedbackScreen; }
		// Fires on every assignment, even when the value does not change; e.g. setting None twice
		// notifies listeners twice.
		private set
		{
			currentFeedbackScreen = value;
			if (OnFeedbackScreenChanged != null)
			{
				OnFeedbackScreenChanged(currentFeedbackScreen);
			}
		}
	}

	public static event OnFeedbackScreenChangedHandler OnFeedbackScreenChanged;

	public static event OnFeedbackScreenOpenedHandler OnFeedbackScreenOpened;

	public static event OnFeedbackScreenClosedHandler OnFeedbackScreenClosed;

	public delegate void OnFeedbackScreenChangedHandler(FeedbackScreen feedbackScreen);

	public delegate void OnFeedbackScreenClosedHandler();

	public delegate void OnFeedbackScreenOpenedHandler();

	private void Awake()
	{
		Instance = this;
	}

	public FeedbackScreen GetCurrentFeedbackScreen()
	{
		return currentFeedbackScreen;
	}

	public void OpenFeedbackScreen (FeedbackScreen feedbackScreen, object param = null)
	{
		// The screen is recorded before it is opened; a handler that rejects its param sets it
		// back to None, so listeners can get two change events from one call.
		CurrentFeedbackScreen = feedbackScreen;
		switch (feedbackScreen)
		{
			case FeedbackScreen.CreateOwnRoom:
				OpenCreateOwnRoomScreen();
				break;

			case FeedbackScreen.PlayerName:
				OpenPlayerNameScreen();
				break;

			case FeedbackScreen.IABPackageInfo:
				OpenIABPackageInfoScreen(param);
				break;

			case FeedbackScreen.ExitGame:
				OpenExitScreen();
				break;

			case FeedbackScreen.NotEnoughCurrency:
				OpenNotEnoughCurrencyScreen(param);
				break;

			case FeedbackScreen.NoInternetConnection:
				OpenNoInternetConnectionScreen();
				break;

			case FeedbackScreen.BuffOverview:
				OpenBuffOverviewScreen();
				break;

			case FeedbackScreen.SwitchHost:
				OpenSwitchHostScreen();
				break;

			case FeedbackScreen.FacebookConnect:
				OpenFacebookConnectScreen();
				break;

			case FeedbackScreen.FacebookInvite:
				OpenFacebookInviteScreen();
				break;

			case FeedbackScreen.ShopBought:
				OpenShopBoughtScreen(param);
				break;

			case FeedbackScreen.ShopError:
				OpenShopErrorScreen();
				break;

			case FeedbackScreen.ShopRestore:
				OpenShopRestoreScreen();
				break;

			case FeedbackScreen.OverrideWithCloudSave:
				OpenOverrideWithCloudSaveScreen();
				break;
		}
		// Raised after the switch in every case, including when the param was rejected or the
		// value has no case, such as None.
		if (OnFeedbackScreenOpened != null)
		{
			OnFeedbackScreenOpened();
		}
	}

	public void CloseFeedbackScreen(GameObject screen)
	{
		// Any screen object can be passed in; the current screen becomes None whichever one is
		// closed.
		CurrentFeedbackScreen = FeedbackScreen.None;
		screen.SetActive(false);
		if (OnFeedbackScreenClosed != null)
		{
			OnFeedbackScreenClosed();
		}
	}

	public void CloseAllFeedbackScreens()
	{
		// Deactivates all fourteen screen objects whatever is open, then raises the closed event
		// once.
		CurrentFeedbackScreen = FeedbackScreen.None;
		CreateOwnRoom.SetActive(false);
		IABPackageInfo.SetActive(false);
		PlayerName.SetActive(false);
		ExitScreen.SetActive(false);
		NotEnoughCurrency.SetActive(false);
		NotInternetConnection.SetActive(false);
		BuffOverview.SetActive(false);
		SwitchHost.SetActive(false);
		FacebookConnect.SetActive(false);
		FacebookInvite.SetActive(false);
		ShopBought.SetActive(false);
		ShopError.SetActive(false);
		ShopRestore.SetActive(false);
		OverrideSave.SetActive(false);

		if (OnFeedbackScreenClosed != null)
		{
			OnFeedbackScreenClosed();
		}
	}

	private void OpenExitScreen()
	{
		ExitScreen.SetActive(true);
	}

	private void OpenNotEnoughCurrencyScreen(object param)
	{
		// Needs a Reward; with anything else, including null, no screen opens and the current
		// screen is reset to None.
		if (!(param is Reward))
		{
			CurrentFeedbackScreen = FeedbackScreen.None;
			return;
		}

		NotEnoughCurrency.SetActive(true);
		UINotEnoughCurrency notEnoughScreen = NotEnoughCurrency.GetComponent<UINotEnoughCurrency>();
		notEnoughScreen.InitScreen((Reward) param);
	}

	private void OpenNoInternetConnectionScreen()
	{
		NotInternetConnection.SetActive(true);
	}

	private void OpenCreateOwnRoomScreen()
	{
		CreateOwnRoom.SetActive(true);
	}

	private void OpenPlayerNameScreen()
	{
		PlayerName.SetActive(true);
	}

	private void OpenIABPackageInfoScreen(object param)
	{
		// Same guard as the currency screen, but requiring an IABItem before the package info is
		// shown.
		if (!(param is IABItem))
		{
			CurrentFeedbackScreen = FeedbackScreen.None;
			return;
		}

		// The object is activated before InitPackageInfo runs, so the component is initialised
		// while active.
		IABPackageInfo.SetActive(true);
		UIInappPackageInfo packageInfo = IABPackageInfo.GetComponent<UIInappPackageInfo>();
		packageInfo.InitPackageInfo((IABItem) param);
	}

	private void OpenShopBoughtScreen(object param)
	{
		// Same IABItem guard; on a mismatch the bought screen stays closed and the current screen
		// returns to None.
		if (!(param is IABItem))
		{
			CurrentFeedbackScreen = FeedbackScreen.None;
			return;
		}
		ShopBought.SetActive(true);
		UIShopBoughtFeedback packageInfo = ShopBought.GetComponent<UIShopBoughtFeedback>();
		packageInfo.InitBoughtFeedback((IABItem)param);
	}

	private void OpenShopErrorScreen()
	{
		ShopError.SetActive(true);
	}

	private void OpenShopRestoreScreen()
	{
		ShopRestore.SetActive(true);
	}

	private void OpenBuffOverviewScreen()
	{
		BuffOverview.SetActive(true);
	}

	private void OpenSwitchHostScreen()
	{
		SwitchHost.SetActive(true);
	}

	private void OpenFacebookConnectScreen()
	{
		FacebookConnect.SetActive(true);
	}

	private void OpenFacebookInviteScreen()
	{
		FacebookInvite.SetActive(true);
	}

	private void OpenOverrideWithCloudSaveScreen()
	{
		OverrideSave.SetActive(true);
	}
}
