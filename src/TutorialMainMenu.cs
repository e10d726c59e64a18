/*
 * Highlights one main-menu button at a time during the tutorial. On enable it restores the state
 * for the current step and dialog index. Each closed tutorial dialog then decides which of the
 * matchmaking, forge and hero buttons is shown. The background stays dimmed for every step up to
 * 3.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialMainMenu : MonoBehaviour
{
    [SerializeField]
    private Image background;
    [SerializeField]
    private GameObject buttonMatchMaking;
    [SerializeField]
    private GameObject buttonForge;
    [SerializeField]
    private GameObject buttonHero;

    private void OnEnable()
    {
        background.enabled = false;
        buttonMatchMaking.SetActive(false);
        buttonForge.SetActive(false);
        buttonHero.SetActive(false);

        // Step 3, or step 1 with dialog 17 current, matches the state left by closing dialogs 15
        // to 17, so re-enabling the menu mid-step keeps the matchmaking button highlighted.
        if (TutorialController.Instance.CurrentTutorialStep == 3 || (TutorialController.Instance.CurrentTutorialStep == 1 && TutorialController.Instance.CurrentDialogIndex == 17))
        {
            buttonMatchMaking.SetActive(true);
        }
        // The comparison is "up to 3", so steps 0 to 3 all dim the background, not just the ones
        // listed above.
        if (TutorialController.Instance.CurrentTutorialStep <= 3)
        {
            background.enabled = true;
        }

        TutorialUIDialog.OnTutorialDialogClosed += OnTutorialDialogClosed;
    }

    private void OnDisable()
    {
        TutorialUIDialog.OnTutorialDialogClosed -= OnTutorialDialogClosed;
    }

    private void OnTutorialDialogClosed(int dialogIndex)
    {
        // All three buttons are reset before the switch, so at most one is visible afterwards;
        // dialogs 27 and 28, and any index not listed, leave all of them hidden.
        buttonMatchMaking.SetActive(false);
        buttonForge.SetActive(false);
        buttonHero.SetActive(false);

        switch (dialogIndex)
        {
            // tutorial.14.description
            case 14:
                buttonForge.SetActive(true);
                break;
            // tutorial.15.description
            // Tutorial.16.Description
            // Tutorial.17.Description
            case 15:
            case 16:
            case 17:
                buttonMatchMaking.SetActive(true);
                break;
            // Tutorial.25.Description
            // Tutorial.26.Description
            // Tutorial.27.Description
            // Tutorial.28.Description
            case 25:
            case 26:
                buttonHero.SetActive(true);
                break;
            case 27:
            case 28:
                break;
        }
    }
}
