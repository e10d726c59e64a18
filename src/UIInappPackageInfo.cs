/*
 * A popup describing one purchasable package. InitPackageInfo stores the item and fills the title,
 * description, icon and category background. It also shows either an in-game currency price with
 * an icon or a real-money price. The buy button sends the purchase to BuffController when the
 * category's enum name starts with "Buff", and to IABController otherwise. It then closes this
 * popup. InitPackageInfo must run before ActionBuyPackage, because buying reads the stored item.
 */
using System.Globalization;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class UIInappPackageInfo : MonoBehaviour
{
    #region member data

    #region serialized members

    [SerializeField] private Text TextTitle;
    [SerializeField] private Text TextDescription;
    [SerializeField] private Text TextRealCurrency;
    [SerializeField] private Text TextInAppCurrency;
    [SerializeField] private Image ImageCurrency;
    [SerializeField] private GameObject RealCurrency;
    [SerializeField] private GameObject InAppCurrency;
    [SerializeField] private Image ImagePackage;
    [SerializeField] private Image ImagePackageBg;
    [SerializeField] private Sprite spriteBlueBg;
    [SerializeField] private Sprite spriteGreenBg;
    [SerializeField] private Sprite spriteRedBg;
    [SerializeField] private Sprite spriteBrownBg;
    [SerializeField] private Sprite spriteGoldBg;

    [SerializeField] private Sprite SpriteGoldCurrency;
    [SerializeField] private Sprite SpriteRubiesCurrency;

    #endregion

    #region private members

    /// <summary>
    /// Set by InitPackageInfo and read by ActionBuyPackage.
    /// </summary>
    private IABItem iabItem;

    #endregion

    #endregion

    #region public API

    public void InitPackageInfo(IABItem item)
    {
        this.iabItem = item;

        // The prefix test works on the enum name, so categories such as BuffXp or BuffGold take
        // this branch. For them, Title and Description are used directly as localization keys.
        if(iabItem.IabCategory.ToString().StartsWith("Buff"))
        {
            this.TextTitle.text = ScriptLocalization.Get(iabItem.Title);
            this.TextDescription.text = ScriptLocalization.Get(iabItem.Description);
        }
        else
        {
            // Other items build keys from the product id: Pack and InappBuff use
            // "<ProductID>.PopUp" for the description, the rest use "<ProductID>.Description", and
            // the title is always "<ProductID>.Title".
            if (iabItem.IabCategory == Enums.IABCategory.Pack || iabItem.IabCategory == Enums.IABCategory.InappBuff)
            {
                this.TextDescription.text = ScriptLocalization.Get(iabItem.ProductID + ".PopUp");
            }
            else
            {
                this.TextDescription.text = ScriptLocalization.Get(iabItem.ProductID + ".Description");
            }
            this.TextTitle.text = ScriptLocalization.Get(iabItem.ProductID + ".Title");
        }

        this.ImagePackage.sprite = iabItem.ShopIcon;

        SetPackageBg(iabItem.IabCategory);
        // The strings "Rubies", "Ruby" and "Gold" mean an in-game price shown beside a currency
        // icon. Any other value is treated as a real-money code written after the price, so a
        // price of 4.99 with currency "USD" reads "4.99 USD".
        switch(iabItem.Currency)
        {
            case "Rubies":
            case "Ruby":
            case "Gold":
                RealCurrency.SetActive(false);
                InAppCurrency.SetActive(true);
                this.TextInAppCurrency.text = iabItem.Price.ToString(CultureInfo.CurrentCulture);
                // Anything that is not exactly "Gold" here, meaning "Rubies" or "Ruby", gets the
                // rubies sprite.
                this.ImageCurrency.sprite = iabItem.Currency.Equals("Gold") ? SpriteGoldCurrency : SpriteRubiesCurrency;
                break;
            default:
                RealCurrency.SetActive(true);
                InAppCurrency.SetActive(false);
                this.TextRealCurrency.text = iabItem.Price + " " + iabItem.Currency;
                break;
        }
    }

    #endregion

    #region button callbacks

    public void ActionClose()
    {
        CloseScreen();
    }

    /// <summary>
    /// Uses the same enum-name prefix test as InitPackageInfo to choose between the buff purchase
    /// path and the in-app purchase path.
    /// </summary>
    public void ActionBuyPackage()
    {
        if (iabItem.IabCategory.ToString().StartsWith("Buff"))
        {
            BuffController.Instance.Purchase(this.iabItem.ProductID);
        }
        else
        {
            IABController.Instance.Purchase(this.iabItem.ProductID);
        }
        // Closes only this popup, while ActionClose closes every open feedback screen.
        UIFeedbackController.Instance.CloseFeedbackScreen(this.gameObject);
    }

    #endregion

    #region private methods

    private void CloseScreen()
    {
        UIFeedbackController.Instance.CloseAllFeedbackScreens();
    }

    /// <summary>
    /// Maps each category to one of the five background sprites, with several categories sharing a
    /// colour. A category not listed logs a warning and falls back to the blue background.
    /// </summary>
    private void SetPackageBg(Enums.IABCategory iabCategory)
    {
        switch(iabCategory)
        {
            case Enums.IABCategory.Goldpack:
                this.ImagePackageBg.sprite = spriteGoldBg;
                break;
            case Enums.IABCategory.Rubypack:
                this.ImagePackageBg.sprite = spriteRedBg;
                break;
            case Enums.IABCategory.Special:
                this.ImagePackageBg.sprite = spriteBlueBg;
                break;
            case Enums.IABCategory.FreeCoin:
            case Enums.IABCategory.FreeRubies:
                this.ImagePackageBg.sprite = spriteGreenBg;
                break;
            case Enums.IABCategory.Pack:
                this.ImagePackageBg.sprite = spriteBrownBg;
                break;
            case Enums.IABCategory.Legions:
            case Enums.IABCategory.LegionLimit:
                this.ImagePackageBg.sprite = spriteBlueBg;
                break;
            case Enums.IABCategory.Heroes:
                this.ImagePackageBg.sprite = spriteBlueBg;
                break;
            case Enums.IABCategory.BuffXp:
                this.ImagePackageBg.sprite = spriteBrownBg;
                break;
            case Enums.IABCategory.BuffGold:
                this.ImagePackageBg.sprite = spriteGoldBg;
                break;
            case Enums.IABCategory.BuffAttack:
                this.ImagePackageBg.sprite = spriteRedBg;
                break;
            case Enums.IABCategory.BuffDefense:
                this.ImagePackageBg.sprite = spriteBrownBg;
                break;
            case Enums.IABCategory.BuffSpeed:
                this.ImagePackageBg.sprite = spriteGreenBg;
                break;
            case Enums.IABCategory.BuffEnergy:
                this.ImagePackageBg.sprite = spriteBlueBg;
                break;
            case Enums.IABCategory.InappBuff:
                this.ImagePackageBg.sprite = spriteBlueBg;
                break;
            default:
                DebugController.LogWarning("No case for category: " + iabCategory + " found!");
                this.ImagePackageBg.sprite = spriteBlueBg;
                break;
        }
    }

    #endregion
}
