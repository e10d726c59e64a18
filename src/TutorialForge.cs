/*
 * Overlay for the forge screen during tutorial steps 1 and 3: it shows a background and reveals
 * one guiding button at a time as the forge dialogs close. Every dialog closing first hides all
 * four buttons. Closing dialog 15 places the skill button over the upgrade with ID 1100 and opens
 * a hint panel, and dismissing that panel reveals the button. Selecting an upgrade moves the
 * selected-upgrade panel under this overlay and shows the unlock button, and closing dialog 17
 * returns the panel to its content parent.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialForge : MonoBehaviour
{
	[SerializeField]
	private Image background;

	[SerializeField]
	private GameObject buttonUnlock;

	[SerializeField]
	private GameObject buttonSkip;

	[SerializeField]
	private GameObject buttonSkill;

	[SerializeField]
	private GameObject buttonClose;

    [SerializeField]
    private GameObject ContentParent;

    [SerializeField]
    private GameObject PanelSelectedUpgrade;

    [SerializeField] 
    private GameObject PanelHint;

    [SerializeField] 
    private Animator animatorHintPanel;

    /// <summary>
    /// Fires the panel's idle trigger; Close runs one second later, hiding the panel and revealing
    /// the skill button.
    /// </summary>
    public void ActionCloseHintPanel()
    {
        if (animatorHintPanel != null)
        {
            animatorHintPanel.SetTrigger("StartIdle");
        }
        Invoke("Close", 1.0f);
    }

    void Close()
    {       
        PanelHint.SetActive(false);
        buttonSkill.SetActive(true);
    }

	void OnEnable()
	{
		buttonUnlock.SetActive(false);
		buttonSkip.SetActive(false);
		buttonSkill.SetActive(false);
		buttonClose.SetActive(false);
		if (TutorialController.Instance.CurrentTutorialStep == 1 || TutorialController.Instance.CurrentTutorialStep == 3)
		{
			background.enabled = true;
		}
		else
		{
			background.enabled = false;
		}
		TutorialUIDialog.OnTutorialDialogClosed += OnTutorialDialogClosed;
		UpgradeController.OnUpgradeStarted += OnUpgradeStarted;
		GuiForgeMenu.OnSelectUpgrade += OnSelectUpgrade;
	}

	void OnDisable()
	{
		TutorialUIDialog.OnTutorialDialogClosed -= OnTutorialDialogClosed;
		UpgradeController.OnUpgradeStarted -= OnUpgradeStarted;
		GuiForgeMenu.OnSelectUpgrade -= OnSelectUpgrade;
	}

	void OnSelectUpgrade(Upgrade upgrade)
	{
		if (TutorialController.Instance.CurrentTutorialStep == 1 || TutorialController.Instance.CurrentTutorialStep == 3)
		{
			buttonUnlock.SetActive(true);
			buttonSkill.SetActive(false);
           
            // Stays parented to this overlay until dialog 17 closes and moves it back under
            // ContentParent.
            PanelSelectedUpgrade.transform.SetParent(this.gameObject.transform);
		}
	}

	void OnUpgradeStarted(int nationID, int upgradeID)
	{
		if (TutorialController.Instance.CurrentTutorialStep == 1 || TutorialController.Instance.CurrentTutorialStep == 3)
		{
			buttonUnlock.SetActive(false);
		}
	}

	void OnTutorialDialogClosed(int dialogIndex)
	{
		// Every button is hidden on any dialog close, so at most the one chosen below is visible
		// afterwards.
		buttonUnlock.SetActive(false);
		buttonSkip.SetActive(false);
		buttonSkill.SetActive(false);
		buttonClose.SetActive(false);

        switch (dialogIndex)
        {
		case 15:
		{
			foreach (GuiUpgradeSelector upgrade in GuiForgeMenu.Instance.AllUpgrades)
			{
				if (upgrade.Upgrade.ID == 1100)
				{
					buttonSkill.transform.position = upgrade.gameObject.transform.position;
				}
			}
                ShowHintPanel();
			break;
		}
		case 16:
			buttonSkip.SetActive(true);
			break;
		case 17:
            PanelSelectedUpgrade.transform.SetParent(ContentParent.transform);
			buttonClose.SetActive(true);
			break;
		}
	}


    private void ShowHintPanel()
    {
        PanelHint.SetActive(true);
        if (animatorHintPanel!=null)
        {
            animatorHintPanel.SetTrigger("StartShow");
        }
    }
}
