/*
 * Shows and hides the tutorial top bar's background, content and currency displays in response to
 * screen changes, dialog closes and forge upgrade events. Whether the background shows depends on
 * the current tutorial step and screen. When a dialog closes, every panel is reset and then
 * dialogs 16 and 31 turn some back on. While in the tutorial, selecting an upgrade shows the
 * content and the gold balance, and starting or finishing an upgrade hides them again.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class TutorialBarTop : MonoBehaviour 
{

	[SerializeField]
	private Image background;

	[SerializeField]
	private GameObject tutorialContent;

	[SerializeField]
	private GameObject tutorialLegions;

	[SerializeField]
	private GameObject currencyDisplayRubys;

	[SerializeField]
	private GameObject currencyDisplayGold;
	
	[SerializeField]
	private Text currencyGoldValueText;

	[SerializeField]
	private Text currencyRubyValueText;
	
	private void OnEnable()
	{
		MainUIController.OnGameScreenChanged += OnGameScreenChanged;
		// The screen rule is applied straight away with MainScreen, so the background is correct
		// before any screen event arrives.
		OnGameScreenChanged(GameScreen.MainScreen);
		TutorialUIDialog.OnTutorialDialogClosed += OnTutorialDialogClosed;
		GuiForgeMenu.OnSelectUpgrade += OnSelectUpgrade;
		UpgradeController.OnUpgradeStarted += OnUpgradeStarted;
		UpgradeController.OnUpgradeFinished += OnUpgradeFinished;
	}

	private void OnDisable()
	{
		MainUIController.OnGameScreenChanged -= OnGameScreenChanged;
		// The background is hidden when disabled; OnEnable brings it back through the screen rule.
		background.enabled = false;
		TutorialUIDialog.OnTutorialDialogClosed -= OnTutorialDialogClosed;
		GuiForgeMenu.OnSelectUpgrade -= OnSelectUpgrade;
		UpgradeController.OnUpgradeStarted -= OnUpgradeStarted;
		UpgradeController.OnUpgradeFinished -= OnUpgradeFinished;
	}

	private void OnUpgradeFinished(int nationID, int upgradeID)
	{
		currencyDisplayRubys.SetActive(false);
		currencyDisplayGold.SetActive(false);
		tutorialContent.SetActive(false);
	}

	private void OnSelectUpgrade(Upgrade upgrade)
	{
		if (!TutorialController.Instance.IsInTutorial)
		{
			return;
		}

		tutorialContent.SetActive(true);

		// The content shows for any selected upgrade, but the gold display shows only for upgrades
		// in the Open state.
		if (upgrade.GetState() == UpgradeState.Open)
		{
			currencyDisplayGold.SetActive(true);
		}
		
        currencyGoldValueText.text = Player.Instance.CurrentNation.Gold.ToString();
	}

	private void OnUpgradeStarted (int nationID, int upgradeID)
	{		
		currencyDisplayGold.SetActive(false);
	}

	private void OnGameScreenChanged(GameScreen gameScreen)
	{			
		// Steps 1 and 3 show the background on every screen, while step 5 shows it only in the
		// Lobby.
		if (TutorialController.Instance.CurrentTutorialStep == 1 || TutorialController.Instance.CurrentTutorialStep == 3 || (TutorialController.Instance.CurrentTutorialStep == 5 && gameScreen == GameScreen.Lobby))
		{
			background.enabled = true;
		}
		else
		{
			background.enabled = false;
		}
	}

	private void OnTutorialDialogClosed(int dialogIndex)
	{
		// Every panel is hidden first, so a dialog index not handled below leaves the bar empty.
		tutorialContent.SetActive(false);
		tutorialLegions.SetActive(false);
		currencyDisplayGold.SetActive(false);
		currencyDisplayRubys.SetActive(false);

		switch (dialogIndex)
		{
		case 16:
			tutorialContent.SetActive(true);
			currencyDisplayGold.SetActive(false);
			currencyDisplayRubys.SetActive(true);
			currencyRubyValueText.text = Player.Instance.Rubies.ToString();
			break;
		case 31:
			tutorialContent.SetActive(true);
			tutorialLegions.SetActive(true);
			break;
		
		// Only the background is hidden here; otherwise it keeps whatever the last screen change
		// set.
		case 32:
			background.enabled = false;
			break;
		}
	}
}
