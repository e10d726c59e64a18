/*
 * Both button actions close this screen through UIFeedbackController.CloseFeedbackScreen.
 */
using UnityEngine;

public class UIFacebookInvite : MonoBehaviour
{   
    public void ActionClose()
    {
        UIFeedbackController.Instance.CloseFeedbackScreen(gameObject);
    }

    public void ActionFacebookInvite()
    {
        UIFeedbackController.Instance.CloseFeedbackScreen(gameObject);
    }
}
