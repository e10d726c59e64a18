/*
 * A purchase confirmation that shows the bought item's shop icon and its localized
 * "<ProductID>.Title".
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class UIShopBoughtFeedback : MonoBehaviour
{
    #region member data

    #region serialized members

    [SerializeField] private Image imageInAppItem;
    [SerializeField] private Text textInAppItemTitle;

    #endregion

    #endregion

    #region public API

    public void InitBoughtFeedback(IABItem iabItem)
    {
        this.imageInAppItem.sprite = iabItem.ShopIcon;
        this.textInAppItemTitle.text = ScriptLocalization.Get(iabItem.ProductID + ".Title");
    }

    #endregion

    #region button callbacks

    public void ActionClose()
    {
        // IABController is notified before this popup closes itself.
        IABController.Instance.IABFeedbackGuiClosed();
        UIFeedbackController.Instance.CloseFeedbackScreen(this.gameObject);
    }

    #endregion
}
