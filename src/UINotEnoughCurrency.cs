/*
 * A popup telling the player they lack a currency. InitScreen stores the reward and shows gold
 * visuals for a Gold reward, or rubies visuals for any other type. Opening the shop closes this
 * popup, switches to the shop screen and opens the currency shop on the tab for the same currency.
 * InitScreen must run first, because ActionOpenShop reads the stored reward.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class UINotEnoughCurrency : MonoBehaviour
{
    #region member data

    #region serialized members

    [SerializeField] private Text TextDescription;
    [SerializeField] private Image ImageCurrency;
    [SerializeField] private Sprite SpriteRubies;
    [SerializeField] private Sprite SpriteGold;

    #endregion

    #region private members

    private Reward reward;

    #endregion

    #endregion

    #region public API

    public void InitScreen(Reward notEnoughReward)
    {
        this.reward = notEnoughReward;

        // Every type other than Gold falls into the rubies case; placing default first does not
        // change matching in C#.
        switch (this.reward.GetRewardType())
        {
            default:
                this.ImageCurrency.sprite = this.SpriteRubies;
                this.TextDescription.text = ScriptLocalization.Get("FeedbackNotEnoughCurrency.Rubies");
                break;
            case RewardType.Gold:
                this.ImageCurrency.sprite = this.SpriteGold;
                this.TextDescription.text = ScriptLocalization.Get("FeedbackNotEnoughCurrency.Gold");
                break;
        }
    }

    #endregion

    #region button callbacks

    public void ActionOpenShop()
    {
        UIFeedbackController.Instance.CloseFeedbackScreen(this.gameObject);
        // The shop screen is opened before the in-app shop is told which currency tab to show.
        MainUIController.Instance.OpenScreen(GameScreen.Shop, null);


        switch (this.reward.GetRewardType())
        {
            case RewardType.Gold:
                GuiIabShop.Instance.OpenShop(Enums.IabShopType.Currency, Enums.InappShopFilter.InappGold);
                break;
            default:
                GuiIabShop.Instance.OpenShop(Enums.IabShopType.Currency, Enums.InappShopFilter.InappRubies);
                break;
        }
    }

    public void ActionClose()
    {
        UIFeedbackController.Instance.CloseFeedbackScreen(this.gameObject);
    }

    #endregion
}
