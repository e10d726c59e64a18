/*
 * Drives the tutorial overlay on the lobby screen. The background is dimmed only on step 5, and
 * the tutorial content starts hidden. Closing dialog 31 reveals the content and closing dialog 32
 * removes the background.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialLobby : MonoBehaviour
{
    [SerializeField]
    private Image background;
    [SerializeField]
    private GameObject tutorialContent;

    private void OnEnable()
    {
        tutorialContent.SetActive(false);
        if (TutorialController.Instance.CurrentTutorialStep == 5)
        {
            background.enabled = true;
        }
        else
        {
            background.enabled = false;
        }

        TutorialUIDialog.OnTutorialDialogClosed += OnTutorialDialogClosed;
    }

    private void OnDisable()
    {
        TutorialUIDialog.OnTutorialDialogClosed -= OnTutorialDialogClosed;
    }

    /// <summary>
    /// The content is hidden on each close, so it stays visible only after dialog 31; any other
    /// index, including 32, hides it again.
    /// </summary>
    private void OnTutorialDialogClosed(int dialogIndex)
    {
        tutorialContent.SetActive(false);

        switch(dialogIndex)
        {
            case 31:
                tutorialContent.SetActive(true);
                break;
            case 32:
                background.enabled = false;
                break;
        }
    }
}
