/*
 * Holds the player's options (quality, language index, energy-saving mode, notifications and
 * colour index) and moves them between PlayerPrefs, a JSON object and the running game. LoadValues
 * reads from the JSON when one is given and from PlayerPrefs otherwise. SaveValues writes every
 * value to both. Setting energy-saving mode changes the application frame rate at once. After a
 * save game loads, the language index is applied to the localization manager through
 * ChangeLanguage.
 */
using I2.Loc;
using System.Collections.Generic;
using UnityEngine;

public class OptionController : MonoBehaviour {

  public static OptionController Instance;

  public Enums.Quality CurrentQuality;
  public bool IsNotificationActivate;

  private bool isSaveEnergyMode;
  public bool IsSaveEnergyMode
  {
    get
    {
      return isSaveEnergyMode;
    }
    set
    {
      isSaveEnergyMode = value;

      if (isSaveEnergyMode)
      {
        // Energy-saving caps the target frame rate at 30; turning it off restores 60.
        Application.targetFrameRate = 30;
      }
      else
      {
        Application.targetFrameRate = 60;
      }
    }
  }

  private int languageId;
  public int LanguageId
  {
    get
    {
      // With no saved key, the getter stores and returns the position of the current localization
      // language in the language list. If that language is not in the list, it returns the backing
      // field unchanged.
      if (!PlayerPrefs.HasKey("LanguageId"))
      {
        List<string> list = LocalizationManager.GetAllLanguages();
        for (int i = 0; i < list.Count; i++)
        {
          if (list[i].Equals(LocalizationManager.CurrentLanguage))
          {
            PlayerPrefs.SetInt("LanguageId", i);
            languageId = i;
            return i;
          }
        }
      }

      return languageId;
    }

    // Unlike PlayerColorId, this setter does not write PlayerPrefs; SaveValues does that.
    private set
    {
      languageId = value;
    }
  }

  void Awake ()
  {
    Instance = this;
    DebugController.Log(I2.Loc.LocalizationManager.CurrentLanguage);

    // The static event is subscribed here and removed in OnDestroy, so it never calls back into a
    // destroyed instance.
    SaveController.OnSaveGameLoaded += OnSaveGameLoaded;
    IsNotificationActivate = true;
  }

  void OnDestroy ()
  {
    SaveController.OnSaveGameLoaded -= OnSaveGameLoaded;
  }

  private void OnSaveGameLoaded()
  {
    ChangeLanguage(LanguageId);
  }

  public Color PlayerColor;
  private int playerColorId;

  public int PlayerColorId
  {
    get
    {
      return playerColorId;
    }
    private set
    {
      playerColorId = value;
      // Every assignment, including the ones in LoadValues, writes the colour index straight to
      // PlayerPrefs.
      PlayerPrefs.SetInt("PlayerColorId", value);
    }
  }

  public void LoadValues(JSONObject jsonOptions)
  {
    if (jsonOptions == null)
    {
      CurrentQuality = (Enums.Quality)PlayerPrefs.GetInt("QualitySettings", 1);
      LanguageId = PlayerPrefs.GetInt("LanguageId", 0);
      IsSaveEnergyMode = PlayerPrefs.GetInt("IsSaveEnergyMode", 0) != 0;
      // When no key is stored, the current field value is the default, and it is true after Awake.
      IsNotificationActivate = PlayerPrefs.GetInt("IsNotificationActivate", IsNotificationActivate ? 1 : 0) != 0;
      PlayerColorId = PlayerPrefs.GetInt("PlayerColorId", 0);
      return;
    }

    int qualitySetting;
    jsonOptions.GetField(out qualitySetting, "QualitySettings", (int)CurrentQuality);
    CurrentQuality = (Enums.Quality)qualitySetting;

    int languageId;
    // The current property value is the default, so a missing JSON field keeps what was already
    // set. Reading LanguageId here can also write PlayerPrefs through its getter.
    jsonOptions.GetField(out languageId, "LanguageId", LanguageId);
    LanguageId = languageId;

    int isSaveEnergyMode;
    jsonOptions.GetField(out isSaveEnergyMode, "IsSaveEnergyMode", 0);
    IsSaveEnergyMode = isSaveEnergyMode != 0;

    int isNotificationActivate;
    jsonOptions.GetField(out isNotificationActivate, "IsNotificationActivate", IsNotificationActivate ? 1 : 0);
    IsNotificationActivate = isNotificationActivate != 0;

    int playerColorId;
    jsonOptions.GetField(out playerColorId, "PlayerColorId", PlayerColorId);
    PlayerColorId = playerColorId;
  }

  public JSONObject SaveValues()
  {
    JSONObject jsonOptions = new JSONObject();

    PlayerPrefs.SetInt("QualitySettings", (int)CurrentQuality);
    jsonOptions.AddField("QualitySettings", (int)CurrentQuality);

    PlayerPrefs.SetInt("LanguageId", LanguageId);
    jsonOptions.AddField("LanguageId", LanguageId);

    PlayerPrefs.SetInt("IsSaveEnergyMode", IsSaveEnergyMode ? 1 : 0);
    jsonOptions.AddField("IsSaveEnergyMode", IsSaveEnergyMode ? 1 : 0);

    PlayerPrefs.SetInt("IsNotificationActivate", IsNotificationActivate ? 1 : 0);
    jsonOptions.AddField("IsNotificationActivate", IsNotificationActivate ? 1 : 0);

    PlayerPrefs.SetInt("PlayerColorId", PlayerColorId);
    jsonOptions.AddField("PlayerColorId", PlayerColorId);

    return jsonOptions;
  }

  public void ChangeLanguage(int newLanguageId)
  {
    string languageCode = LocalizationManager.CurrentLanguage;
    List<string> list = LocalizationManager.GetAllLanguages();
    // Out-of-range ids are clamped: with 5 languages, 7 becomes 4 and -1 becomes 0.
    newLanguageId = Mathf.Clamp(newLanguageId, 0, list.Count - 1);
    LocalizationManager.CurrentLanguage = list[newLanguageId];

    // UpdateUser is skipped when the clamped index equals the stored one, and it is called before
    // LanguageId changes.
    if (LanguageId != newLanguageId)
    {
      ServerCommunicationController.Instance.UpdateUser();
      LanguageId = newLanguageId;
    }
  }

  public void ChangePlayerColor(int newPlayerColorId)
  {
    PlayerColorId = newPlayerColorId;
  }
}
