using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

/// <summary>
/// shop menu.
/// </summary>
public class GuiShopCurrencyMenu : MonoBehaviour
{
    //==================================================================
    #region FIELDS
    //==================================================================
    #region public
    //==================================================================

    /// <summary>
    /// The instance.
    /// </summary>
    public static GuiShopCurrencyMenu Instance;

    #endregion
    ////==================================================================
    #region private
    ////==================================================================

    /// <summary>
    /// The button filter all image.
    /// </summary>
    [SerializeField]
    private Image ButtonFilterAllImage;

    /// <summary>
    /// The button filter offer image.
    /// </summary>
    [SerializeField]
    private Image ButtonFilterOfferImage;

    /// <summary>
    /// The button filter ruby image.
    /// </summary>
    [SerializeField]
    private Image ButtonFilterRubyImage;

    /// <summary>
    /// The button filter gold image.
    /// </summary>
    [SerializeField]
    private Image ButtonFilterGoldImage;

    /// <summary>
    /// The button filter normal sprite.
    /// </summary>
    [SerializeField]
    private Sprite ButtonFilterNormalSprite;

    /// <summary>
    /// The button filter selected sprite.
    /// </summary>
    [SerializeField]
    private Sprite ButtonFilterSelectedSprite;

    /// <summary>
    /// The inapp product prefab.
    /// </summary>
    [SerializeField]
    private GameObject InappProductPrefab;



    /// <summary>
    /// The filter.
    /// </summary>
    private InappShopFilter filter = InappShopFilter.All;



    //==================================================================
    #endregion
    //==================================================================
    #region protected      
    //==================================================================

    /// <summary>
    /// The content.
    /// </summary>
    [SerializeField]
    private GameObject Content;

    /// <summary>
    /// List of categories which are asked from IABController.
    /// </summary>
    [SerializeField]
    private List<Enums.IABCategory> ListedIabCategories = new List<Enums.IABCategory>();

    //==================================================================
    #endregion
    //==================================================================
    #endregion

    //==================================================================
    #region MONOBEHAVIOUR
    //==================================================================

    /// <summary>
    /// Awake this instance.
    /// </summary>
    private void Awake()
    {
        // The most recently awakened instance becomes Instance; an earlier one is overwritten.
        Instance = this;
    }

    /// <summary>
    /// Raises the enable event.
    /// </summary>
    private void OnEnable()
    {
        UpdateShopView();
    }

    #endregion
    //==================================================================
    #region METHODS
    //==================================================================


    #region private functions
    /// <summary>
    /// Updates the shop view.
    /// </summary>
    private void UpdateShopView()
    {
        // Rebuilds the list from scratch on every filter change and every enable.
        Helpers.ClearSlot(Content);

        foreach (Enums.IABCategory key in this.ListedIabCategories)
        {
            // Each filter other than All keeps exactly one category. A filter value not checked
            // here would let every category through.
            if (this.filter != InappShopFilter.All)
            {
                if (this.filter == InappShopFilter.Gold && key != Enums.IABCategory.Goldpack)
                    continue;
                if (this.filter == InappShopFilter.Offers && key != Enums.IABCategory.Special)
                    continue;
                if (this.filter == InappShopFilter.Rubies && key != Enums.IABCategory.Rubypack)
                    continue;
            }

            // Products appear in the order of ListedIabCategories, as set in the inspector.
            List<IABItem> listOfIabCategory = IABController.Instance.GetInAppProductListOfIabCategory(key);

            CreateIabProducts(listOfIabCategory);
        }

        
    }

    /// <summary>
    /// Creates the iab products.
    /// </summary>
    /// <param name="listOfIabCategory">List of iab category.</param>
    private void CreateIabProducts(List<IABItem> listOfIabCategory)
    {
        foreach (IABItem item in listOfIabCategory)
        {
            GameObject go = Instantiate(InappProductPrefab, Vector3.zero, base.gameObject.transform.rotation) as GameObject;
            GuiInappProduct scriptIabProduct = go.GetComponent<GuiInappProduct>();
            scriptIabProduct.Setup(item);
            // Passes worldPositionStays=false so the prefab keeps its local layout under Content.
            go.transform.SetParent(this.Content.transform, false);
        }
    }
    #endregion private functions

    #region GUI-Buttons

    /// <summary>
    /// Actions the close.
    /// </summary>
    public void ActionClose()
    {
        MainUIController.Instance.OpenScreen(GameScreen.MainScreen);
    }

    /// <summary>
    /// Actions the shop filter all.
    /// </summary>
    public void ActionShopFilterAll()
    {
        SetShopFilterTo(InappShopFilter.All);
    }

    /// <summary>
    /// Actions the shop filter offers.
    /// </summary>
    public void ActionShopFilterOffers()
    {
        SetShopFilterTo(InappShopFilter.Offers);
    }

    /// <summary>
    /// Actions the shop filter rubies.
    /// </summary>
    public void ActionShopFilterRubies()
    {
        SetShopFilterTo(InappShopFilter.Rubies);
    }

    /// <summary>
    /// Actions the shop filter gold.
    /// </summary>
    public void ActionShopFilterGold()
    {
        SetShopFilterTo(InappShopFilter.Gold);
    }
    #endregion GUI-Buttons

    /// <summary>
    /// Sets the shop filter to.
    /// </summary>
    /// <param name="newFilter">New filter.</param>
    private void SetShopFilterTo(InappShopFilter newFilter)
    {
        // Selecting the current filter again does nothing, so no rebuild happens.
        if (this.filter == newFilter)
            return;

        this.filter = newFilter;

        // Resets all four buttons first so exactly one ends up selected.
        this.ButtonFilterAllImage.sprite = ButtonFilterNormalSprite;
        this.ButtonFilterOfferImage.sprite = ButtonFilterNormalSprite;
        this.ButtonFilterRubyImage.sprite = ButtonFilterNormalSprite;
        this.ButtonFilterGoldImage.sprite = ButtonFilterNormalSprite;

        switch (this.filter)
        {
            case InappShopFilter.All:
                this.ButtonFilterAllImage.sprite = ButtonFilterSelectedSprite;
                break;
            case InappShopFilter.Offers:
                this.ButtonFilterOfferImage.sprite = ButtonFilterSelectedSprite;
                break;
            case InappShopFilter.Rubies:
                this.ButtonFilterRubyImage.sprite = ButtonFilterSelectedSprite;
                break;
            case InappShopFilter.Gold:
                this.ButtonFilterGoldImage.sprite = ButtonFilterSelectedSprite;
                break;
        }

        // Rebuilds the list only after the filter field has changed, since UpdateShopView reads
        // it.
        this.UpdateShopView();
    }

    //==================================================================

    #endregion
    //==================================================================
    #region NESTED TYPES
    //==================================================================
    #region enum
    //==================================================================
    public enum InappShopFilter
    {
        All,
        Offers,
        Rubies,
        Gold
    }

    //==================================================================
    #endregion
    //==================================================================
    #endregion
    //==================================================================
}
