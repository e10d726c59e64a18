/*
 * Fills one shop product card from an IABItem and routes its buy and info buttons. Setup stores
 * the product id and category, picks a background sprite by category, and loads the localized
 * title and description. It also sets the icon, shows either an in-game or a real-money price, and
 * fills or hides the bonus bubble. The stored category decides both where the text comes from and
 * which controller handles a purchase, so Setup must run before the action methods are used.
 */
using I2.Loc;
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;


public class GuiInappProduct : MonoBehaviour
{
    [SerializeField]
    private Image ImageBg;

    [SerializeField]
    private Text TextTitle;

    [SerializeField]
    private Text TextPrice;

    [SerializeField]
    private GameObject InfoBar;

    [SerializeField]
    private Text TextInfoBar;

    [SerializeField]
    private Text TextDescription;

    [SerializeField]
    private Image ImageItem;

    //-- Currency 

    [SerializeField]
    private GameObject realCurrencyContainer;

    [SerializeField]
    private GameObject inGameCurrencyContainer;

    [SerializeField]
    private Text inGameCurrencyText;

    [SerializeField]
    private Image inGameCurrencySymbol;

    [SerializeField]
    private Sprite RubieCurrencySprite;

    [SerializeField]
    private Sprite GoldCurrencySprite;
    
    [SerializeField]
    private Sprite spriteBlueBg;

    [SerializeField]
    private Sprite spriteGreenBg;

    [SerializeField]
    private Sprite spriteRedBg;

    [SerializeField]
    private Sprite spriteBrownBg;

    [SerializeField]
    private Sprite spriteGoldBg;

    /// <summary>
    /// Kept whole for the info screen, while productId and iabCategory are copied out for purchase
    /// routing.
    /// </summary>
    private IABItem iabItem;

    private string productId;

    private Enums.IABCategory iabCategory;

    public void Setup(IABItem iabProduct)
    {
        iabItem = iabProduct;

        this.productId = iabProduct.ProductID;
        this.iabCategory = iabProduct.IabCategory;

        // Several categories share a sprite. An unlisted category logs a warning and falls back to
        // the blue background.
        switch (iabCategory)
        {
            case Enums.IABCategory.Goldpack:
                ImageBg.sprite = this.spriteGoldBg;
                break;

            case Enums.IABCategory.Rubypack:
                ImageBg.sprite = this.spriteRedBg;
                break;

            case Enums.IABCategory.Special:
                ImageBg.sprite = this.spriteBlueBg;
                break;
            case Enums.IABCategory.FreeCoin:
            case Enums.IABCategory.FreeRubies:
                ImageBg.sprite = this.spriteGreenBg;
                break;
            case Enums.IABCategory.Pack:
                ImageBg.sprite = this.spriteBrownBg;
                break;
            case Enums.IABCategory.Legions:
            case Enums.IABCategory.LegionLimit:
                ImageBg.sprite = this.spriteBlueBg;
                break;
            case Enums.IABCategory.Heroes:
                ImageBg.sprite = this.spriteBlueBg;
                break;
            case Enums.IABCategory.BuffXp:
                ImageBg.sprite = this.spriteBrownBg;
                break;
            case Enums.IABCategory.BuffGold:
                ImageBg.sprite = this.spriteGoldBg;
                break;
            case Enums.IABCategory.BuffAttack:
                ImageBg.sprite = this.spriteRedBg;
                break;
            case Enums.IABCategory.BuffDefense:
                ImageBg.sprite = this.spriteBrownBg;
                break;
            case Enums.IABCategory.BuffSpeed:
                ImageBg.sprite = this.spriteGreenBg;
                break;
            case Enums.IABCategory.BuffEnergy:
                ImageBg.sprite = this.spriteBlueBg;
                break;
            case Enums.IABCategory.InappBuff:
                ImageBg.sprite = this.spriteBlueBg;
                break;

            default:
                DebugController.LogWarning("No case for category: " + iabCategory + " found!");
                ImageBg.sprite = this.spriteBlueBg;
                break;
        }

        // Categories whose enum name begins with Buff take localized text from the item's own
        // Title and Description keys. All others build keys from the product id, so an id P gives
        // P.Title and P.Description. InappBuff does not start with Buff, so it takes the second
        // path.
        if (iabCategory.ToString().StartsWith("Buff"))
        {
            TextTitle.text = iabProduct.Title.Get();
            TextDescription.text = iabProduct.Description.Get();
        }
        else
        {
            TextTitle.text = (iabProduct.ProductID + ".Title").Get();
            TextDescription.text = (iabProduct.ProductID + ".Description").Get();
        }

        // Set icon
        ImageItem.sprite = iabProduct.ShopIcon;

        // Set Price
        SetPrice(iabProduct.Currency, iabProduct.Price);

        // Set Bubble
        if (iabProduct.Tag == Enums.IabItemTag.None)
        {
            InfoBar.SetActive(false);
        }
        else
        {
            // The tag name selects a localization key, and [amount] in it is replaced by Bonus
            // formatted with D as a whole number, so a Bonus of 20 gives 20.
            string TagInfo = $"IabItemTag.{iabProduct.Tag}".Get();
            TextInfoBar.text = TagInfo.Replace("[amount]", iabProduct.Bonus.ToString("D"));
        }
    }

    private void SetPrice(string currency, float price)
    {
        // Rubies, Ruby and Gold are priced in game currency and shown as a number plus a sprite.
        // Any other string is treated as a real-money currency label.
        switch (currency)
        {
            case "Rubies":
            case "Ruby":
            case "Gold":

                realCurrencyContainer.SetActive(false);
                inGameCurrencyContainer.SetActive(true);

                inGameCurrencyText.text = price.ToString(CultureInfo.CurrentCulture);
                // Only the exact string Gold gets the gold sprite; both ruby spellings use the
                // ruby sprite.
                inGameCurrencySymbol.sprite = (currency.Equals("Gold")) ? GoldCurrencySprite : RubieCurrencySprite;

                break;

            default:
                realCurrencyContainer.SetActive(true);
                inGameCurrencyContainer.SetActive(false);

                // Real prices are the number followed by the currency text, so 4.99 and EUR give
                // 4.99 EUR under a culture that uses a dot.
                TextPrice.text = price + " " + currency;
                break;
        }
    }

    public void ActionOpenInappPackageInfo()
    {
        UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.IABPackageInfo, iabItem);
    }

    public void ActionPurchaseClicked()
    {
        // Uses the same Buff name prefix as Setup, so buff-category items go to BuffController and
        // everything else, including InappBuff, goes to IABController.
        if (iabCategory.ToString().StartsWith("Buff"))
        {
            BuffController.Instance.Purchase(productId);
        }
        else
        {
            IABController.Instance.Purchase(productId);
        }
        
    }
}
