/*
 * Closes only this no-connection popup when its button is pressed.
 */
using UnityEngine;

public class UINoInternetConnection : MonoBehaviour
{

    #region button callbacks

    public void ActionClose()
    {
        UIFeedbackController.Instance.CloseFeedbackScreen(this.gameObject);
    }

    #endregion
}
