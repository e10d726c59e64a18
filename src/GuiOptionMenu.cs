/*
 * Runs the settings screen. OnEnable fills each control from the current audio, option, cloud-save
 * and Facebook state. The public Action methods, wired to the controls, write user changes back to
 * OptionController, the audio system, SaveController, IABController and FacebookController.
 * Facebook login, logout and friend-loaded events are subscribed only while the menu is enabled,
 * and each one relabels the Facebook button. Dropdown indexes double as ids: the quality index is
 * cast to Enums.Quality, and the language and color indexes are passed on as ids.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using System.Runtime;

public class GuiOptionMenu : MonoBehaviour
{
    [SerializeField]
    private Toggle MusicToggle;
    [SerializeField]
    private Toggle EffectsToggle;
    [SerializeField]
    private Dropdown LanguageDropdown;
    [SerializeField]
    private Dropdown VideoSettingsQualityDropdown;
    [SerializeField]
    private Text BundleVersionCodeText;
    [SerializeField]
    private Toggle SaveEnergyToggle;
    [SerializeField]
    private Dropdown PlayerColorDropdown;

    [SerializeField]
    private Toggle toggleEnableCloudSave;

    [SerializeField]
    private Text textCloudSave;

    [SerializeField]
    private GameObject goCloudSaveEntry;

    [SerializeField]
    private Text TextBtnFacebook;

    /// <summary>
    /// Looked up in OnEnable; when no audio system is found, the music and effects actions do
    /// nothing.
    /// </summary>
    Audio audioSystem;

    #region MONOBEHAVIOUR
    private void OnDisable()
    {
        // Removes the same handlers OnEnable adds, so a hidden menu stops relabelling its button
        // on Facebook events.
        SPFacebook.OnLogOut -= HandleOnLogOut;
        SPFacebook.OnLoginStarted -= HandleOnLogin;
        FacebookController.OnFriendsLoaded -= SetFacebookOptions;
    }

    private void OnEnable()
    {
        SPFacebook.OnLogOut += HandleOnLogOut;
        SPFacebook.OnLoginStarted += HandleOnLogin;
        FacebookController.OnFriendsLoaded += SetFacebookOptions;

        // Set before the options are rebuilt. RefreshVideoSettingsQualityDropdown sets it again at
        // the end of OnEnable, after save-energy mode may have changed the quality.
        VideoSettingsQualityDropdown.value = (int)OptionController.Instance.CurrentQuality;

        audioSystem = AudioLocator.GetAudio();
        if (audioSystem)
        {
            MusicToggle.isOn = audioSystem.MusicEnabled;
            EffectsToggle.isOn = audioSystem.EffectsEnabled;
        }

        SaveEnergyToggle.isOn = OptionController.Instance.IsSaveEnergyMode;
        // Opening the screen in save-energy mode forces Low quality again and locks the dropdown,
        // matching what ActionToggleSaveEnergy does.
        if (OptionController.Instance.IsSaveEnergyMode)
        {
            OptionController.Instance.CurrentQuality = Enums.Quality.Low;
            VideoSettingsQualityDropdown.interactable = false;
        }

        SetCloudSaveOptions();

        BundleVersionCodeText.text = Helpers.GetBundleVersionCode();

        if (LanguageDropdown != null)
        {
            List<Dropdown.OptionData> languageOptions = new List<Dropdown.OptionData>();
            List<string> allLanguages = LocalizationManager.GetAllLanguages();
            string name;
            // Each language name is cut before its last '(' and then loses one more character, so
            // 'English (US)' becomes 'English' and is shown through the key 'Language.English'.
            // Every name must contain '(' with a character before it.
            foreach (var loc in allLanguages)
            {
                name =  loc.Substring(0, loc.LastIndexOf("("));
                name = name.Remove(name.Length-1);
                languageOptions.Add(new Dropdown.OptionData { text = ScriptLocalization.Get("Language." + name) });
            }
            // Options are built in GetAllLanguages order, so the selected index is the LanguageId
            // set here and later passed to ChangeLanguage.
            LanguageDropdown.options = languageOptions;
            LanguageDropdown.value = OptionController.Instance.LanguageId;
        }

        RefreshVideoSettingsQualityDropdown();
        
        if (PlayerColorDropdown != null)
        {
            List<Dropdown.OptionData> colorOptions = new List<Dropdown.OptionData>();
            // Colors are listed in PlayerColors.ColorNames order, which makes the dropdown index
            // the PlayerColorId.
            foreach (var colorName in PlayerColors.ColorNames)
                colorOptions.Add(new Dropdown.OptionData { text = ScriptLocalization.Get("Color." + colorName) });
            PlayerColorDropdown.options = colorOptions;
            PlayerColorDropdown.value = OptionController.Instance.PlayerColorId;
        }


        SetFacebookOptions();

    }
    #endregion MONOBEHAVIOUR

    private void HandleOnLogin()
    {
        TextBtnFacebook.text = ScriptLocalization.Get("Settings.Facebook.Logout");
    }

    private void HandleOnLogOut()
    {
        TextBtnFacebook.text = ScriptLocalization.Get("Settings.Facebook.Login");
    }


    /// <summary>
    /// Also runs as the FacebookController.OnFriendsLoaded handler, and reads the current login
    /// state rather than relying on the last login or logout event.
    /// </summary>
    void SetFacebookOptions()
    {
        if (FacebookController.Instance.IsLoggedInFacebook())
            HandleOnLogin();
        else
            HandleOnLogOut();
    }

    private void SetCloudSaveOptions()
    {
        // Only Android and iPhone show the cloud-save entry, each with its own label; every other
        // platform hides it.
        bool deviceSupportsCloudSave = true;
        var platform = Application.platform;

        switch (platform)
        {
            case RuntimePlatform.Android:
                textCloudSave.text = ScriptLocalization.Get("Settings.CloudSave.Android");
                break;
            case RuntimePlatform.IPhonePlayer:
                textCloudSave.text = ScriptLocalization.Get("Settings.CloudSave.iOS");
                break;
            default:
                deviceSupportsCloudSave = false;
                break;
        }

        if (deviceSupportsCloudSave)
        {
            // The toggle is synced from SaveController only when the entry is shown.
            bool isCloudSaveEnabled = SaveController.Instance.IsCloudSaveEnabled();
            toggleEnableCloudSave.isOn = isCloudSaveEnabled;
            goCloudSaveEntry.SetActive(true);
        }
        else
        {
            goCloudSaveEntry.SetActive(false);
        }
    }

    private void RefreshVideoSettingsQualityDropdown()
    {
        if (VideoSettingsQualityDropdown != null)
        {
            // The option order High, Medium, Low must match the numeric values of Enums.Quality,
            // because the index is cast to and from that enum.
            List<Dropdown.OptionData> videoQualityOptions = new List<Dropdown.OptionData>();
            videoQualityOptions.Add(new Dropdown.OptionData { text = ScriptLocalization.Get("Settings.Quality.High") });
            videoQualityOptions.Add(new Dropdown.OptionData { text = ScriptLocalization.Get("Settings.Quality.Medium") });
            videoQualityOptions.Add(new Dropdown.OptionData { text = ScriptLocalization.Get("Settings.Quality.Low") });
            VideoSettingsQualityDropdown.options = videoQualityOptions;
            VideoSettingsQualityDropdown.value = (int)OptionController.Instance.CurrentQuality;

        }
    }


    public void ActionClose()
    {
        MainUIController.Instance.OpenScreen(GameScreen.MainScreen);
    }

    public void ActionCloudSync()
    {
        SaveController.Instance.SyncCloudSave();
    }

    public void ActionToggleCloudSave()
    {
        // Stores the flag and saves it to disk before EnableCloudSave runs.
        PlayerPrefs.SetInt("ShowOverrideCloudSave", 1);
        PlayerPrefs.Save();
        SaveController.Instance.EnableCloudSave(toggleEnableCloudSave.isOn);
    }

    public void ActionToggleMusic()
    {
        if (audioSystem != null)
            audioSystem.MusicEnabled = MusicToggle.isOn;
    }

    public void ActionToggleEffects()
    {
        if (audioSystem != null)
        {
            // One toggle drives both gameplay and UI effect sounds.
            audioSystem.EffectsEnabled = EffectsToggle.isOn;
            audioSystem.UiEffectsEnabled = EffectsToggle.isOn;
        }
    }

    public void ActionToggleSaveEnergy()
    {
        OptionController.Instance.IsSaveEnergyMode = SaveEnergyToggle.isOn;
        // The dropdown is locked while save-energy mode is on. Turning the mode off unlocks it but
        // leaves the quality at Low until the user picks another.
        VideoSettingsQualityDropdown.interactable = !SaveEnergyToggle.isOn;
        if (OptionController.Instance.IsSaveEnergyMode)
            OptionController.Instance.CurrentQuality = Enums.Quality.Low;
        // Rebuilds the options and reads CurrentQuality again so the dropdown shows the forced Low
        // value.
        RefreshVideoSettingsQualityDropdown();
    }

    public void ActionLanguageDropdownUsed()
    {
        OptionController.Instance.ChangeLanguage(LanguageDropdown.value);
    }

    public void ActionVideoQualitySettingsDropdownUsed()
    {
        OptionController.Instance.CurrentQuality = (Enums.Quality)VideoSettingsQualityDropdown.value;
    }

    public void ActionRestorePurchase()
    {
        IABController.Instance.RestoreCompletedTransactions();
    }

    public void ActionPlayerColorDropdownUsed()
    {
        OptionController.Instance.ChangePlayerColor(PlayerColorDropdown.value);
    }

    public void ActionFacebookConnect()
    {
        // One button both logs in and logs out, depending on the current login state.
        if (FacebookController.Instance.IsLoggedInFacebook())
            FacebookController.Instance.Logout();
        else
            FacebookController.Instance.Login();
    }
}
