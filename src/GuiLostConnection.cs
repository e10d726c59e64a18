/*
 * Marks the running game as canceled, then asks the GUI controller to cancel it.
 */
using UnityEngine;

public class GuiLostConnection : MonoBehaviour
{
    #region ButtonActions

    public void ActionQuitGame()
    {
        GameController.Instance.GameCanceled = true;
        GUIController.Instance.ActionCancelGame();
    }

    #endregion
}
