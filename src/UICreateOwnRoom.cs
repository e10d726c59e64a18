/*
 * Answers the create-own-room prompt: its two buttons raise a static event with true for a new
 * room or false for cancel, then close all feedback screens. A toggle handler stores the choice to
 * show the prompt again in PlayerPrefs.
 */
using UnityEngine;

public class UICreateOwnRoom : MonoBehaviour
{
    public delegate void OnCreateOnRoomClickedHandler(bool newRoom);
    public static event OnCreateOnRoomClickedHandler OnCreateOnRoomClicked;

    public void ActionCancel()
    {
        SendEvent(false);
    }  
    
    public void ActionCreateNewRoom()
    {
        SendEvent(true);
    }

    private void OnValueChanged(bool toggle)
    {
        // Stored as 1 for on and 0 for off under the "ShowCreateOwnRoomAgain" key.
        PlayerPrefs.SetInt("ShowCreateOwnRoomAgain", toggle ? 1 : 0);
    }
    
    private void SendEvent(bool newRoom)
    {
        if (OnCreateOnRoomClicked != null)
        {
            OnCreateOnRoomClicked(newRoom);
        }
        UIFeedbackController.Instance.CloseAllFeedbackScreens();
    }
}
