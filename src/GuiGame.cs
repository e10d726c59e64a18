/*
 * Drives the in-match buttons for splitting the swarm, the range attack and the hero ability. Each
 * button has a radial cooldown overlay and countdown text, and the component exposes itself
 * through the static Instance set in Awake. Click handlers act only while a button's Is...Active
 * flag is set and forward the action to SwarmGroupController. The Switch methods deactivate a
 * button with a cooldown: a linear DOTween from 0 to 1 drains the overlay through the matching
 * Set...FillAmount method and re-arms the button through Set...Active on completion.
 * DisableButtons and ActionRespawn reset all three buttons at once, and camera-zoom and mission
 * events swap between the normal and cancel variants of the attack buttons.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class GuiGame : MonoBehaviour
{
    /// <summary>
    /// These flags gate the click handlers. They are written by the Switch methods, the
    /// Set...Active tween callbacks, the InActive resets, OnEnable and ActionRespawn.
    /// </summary>
    public bool IsHeroAbilityButtonActive;
    public bool IsRangeAttackButtonActive;
    public bool IsSplitButtonActive;

    /// <summary>
    /// Assigned in Awake; the last GuiGame to awake is the one that other code reaches.
    /// </summary>
    public static GuiGame Instance;

    [SerializeField]
    private GameObject PanelAnnouncer;
    [SerializeField]
    private GameObject PanelTop;

    #region split
    [SerializeField]
    private Button ButtonSplitt;
    [SerializeField]
    private GameObject ButtonSplitPressFx;
    [SerializeField]
    private GameObject ButtonSplitReadyFx;
    [SerializeField]
    private Image ImageFillSplitt;

    [SerializeField]
    private Text textSplitCoolDown;

    /// <summary>
    /// Running cooldown tween for the split overlay. It is killed before a new one starts, so a
    /// single tween drives the fill and the text.
    /// </summary>
    private DG.Tweening.Tweener splitButtonTween;
    #endregion

    #region range
    [SerializeField]
    private Button ButtonRangeAttack;
    [SerializeField]
    private GameObject ButtonRangeAttackPressFx;
    [SerializeField]
    private GameObject ButtonRangeAttackReadyFx;
    [SerializeField]
    private Image ImageFillRangeAttack;
    [SerializeField]
    private GameObject ButtonRangeAttackObject;
    [SerializeField]
    private GameObject ButtonRangeAttackCancelObject;

    [SerializeField]
    private Text textRangeAttackCoolDown;

    private DG.Tweening.Tweener rangeAttackButtonTween;
    #endregion

    #region heroAbility
    [SerializeField]
    private Button ButtonHeroAbility;
    [SerializeField]
    private GameObject ButtonHeroPressFx;
    [SerializeField]
    private GameObject ButtonHeroReadyFx;
    [SerializeField]
    private Image ImageHeroAbility;
    [SerializeField]
    private Image ImageFillHeroAbility;
    [SerializeField]
    private GameObject ButtonHeroAbilityObject;
    [SerializeField]
    private GameObject ButtonHeroAbilityCancelObject;

    [SerializeField]
    private Text textHeroAbilityCoolDown;

    private DG.Tweening.Tweener heroButtonTween;
    #endregion

    /// <summary>
    /// Length in seconds of each running cooldown. The fill callbacks use it to turn tween progress
    /// back into seconds remaining, and it is zeroed whenever the tween is killed.
    /// </summary>
    private float splitCooldown;
    private float rangeAttackCooldown;
    private float heroAbilityCooldown;


    /// <summary>
    /// Snapshot of whether the range attack is unlocked, taken in OnEnable to set the button's
    /// initial visibility and state.
    /// </summary>
    private bool rangeAttackUpgraded;

    //Farben der Cooldown Buttons
    private readonly Color32 coolDownColor = new Color32(161, 192, 255, 255);

    //Farbe der aktiven Buttons
    private readonly Color32 activeColor = new Color32(255, 255, 255, 255);



    /// <summary>
    /// Does nothing while the hero flag is off. Otherwise it triggers the skill, shows the press
    /// effect for one second and resets the idle timer. This method starts no cooldown itself.
    /// </summary>
    public void ActionHeroAbilityClick()
    {
        if (!IsHeroAbilityButtonActive)
        {
            return;
        }

        if (SwarmGroupController.Instance)
        {
            SwarmGroupController.Instance.UseHeroSkill();

            ButtonHeroPressFx.SetActive(true);
            // DisableButtons cancels all pending Invokes, which is why it also hides the press
            // effects directly.
            Invoke("DeactivateButtonHeroPressFx", 1f);

            InputController.Instance.ResetIdleTime();
        }
    }

    /// <summary>
    /// Same pattern as the hero click: gated on the split flag, then the swarm is split and a
    /// one-second press effect is shown.
    /// </summary>
    public void ActionSplitClick()
    {
        if (!IsSplitButtonActive)
        {
            return;
        }

        if (SwarmGroupController.Instance)
        {
            SwarmGroupController.Instance.SplitSwarm();

            ButtonSplitPressFx.SetActive(true);
            Invoke("DeactivateButtonSplitPressFx", 1f);

            InputController.Instance.ResetIdleTime();
        }
    }

    /// <summary>
    /// Unlike the hero and split handlers, this one also refuses while the input freeze flag is
    /// set, through CanExecuteAction.
    /// </summary>
    public void ActionRangeAttackClick()
    {
        if (!IsRangeAttackButtonActive)
        {
            return;
        }

        if (!CanExecuteAction())
        {
            return;
        }

        if (SwarmGroupController.Instance)
        {
            SwarmGroupController.Instance.StartPrepareRangeAttack();

            ButtonRangeAttackPressFx.SetActive(true);
            Invoke("DeactivateButtonRangeAttackPressFx", 1f);

            InputController.Instance.ResetIdleTime();
        }
    }

    /// <summary>
    /// Acts only while Photon reports that the client is inside a room. It clears the match flag
    /// and resets the idle timer before asking GUIController to show the leave screen.
    /// </summary>
    public void ActionLeaveGameClick()
    {
        if (PhotonNetwork.inRoom)
        {
            InputController.Instance.IsInMatch = false;
            InputController.Instance.ResetIdleTime();
            GUIController.Instance.ShowLeaveGame();
        }
    }


    public void ShowHidePanelTop(bool showHidePanelTop)
    {
        PanelTop.SetActive(showHidePanelTop);
    }

    /// <summary>
    /// Puts the split button into its blocked look: it stops any cooldown, clears the countdown and
    /// shows a full overlay. Unlike SwitchSplitButton, it ignores the freeze flag and starts no
    /// countdown, so the button stays inactive until something activates it.
    /// </summary>
    public void SetSplitButtonInActive()
    {
        splitButtonTween.Kill();

        splitCooldown = 0.0f;
        IsSplitButtonActive = false;
        textSplitCoolDown.text = string.Empty;
        ImageFillSplitt.enabled = true;
        ImageFillSplitt.fillAmount = 1f;
    }

    /// <summary>
    /// Same reset for the range attack. It also puts the normal button back in place of the cancel
    /// variant.
    /// </summary>
    public void SetRangeAttackButtonInActive()
    {
        rangeAttackButtonTween.Kill();

        rangeAttackCooldown = 0.0f;

        ButtonRangeAttackObject.SetActive(true);
        ButtonRangeAttackCancelObject.SetActive(false);

        IsRangeAttackButtonActive = false;
        textRangeAttackCoolDown.text = string.Empty;
        ImageFillRangeAttack.enabled = true;
        ImageFillRangeAttack.fillAmount = 1f;
    }

    /// <summary>
    /// Same reset for the hero ability, including the swap back from the cancel variant.
    /// </summary>
    public void SetHeroButtonInActive()
    {
        heroButtonTween.Kill();

        heroAbilityCooldown = 0.0f;

        ButtonHeroAbilityObject.SetActive(true);
        ButtonHeroAbilityCancelObject.SetActive(false);

        IsHeroAbilityButtonActive = false;
        textHeroAbilityCoolDown.text = string.Empty;
        ImageFillHeroAbility.enabled = true;
        ImageFillHeroAbility.fillAmount = 1f;
    }


    /// <summary>
    /// Returns early while the input freeze flag is set, leaving all state unchanged. With active
    /// false, a positive cooldownTime and reenable true, it starts a countdown that re-arms the
    /// button when the countdown ends.
    /// </summary>
    public void SwitchSplitButton(bool active, float cooldownTime = 0f, bool reenable = true)
    {
        if (ButtonSplitt == null)
        {
            return;
        }

        if (InputController.Instance.ActionFreezeCoolDownIsActive)
        {
            return;
        }


        // Proceeds on a real state change, or whenever a cooldown is given even if the button is
        // already inactive, so a new cooldown restarts the countdown. Repeating the current state
        // with no cooldown does nothing.
        if (IsSplitButtonActive != active || cooldownTime > 0)
        {
            // Unlike the other two Switch methods, this one also makes the button visible.
            ButtonSplitt.gameObject.SetActive(true);

            IsSplitButtonActive = active;

            if (!active)
            {
                ImageFillSplitt.enabled = true;
            }

            // A fill of 0 leaves the button uncovered and 1 covers it fully; the tween below
            // drains the overlay from 1 toward 0.
            ImageFillSplitt.fillAmount = (active) ? 0 : 1;

            // With reenable false or no cooldown, the button stays covered and inactive with no
            // countdown until a later call activates it.
            if (!active && reenable && cooldownTime > 0)
            {
                splitButtonTween.Kill();

                splitCooldown = cooldownTime;

                ButtonSplitt.targetGraphic.color = (Color)coolDownColor;

                // Example: with cooldownTime 5, value runs from 0 to 1 over 5 seconds. At value
                // 0.4 the fill is 0.6 and the text shows 3, and OnComplete then calls
                // SetSplitButtonActive.
                splitButtonTween = DOTween.To(
                    SetSplitButtonFillAmount,
                    0.0f, // start value
                    1.0f, // end value
                    cooldownTime // cooldown time
                    ).SetEase(Ease.Linear).OnComplete(SetSplitButtonActive);
            }
        }
    }

    public void SwitchRangeAttackButton(bool active, float cooldownTime = 0f)
    {
        if (ButtonRangeAttack == null)
        {
            return;
        }

        if (InputController.Instance.ActionFreezeCoolDownIsActive)
        {
            return;
        }

        if (IsRangeAttackButtonActive != active || cooldownTime > 0)
        {
            IsRangeAttackButtonActive = active;

            ImageFillRangeAttack.fillAmount = (active) ? 0 : 1;

            // Without a cooldown, deactivating only sets the flag and a full overlay; nothing
            // re-arms the button automatically.
            if (!active && cooldownTime > 0)
            {
                rangeAttackCooldown = cooldownTime;

                // A cooldown always restores the normal button in place of the cancel variant that
                // zoom-out shows.
                ButtonRangeAttackObject.SetActive(true);
                ButtonRangeAttackCancelObject.SetActive(false);

                ImageFillRangeAttack.enabled = true;

                ButtonRangeAttack.targetGraphic.color = (Color)coolDownColor;

                rangeAttackButtonTween.Kill();
                rangeAttackButtonTween = DOTween.To(
                    SetRangeAttackButtonFillAmount,
                    0.0f, // start value
                    1.0f, // end value
                    cooldownTime // cooldown time
                    ).SetEase(Ease.Linear).OnComplete(SetRangeAttackButtonActive);
            }
        }
    }

    public void SwitchHeroAbilityButton(bool active, float cooldownTime = 0f)
    {
        if (ButtonHeroAbility == null)
        {
            return;
        }

        if (InputController.Instance.ActionFreezeCoolDownIsActive)
        {
            return;
        }

        if (IsHeroAbilityButtonActive != active || cooldownTime > 0)
        {
            IsHeroAbilityButtonActive = active;

            ImageFillHeroAbility.fillAmount = (active) ? 0 : 1;

            // Same cooldown setup as the range button, using the hero overlay, text and tween.
            if (!active && cooldownTime > 0)
            {
                heroAbilityCooldown = cooldownTime;

                ButtonHeroAbilityObject.SetActive(true);
                ButtonHeroAbilityCancelObject.SetActive(false);

                ImageFillHeroAbility.enabled = true;

                ButtonHeroAbility.targetGraphic.color = (Color)coolDownColor;

                heroButtonTween.Kill();
                heroButtonTween = DOTween.To(
                    SetHeroAbilityButtonFillAmount,
                    0.0f, // start value
                    1.0f, // end value
                    cooldownTime // cooldown time
                    ).SetEase(Ease.Linear).OnComplete(SetHeroAbilityButtonActive);
            }
        }
    }

    /// <summary>
    /// Covers all three overlays and kills their cooldowns, then deactivates each button through
    /// its Switch method with a zero cooldown, so no countdown restarts. CancelInvoke drops every
    /// pending Invoke on this component, including the scheduled effect hides, so all six effects
    /// are hidden directly at the end.
    /// </summary>
    public void DisableButtons()
    {
        ImageFillRangeAttack.fillAmount = 1f;
        ImageFillHeroAbility.fillAmount = 1f;
        ImageFillSplitt.fillAmount = 1f;

        heroButtonTween.Kill();
        splitButtonTween.Kill();
        rangeAttackButtonTween.Kill();

        heroAbilityCooldown = 0.0f;
        splitCooldown = 0.0f;
        rangeAttackCooldown = 0.0f;

        // These calls return early while the freeze flag is set. In that case the Is...Active
        // flags keep their previous values even though the overlays are already full.
        SwitchSplitButton(false, 0f, true);
        SwitchRangeAttackButton(false);
        SwitchHeroAbilityButton(false);

        CancelInvoke();

        DeactivateButtonHeroPressFx();
        DeactivateButtonHeroReadyFx();

        DeactivateButtonRangeAttackPressFx();
        DeactivateButtonRangeAttackReadyFx();

        DeactivateButtonSplitPressFx();
        DeactivateButtonSplitReadyFx();
    }

    /// <summary>
    /// Restores the buttons for a fresh start. Cooldowns stop, the hero button is armed only if the
    /// current hero has an active skill, the range button only if its upgrade is enabled, and the
    /// split button only if the swarm is big enough to split.
    /// </summary>
    public void ActionRespawn()
    {
        heroButtonTween.Kill();
        splitButtonTween.Kill();
        rangeAttackButtonTween.Kill();

        heroAbilityCooldown = 0.0f;
        splitCooldown = 0.0f;
        rangeAttackCooldown = 0.0f;


        if(Player.Instance != null)
        {
            Hero hero = Player.Instance.CurrentNation.GetCurrentHero();

            if(hero != null)
            {
                HeroSkill heroSkill = hero.GetCurrentActiveHeroSkill();

                if(heroSkill != null)
                {
                    IsHeroAbilityButtonActive = true;
                    ButtonHeroAbilityCancelObject.SetActive(false);
                    ButtonHeroAbilityObject.SetActive(true);

                    ImageFillHeroAbility.fillAmount = 0f;
                    ButtonHeroAbility.targetGraphic.color = (Color)activeColor;
                }
                else
                {
                    IsHeroAbilityButtonActive = false;
                    ImageFillHeroAbility.fillAmount = 1f;
                }
            }
            else
            {
                IsHeroAbilityButtonActive = false;
                ImageFillHeroAbility.fillAmount = 1f;
            }
        }

        // If the range upgrade is not enabled, the range button's state is left unchanged.
        if(UpgradeController.Instance != null && UpgradeController.Instance.IsRangAttackEnabled() == true)
        {
            ButtonRangeAttack.targetGraphic.color = (Color)activeColor;

            IsRangeAttackButtonActive = true;
            ImageFillRangeAttack.fillAmount = 0f;
            ButtonRangeAttackCancelObject.SetActive(false);
            ButtonRangeAttackObject.SetActive(true);
        }

        if (SwarmGroupController.Instance != null && SwarmGroupController.Instance.IsSwarmBigEnoughToBeSplitted())
        {
            // Reuses the cooldown-complete path, so the ready effect also flashes here.
            SetSplitButtonActive();
        }
        else
        {
            IsSplitButtonActive = false;
            ImageFillSplitt.enabled = true;
            ImageFillSplitt.fillAmount = 1f;
        }
            

        // Killing a tween leaves its last countdown text in place, so all three texts are cleared
        // here.
        textSplitCoolDown.text = string.Empty;
        textRangeAttackCoolDown.text = string.Empty;
        textHeroAbilityCoolDown.text = string.Empty;
    }

    #region monoMethods

    /// <summary>
    /// Sets the singleton and makes each overlay sweep radially, so a fill between 0 and 1 reads as
    /// a clock-style cooldown.
    /// </summary>
    private void Awake()
    {
        Instance = this;

        PanelTop.SetActive(true);

        ImageFillSplitt.fillMethod = Image.FillMethod.Radial360;
        ImageFillRangeAttack.fillMethod = Image.FillMethod.Radial360;
        ImageFillHeroAbility.fillMethod = Image.FillMethod.Radial360;
    }

    /// <summary>
    /// Subscribes to zoom and mission events, then sets the initial button state.
    /// UpgradeController, TutorialController and the player's current nation must already exist
    /// when this component is enabled.
    /// </summary>
    private void OnEnable()
    {
        SwarmGroupController.OnZoomInCameraForRangeAttack += HandleOnZoomInCameraForRangeAttack;
        SwarmGroupController.OnZoomOutCameraForRangeAttack += HandleOnZoomOutCameraForRangeAttack;
        MissionController.OnMissionCreated += HandleOnMissionCreated;

        //------------------ Buttons-Initialisierung

        rangeAttackUpgraded = UpgradeController.Instance.IsRangAttackEnabled();

        ButtonRangeAttack.gameObject.SetActive(rangeAttackUpgraded);

        ImageFillRangeAttack.fillAmount = (rangeAttackUpgraded) ? 0 : 1;

        IsRangeAttackButtonActive = rangeAttackUpgraded;

        // The split button is visible only when the tutorial allows it, and it always starts
        // inactive with a full overlay until a Switch call or ActionRespawn arms it.
        ButtonSplitt.gameObject.SetActive(TutorialController.Instance.IsShowSplitButton);

        PanelAnnouncer.SetActive(!TutorialController.Instance.IsInTutorial);

        // IsHeroSkillAvailable also loads the skill icon into both hero images as a side effect.
        if (IsHeroSkillAvailable())
        {
            IsHeroAbilityButtonActive = true;
            ImageFillHeroAbility.fillAmount = 0f;
            ButtonHeroAbilityCancelObject.SetActive(false);
            ButtonHeroAbilityObject.SetActive(true);
        }
        else
        {
            ButtonHeroAbility.gameObject.SetActive(false);
            IsHeroAbilityButtonActive = false;
            ImageFillHeroAbility.fillAmount = 1f;
        }

        IsSplitButtonActive = false;
        ImageFillSplitt.fillAmount = 1f;

        textSplitCoolDown.text = string.Empty;
        textRangeAttackCoolDown.text = string.Empty;
        textHeroAbilityCoolDown.text = string.Empty;

        if (TutorialController.Instance != null && !TutorialController.Instance.IsInTutorial)
        {
            PanelTop.SetActive(true);
        }
    }

    private void OnDisable()
    {
        SwarmGroupController.OnZoomInCameraForRangeAttack -= HandleOnZoomInCameraForRangeAttack;
        SwarmGroupController.OnZoomOutCameraForRangeAttack -= HandleOnZoomOutCameraForRangeAttack;
        MissionController.OnMissionCreated -= HandleOnMissionCreated;
    }

    #region Eventhandler

    /// <summary>
    /// On zoom-out, the button for the attack in progress switches to its cancel variant with a
    /// clear overlay. The other attack button and the split button are hidden.
    /// </summary>
    private void HandleOnZoomOutCameraForRangeAttack(bool isHeroRangeAttack)
    {
        if (isHeroRangeAttack)
        {
            ButtonHeroAbility.gameObject.SetActive(true);
            ButtonHeroAbilityObject.SetActive(false);
            ButtonHeroAbilityCancelObject.SetActive(true);
            ImageFillHeroAbility.fillAmount = 0f;
            ButtonRangeAttack.gameObject.SetActive(false);
        }
        else
        {
            //Button desktivieren wenn 8te Mission aktiv ist

            ButtonRangeAttack.gameObject.SetActive(true);
            ButtonRangeAttackObject.SetActive(false);
            ButtonRangeAttackCancelObject.SetActive(true);
            ImageFillRangeAttack.fillAmount = 0f;

            ButtonHeroAbility.gameObject.SetActive(false);

            // During the tutorial, a current mission with ID "8" keeps the range button hidden.
            if(TutorialController.Instance.IsInTutorial && MissionController.Instance.GetCurrentMission() != null)
            {
                if(MissionController.Instance.GetCurrentMission().MissionID.Equals("8"))
                {
                    ButtonRangeAttack.gameObject.SetActive(false);
                }
            }
        }

        ButtonSplitt.gameObject.SetActive(false);
    }

    /// <summary>
    /// Reverses the zoom-out layout. The range overlay is cleared only when no range cooldown is
    /// running, so an active countdown keeps its fill. The hero button reappears only if a skill is
    /// available, which also reloads its icon.
    /// </summary>
    private void HandleOnZoomInCameraForRangeAttack()
    {
        ButtonRangeAttack.gameObject.SetActive(true);
        ButtonRangeAttackObject.SetActive(true);
        ButtonRangeAttackCancelObject.SetActive(false);

        ButtonHeroAbilityObject.SetActive(true);
        ButtonHeroAbilityCancelObject.SetActive(false);

        if (!SwarmGroupController.Instance.IsRangeAttackCooldownActive)
        {
            ImageFillRangeAttack.fillAmount = 0f;
        }

        ButtonHeroAbility.gameObject.SetActive(IsHeroSkillAvailable());
        ButtonSplitt.gameObject.SetActive(true);
    }

    /// <summary>
    /// During the tutorial, the creation of a mission with ID "8" makes the range button visible.
    /// </summary>
    private void HandleOnMissionCreated(Mission mission)
    {
        if(TutorialController.Instance.IsInTutorial && mission != null)
        {
            if(mission.MissionID.Equals("8"))
            {
                ButtonRangeAttack.gameObject.SetActive(true);
            }
        }
    }

    #endregion

    #endregion


    /// <summary>
    /// Returns true when the current hero has an active skill. In that case it also loads a sprite
    /// from Resources at UpgradeEffectIcons/ followed by the skill's effect type and assigns it to
    /// both the icon and its overlay.
    /// </summary>
    private bool IsHeroSkillAvailable()
    {
        Hero hero = Player.Instance.CurrentNation.GetCurrentHero();

        if (hero != null)
        {
            HeroSkill heroSkill = hero.GetCurrentActiveHeroSkill();

            if (heroSkill != null)
            {
                Sprite sprite = Resources.Load<Sprite>("UpgradeEffectIcons/" + heroSkill.GetActiveSkillEffectType());
                ImageFillHeroAbility.sprite = sprite;
                ImageHeroAbility.sprite = sprite;
                return true;
            }
        }

        return false;
    }

    //-------------------- Split Button-Handling 
    private void SetSplitButtonFillAmount(float value)
    {
        // value is tween progress from 0 to 1, so targetValue is seconds left: with splitCooldown
        // 5 and value 0.4 it is 3. Below one second one decimal is shown (value 0.9 gives 0.5);
        // otherwise N0 shows a whole number.
        float targetValue = splitCooldown - value * splitCooldown;

        if (targetValue < 1)
        {
            textSplitCoolDown.text = targetValue.ToString("F1");
        }
        else
        {
            textSplitCoolDown.text = targetValue.ToString("N0");
        }

        // The overlay shrinks as progress grows and is empty exactly when the tween completes.
        ImageFillSplitt.fillAmount = 1.0f - value;
    }

    /// <summary>
    /// Called on tween completion and by ActionRespawn. It sets the flag, disables the overlay
    /// image, restores the active tint and shows the ready effect for one second.
    /// </summary>
    private void SetSplitButtonActive()
    {
        IsSplitButtonActive = true;
        textSplitCoolDown.text = string.Empty;
        ImageFillSplitt.enabled = false;
        ButtonSplitt.targetGraphic.color = (Color)activeColor;

        ButtonSplitReadyFx.SetActive(true);
        Invoke("DeactivateButtonSplitReadyFx", 1f);
    }

    private void DeactivateButtonSplitReadyFx()
    {
        ButtonSplitReadyFx.SetActive(false);
    }

    private void DeactivateButtonSplitPressFx()
    {
        ButtonSplitPressFx.SetActive(false);
    }
    //------------------- end

    //-------------------- Range-Button-Handling 
    private void SetRangeAttackButtonFillAmount(float value)
    {
        // Same conversion as the split countdown, using rangeAttackCooldown.
        float targetValue = rangeAttackCooldown - value * rangeAttackCooldown;

        if (targetValue < 1)
        {
            textRangeAttackCoolDown.text = targetValue.ToString("F1");
        }
        else
        {
            textRangeAttackCoolDown.text = targetValue.ToString("N0");
        }

        ImageFillRangeAttack.fillAmount = 1.0f - value;
    }

    /// <summary>
    /// Completion callback of the range cooldown, mirroring SetSplitButtonActive.
    /// </summary>
    private void SetRangeAttackButtonActive()
    {
        IsRangeAttackButtonActive = true;
        textRangeAttackCoolDown.text = string.Empty;
        ImageFillRangeAttack.enabled = false;
        ButtonRangeAttack.targetGraphic.color = (Color)activeColor;

        ButtonRangeAttackReadyFx.SetActive(true);
        Invoke("DeactivateButtonRangeAttackReadyFx", 1f);
    }

    private void DeactivateButtonRangeAttackReadyFx()
    {
        ButtonRangeAttackReadyFx.SetActive(false);
    }

    private void DeactivateButtonRangeAttackPressFx()
    {
        ButtonRangeAttackPressFx.SetActive(false);
    }
    //--------------------- end

    //-------------------- Hero-Button-Handling 
    private void SetHeroAbilityButtonFillAmount(float value)
    {
        // Same conversion as the split countdown, using heroAbilityCooldown.
        float targetValue = heroAbilityCooldown - value * heroAbilityCooldown;

        if (targetValue < 1)
        {
            textHeroAbilityCoolDown.text = targetValue.ToString("F1");
        }
        else
        {
            textHeroAbilityCoolDown.text = targetValue.ToString("N0");
        }

        ImageFillHeroAbility.fillAmount = 1.0f - value;
    }

    /// <summary>
    /// Completion callback of the hero cooldown, mirroring SetSplitButtonActive.
    /// </summary>
    private void SetHeroAbilityButtonActive()
    {
        IsHeroAbilityButtonActive = true;
        textHeroAbilityCoolDown.text = string.Empty;
        ImageFillHeroAbility.enabled = false;
        ButtonHeroAbility.targetGraphic.color = (Color)activeColor;

        ButtonHeroReadyFx.SetActive(true);
        Invoke("DeactivateButtonHeroReadyFx", 1f);
    }

    private void DeactivateButtonHeroReadyFx()
    {
        ButtonHeroReadyFx.SetActive(false);
    }

    private void DeactivateButtonHeroPressFx()
    {
        ButtonHeroPressFx.SetActive(false);
    }
    //--------------------- end

    private bool CanExecuteAction()
    {
        // Of the three click handlers, only ActionRangeAttackClick consults this check.
        if (InputController.Instance.ActionFreezeCoolDownIsActive)
        {
            return false;
        }

        return true;
    }
   
}
