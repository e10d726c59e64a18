/*
 * Button handlers that close this screen, with the connect button starting a Facebook login first.
 */
using UnityEngine;

public class UIFacebookConnect : MonoBehaviour
{
    public void ActionClose()
    {
        UIFeedbackController.Instance.CloseFeedbackScreen(gameObject);
    }

    public void ActionFacebookConnect()
    {
        FacebookController.Instance.Login();
        ActionClose();
    }
}
