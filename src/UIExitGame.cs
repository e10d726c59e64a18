/*
 * Button handlers for the exit prompt: both close all feedback screens, and the exit action then
 * quits the game.
 */
using UnityEngine;

public class UIExitGame : MonoBehaviour
{
    public void ActionExitGame()
    {
        UIFeedbackController.Instance.CloseAllFeedbackScreens();
        ExitController.Instance.QuitGame();
    }

    public void ActionClose()
    {
        UIFeedbackController.Instance.CloseAllFeedbackScreens();
    }
}
