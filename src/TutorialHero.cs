/*
 * Drives the tutorial overlay on the hero screen from the current tutorial step. On enable it
 * hides the use button, close button and hero highlight. It shows the dim background on steps 1
 * and 3. On step 3 it also shows the use button and places the highlight over the hero selector
 * whose hero Id is 100. While enabled it listens for closed tutorial dialogs, which decide whether
 * the close button shows, and for hero switches, which hide the highlight and hand the description
 * panel back to its content parent.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialHero : MonoBehaviour
{
    [SerializeField]
    private Image background;
    [SerializeField]
    private GameObject buttonUse;
    [SerializeField]
    private GameObject buttonClose;
    [SerializeField]
    private GameObject hero;
    [SerializeField]
    private GameObject contentParent;
    [SerializeField]
    private GameObject heroDescription;

    private void OnEnable()
    {
        buttonUse.SetActive(false);
        buttonClose.SetActive(false);
        hero.SetActive(false);
        // Steps 1 and 3 dim the screen; every other step leaves the background off.
        if (TutorialController.Instance.CurrentTutorialStep==1 || TutorialController.Instance.CurrentTutorialStep == 3)
        {
            background.enabled = true;
        }
        else
        {
            background.enabled = false;
        }
        
        if(TutorialController.Instance.CurrentTutorialStep == 3)
        {
            buttonUse.SetActive(true);
            hero.SetActive(true);
            SetHeroPosition();
            // Moving the description under this overlay at sibling index 0 makes it the first
            // child, so it draws beneath the overlay's other children; OnHeroSwitched puts it back
            // under contentParent.
            heroDescription.transform.SetParent(this.gameObject.transform);
            heroDescription.transform.SetSiblingIndex(0);
        }

        // These subscriptions are paired with the removals in OnDisable, so a disabled overlay
        // receives no events and is not subscribed twice on re-enable.
        TutorialUIDialog.OnTutorialDialogClosed += OnTutorialDialogClosed;
        GuiHeroMenu.OnHeroSwitched += OnHeroSwitched;
    }

    private void OnDisable()
    {
        TutorialUIDialog.OnTutorialDialogClosed -= OnTutorialDialogClosed;
        GuiHeroMenu.OnHeroSwitched -= OnHeroSwitched;
    }

    private void SetHeroPosition()
    {
        if (GuiHeroMenu.Instance != null)
        {
            foreach (GuiHeroSelector selector in GuiHeroMenu.Instance.GuiHeroSelectors)
            {
                // The first selector with hero Id 100 wins; if none matches, or the menu instance
                // is null, the highlight keeps its previous position.
                if (selector.Hero.Id == 100)
                {
                    hero.transform.position = selector.gameObject.transform.position;
                    break;
                }
            }
        }
    }

    private void OnHeroSwitched(Hero aHero)
    {
        heroDescription.transform.SetParent(contentParent.transform);
        hero.SetActive(false);
    }

    /// <summary>
    /// Both buttons are hidden on every dialog close; only closing dialog 28 brings the close
    /// button back.
    /// </summary>
    private void OnTutorialDialogClosed(int dialogIndex)
    {
        buttonUse.SetActive(false);
        buttonClose.SetActive(false);
        switch (dialogIndex)
        {
            case 28:
                buttonClose.SetActive(true);
                break;
        }
    }
}
