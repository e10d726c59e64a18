/*
 * Asks whether the cloud save should replace the local save. Both answers pass the choice to
 * SaveController and close all feedback screens.
 */
using UnityEngine;

public class UIOverrideSaveFeedback : MonoBehaviour
{
    #region button callbacks

    public void ActionCancelOverride()
    {
        // Cancelling also stores 0 under "ShowOverrideCloudSave". Save writes the preferences to
        // disk right away rather than waiting for them to be saved later.
        PlayerPrefs.SetInt("ShowOverrideCloudSave", 0);
        PlayerPrefs.Save();
        SaveController.Instance.OverrideLocalSaveWithCloud(false);
        Close();
    }

    public void ActionOverrideSave()
    {
        SaveController.Instance.OverrideLocalSaveWithCloud(true);
        Close();
    }

    #endregion

    #region private methods

    private void Close()
    {
        UIFeedbackController.Instance.CloseAllFeedbackScreens();
    }

    #endregion
}
