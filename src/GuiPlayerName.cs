/*
 * Shows the current player name as an input placeholder when enabled. When editing ends, it stores
 * a non-empty entry and pushes it to the server.
 */
using UnityEngine;
using UnityEngine.UI;

public class GuiPlayerName : MonoBehaviour
{
    [SerializeField]
    private Text placeHolderText;

    private void OnEnable()
    {
        InitScreen();
    }

    /// <summary>
    /// Inits this instance.
    /// </summary>
    private void InitScreen()
    {
        placeHolderText.text = Player.Instance.PlayerName;
    }

    public void OnEndEdit(string input)
    {
        // Empty input keeps the old name and skips the server update.
        if (!string.IsNullOrEmpty(input))
        {
			Player.Instance.PlayerName = input;
			ServerCommunicationController.Instance.UpdateUser();
        }
    }

    /// <summary>
    /// Actions the close.
    /// </summary>
    public void ActionClose()
    {
        UIFeedbackController.Instance.CloseAllFeedbackScreens();
    }
}
