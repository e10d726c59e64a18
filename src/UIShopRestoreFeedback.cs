/*
 * Closes only this feedback popup when its button is pressed.
 */
using UnityEngine;

public class UIShopRestoreFeedback : MonoBehaviour
{
    #region button callbacks

    public void ActionClose()
    {
        UIFeedbackController.Instance.CloseFeedbackScreen(this.gameObject);
    }

    #endregion
}
