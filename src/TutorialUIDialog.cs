/*
 * Shows the tutorial speech box, where a character speaks one localized line at a time. ShowDialog
 * records the dialog index and sets the avatar, name and left or right layout for the character.
 * It plays the intro animation only when the box was not already animating, types the line in 0.5
 * s later, plays a character sound and logs an analytics event. Closing raises the static
 * OnTutorialDialogClosed event with the stored index, which the tutorial overlays use to change
 * their highlighted buttons; HideDialog is the separate call that actually turns the box off.
 * Awake has to run first, because it registers Instance and finds the GraphicRaycaster that
 * ShowDialog and HideDialog toggle.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class TutorialUIDialog : MonoBehaviour
{
    public static TutorialUIDialog Instance;

    [SerializeField]
    private GameObject dialog;
    [SerializeField]
    private GameObject dialogButton;
    [SerializeField]
    private GameObject goDialogCharacter;
    [SerializeField]
    private GameObject goDialogCharacterEnemy;
        [SerializeField]
    private RectTransform rectTransformButton;
    [SerializeField]
    private Text dialogDescription;
    [SerializeField]
    private Text dialogCharacter;
    [SerializeField]
    private Image dialogCharacterAvatar;
    [SerializeField]
    private Image dialogCharacterEnemyAvatar;
    [SerializeField]
    private GameObject background;
    [SerializeField]
    private Sprite soldierHappy;
    [SerializeField]
    private Sprite soldierNeutral;
    [SerializeField]
    private Sprite soldierWorried;
    [SerializeField]
    private Sprite hunir;
    [SerializeField]
    private Sprite hunirBeaten;
    [SerializeField]
    private Sprite nurgrim;
    [SerializeField]
    private float TextTweenDuration;

    /// <summary>
    /// Written by ShowDialog and read later by ShowText, to build the localization key, and by
    /// CloseDialog, as the event argument.
    /// </summary>
    private int currentDialogIndex;
    /// <summary>
    /// Fetched from the dialog on each ShowDialog; HideDialog disables it, which makes the next
    /// ShowDialog replay the StartShow trigger.
    /// </summary>
    private Animator dialogAnimator;
    /// <summary>
    /// Found on a parent in Awake and enabled only while a dialog is shown, so the canvas takes
    /// pointer input only then.
    /// </summary>
    private GraphicRaycaster graphicRaycaster;

    /// <summary>
    /// Raised by CloseDialog with the index of the dialog being closed; subscribers react by index,
    /// for example TutorialMainMenu showing the forge button after dialog 14.
    /// </summary>
    public delegate void OnTutorialDialogClosedHandler(int dialogIndex);
    public static event OnTutorialDialogClosedHandler OnTutorialDialogClosed;

    /// <summary>
    /// Entry point for a UI button; it discards CloseDialog's result and does not hide the box
    /// itself.
    /// </summary>
    public void ActionCloseDialog()
    {
        CloseDialog();
    }

    public void HideDialog()
    {
        dialog.SetActive(false);
        dialogAnimator.enabled = false;
        background.SetActive(false);

        graphicRaycaster.enabled = false;
    }

    public bool IsDialogOpen()
    {
        // activeInHierarchy also reports false when the dialog is active but one of its parents is
        // not.
        return dialog.activeInHierarchy;
    }

    public void ShowDialog(int dialogIndex = 0, Enums.TutorialCharacter character = Enums.TutorialCharacter.SoldierNeutral)
    {
        // The continue button stays hidden until the text has finished typing; OnCompleteShowText
        // shows it again.
        dialogButton.SetActive(false);

        graphicRaycaster.enabled = true;

        currentDialogIndex = dialogIndex;
        
        dialog.SetActive(true);

        dialogAnimator = dialog.GetComponent<Animator>();
        // Only on the first show, or the first one after HideDialog, does the swarm recenter and
        // the intro animation play; back-to-back dialogs just swap content.
        if (!dialogAnimator.enabled)
        {
            if (SwarmGroupController.Instance != null)
            {
                // Moves the swarm to its group center shifted one unit along x.
                SwarmGroupController.Instance.MoveToSwarmCenter(SwarmGroupController.Instance.GetGroupCenter() + new Vector3(1f, 0f, 0f));
            }
            dialogAnimator.enabled = true;
            dialogAnimator.SetTrigger("StartShow");
        }

        // Dialogs 31 and 32 are shown without the background; every other index shows it.
        if (dialogIndex == 32 || dialogIndex == 31)
        {
            background.SetActive(false);
        }
        else
        {
            background.SetActive(true);
        }

        dialogDescription.text = string.Empty;

        // Each case sets the avatar and name and replaces the *PlayerName* placeholder with the
        // player's name; the Hunir cases set the enemy avatar instead. A character without a case
        // keeps the previous avatar and name.
        switch (character)
        {
            case Enums.TutorialCharacter.SoldierNeutral:
                dialogCharacterAvatar.sprite = soldierNeutral;
                dialogCharacter.text = I2.Loc.ScriptLocalization.Get("Tutorial.Soldier").Replace("*PlayerName*", Player.Instance.PlayerName);
                break;
            case Enums.TutorialCharacter.SoldierHappy:
                dialogCharacterAvatar.sprite = soldierHappy;
                dialogCharacter.text = I2.Loc.ScriptLocalization.Get("Tutorial.Soldier").Replace("*PlayerName*", Player.Instance.PlayerName);
                break;
            case Enums.TutorialCharacter.SoldierWorried:
                dialogCharacterAvatar.sprite = soldierWorried;
                dialogCharacter.text = I2.Loc.ScriptLocalization.Get("Tutorial.Soldier").Replace("*PlayerName*", Player.Instance.PlayerName);
                break;
            case Enums.TutorialCharacter.Hunir:
                dialogCharacterEnemyAvatar.sprite = hunir;
                dialogCharacter.text = I2.Loc.ScriptLocalization.Get("Tutorial.Hunir").Replace("*PlayerName*", Player.Instance.PlayerName);
                goDialogCharacterEnemy.SetActive(true);
                goDialogCharacter.SetActive(false);
                break;
            case Enums.TutorialCharacter.HunirBeaten:
                dialogCharacterEnemyAvatar.sprite = hunirBeaten;
                dialogCharacter.text = I2.Loc.ScriptLocalization.Get("Tutorial.Hunir").Replace("*PlayerName*", Player.Instance.PlayerName);
                break;
            case Enums.TutorialCharacter.Nurgrim:
                dialogCharacterAvatar.sprite = nurgrim;
                dialogCharacter.text = I2.Loc.ScriptLocalization.Get("Hero.Vikings.Nurgrim").Replace("*PlayerName*", Player.Instance.PlayerName);
                break;
        }

        // Hunir and HunirBeaten use the mirrored enemy layout, which also swaps which avatar
        // object is visible.
        SetAlignment(character == Enums.TutorialCharacter.Hunir || character == Enums.TutorialCharacter.HunirBeaten);

        // Killing the running DOText tween stops the previous line from typing over the new one.
        // Cancelling a pending ShowText means rapid calls produce a single reveal, 0.5 s after the
        // last call.
        DOTween.Kill(dialogDescription);
        dialogDescription.text = string.Empty;
        CancelInvoke("ShowText");
        Invoke("ShowText", 0.5f);

        PlaySoundForCharacter(character);

        AnalyticsController.Instance.LogEvent("TutorialDialogStep", "DialogStep", dialogIndex.ToString(), true);
    }

    /// <summary>
    /// Hunir and Nurgrim share one sound; any character without a case only logs a warning.
    /// </summary>
    private void PlaySoundForCharacter(Enums.TutorialCharacter character)
    {
        Audio audio = AudioLocator.GetAudio();
        switch (character)
        {
            case Enums.TutorialCharacter.Hunir:
            case Enums.TutorialCharacter.Nurgrim:
                audio.PlaySound(SoundId.HeroNurgrimTap03);
                break;
            case Enums.TutorialCharacter.HunirBeaten:
                audio.PlaySound(SoundId.BattleLoss);
                break;
            case Enums.TutorialCharacter.SoldierHappy:
                audio.PlaySound(SoundId.HeroMjolnarEquip);
                break;
            case Enums.TutorialCharacter.SoldierNeutral:
                audio.PlaySound(SoundId.HeroMjolnarTap01);
                break;
            case Enums.TutorialCharacter.SoldierWorried:
                audio.PlaySound(SoundId.VikingLoss01);
                break;
            default:
                DebugController.LogWarning("No sound defined for: " + character);
                break;
        }
    }

    private void ShowText()
    {
        // The key is built from the stored index, e.g. index 14 gives "Tutorial.14.Description".
        string description = I2.Loc.ScriptLocalization.Get("Tutorial." + currentDialogIndex + ".Description");
        // DOText types the line over TextTweenDuration seconds and honours the label's rich-text
        // setting; its completion callback reveals the continue button.
        dialogDescription.DOText(description, TextTweenDuration, dialogDescription.supportRichText).OnComplete(OnCompleteShowText);
    }

    private void OnCompleteShowText()
    {
        dialogButton.SetActive(true);
    }

    /// <summary>
    /// Mirrors the box layout. Enemy speakers get the button anchored top-left at (175, 22) and
    /// text shifted left; everyone else gets the button anchored top-right at (-175, 22). Both
    /// sides use upper-left text alignment.
    /// </summary>
    private void SetAlignment(bool isEnemy)
    {
        if(isEnemy)
        {
            rectTransformButton.anchorMin = new Vector2(0, 1);
            rectTransformButton.anchorMax = new Vector2(0, 1);
            rectTransformButton.anchoredPosition = new Vector2(175, 22);

            goDialogCharacterEnemy.SetActive(true);
            goDialogCharacter.SetActive(false);

            dialogCharacter.gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(-152, 75);
            dialogDescription.gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(-114, -15);
            dialogCharacter.alignment = TextAnchor.UpperLeft;
            dialogDescription.alignment = TextAnchor.UpperLeft;
        }
        else
        {
            rectTransformButton.anchorMin = new Vector2(1f, 1f);
            rectTransformButton.anchorMax = new Vector2(1f, 1f);
            rectTransformButton.anchoredPosition = new Vector2(-175, 22);

            goDialogCharacterEnemy.SetActive(false);
            goDialogCharacter.SetActive(true);

            dialogCharacter.gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(50, 75);
            dialogDescription.gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(87.5f, -14.25f);
            dialogCharacter.alignment = TextAnchor.UpperLeft;
            dialogDescription.alignment = TextAnchor.UpperLeft;
        }
    }

    void Awake()
    {
        TutorialUIDialog.Instance = this;

        // The dialog starts hidden with input blocked until the first ShowDialog.
        dialog.SetActive(false);
        background.SetActive(false);
        graphicRaycaster = this.gameObject.GetComponentInParent<GraphicRaycaster>();
        graphicRaycaster.enabled = false;
    }

    /// <summary>
    /// Raises the event only while the dialog is active in the hierarchy and returns true in that
    /// case, even when nobody is subscribed; otherwise it returns false and does nothing.
    /// </summary>
    private bool CloseDialog()
    {
        if (dialog.activeInHierarchy)
        {
            if (OnTutorialDialogClosed != null)
            {
                OnTutorialDialogClosed(currentDialogIndex);
            }

            return true;
        }

        return false;
    }
}
