/*
 * Builds the in-app shop screen from shop definitions set in the inspector. Opening a shop type
 * looks up that type's listed categories and filters. UpdateShopView then clears the product area
 * and keeps only the categories that match the current filter. It spawns one product card for each
 * item the player may still buy and rebuilds the row of shop-type buttons. The chosen shop type,
 * filter and category list live in fields that every rebuild reads, so SetIabShopTypeAndUpdateView
 * must fill them before UpdateShopView runs.
 */
using I2.Loc;
using System.Collections.Generic;
using UnityEngine;

public class GuiIabShop : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so other code reaches the most recently awakened shop screen through it.
    /// </summary>
    public static GuiIabShop Instance;

    [SerializeField]
    private GameObject Panel;

    [SerializeField]
    private Sprite ButtonFilterNormalSprite;

    [SerializeField]
    private Sprite ButtonFilterSelectedSprite;

    [SerializeField]
    private GameObject InappProductPrefab;

    [SerializeField]
    private GameObject FilterButtonPrefab;

    [SerializeField]
    private Transform FilterPanel;

    [SerializeField]
    private GameObject Content;

    /// <summary>
    /// Shop definitions. Lookups take the first entry whose ShopType matches, and each entry also
    /// gets one category button in the filter panel.
    /// </summary>
    [SerializeField]
    private IabShop[] IabShops;

    /// <summary>
    /// Starts at the enum's default value, so a first non-forced call with that same type returns
    /// without building anything.
    /// </summary>
    private Enums.IabShopType currentIabShopType;

    private Enums.InappShopFilter currentFilter;

    /// <summary>
    /// Filled together with the filter list by SetIabShopTypeAndUpdateView, and iterated by every
    /// rebuild.
    /// </summary>
    private Enums.IABCategory[] currentIabCategorieList;

    private Enums.InappShopFilter[] currentFilterList;

    private void Awake()
    {
        Instance = this;
    }

    public void OnEnable()
    {
        // Subscribed while enabled and removed in OnDisable, so a disabled shop does not rebuild
        // and re-enabling does not add a second handler.
        IABController.OnInappItemPurchased += OnInappItemPurchased;
    }

    private void OnInappItemPurchased(string productid, System.DateTime pruchaseTime)
    {
        // Only legion-limit purchases matter here. CreateIabProducts hides owned packages, and
        // hides the limit product once the limit reaches 25, so the list must be rebuilt to drop
        // them.
        if (productid.Contains("legionLimit"))
        {
            UpdateShopView();
        }
    }

    public void OnDisable()
    {
        IABController.OnInappItemPurchased -= OnInappItemPurchased;
    }

    public void OpenShop(Enums.IabShopType shopType, Enums.InappShopFilter preFiltered)
    {
        // The panel is activated before the rebuild. Passing forced means reopening the same shop
        // type still applies preFiltered and refreshes the cards.
        Panel.SetActive(true);
        SetIabShopTypeAndUpdateView(shopType, preFiltered, true);
    }

    private void UpdateShopView()
    {
        // Old cards are removed first so each rebuild starts empty. The filter buttons are cleared
        // separately when they are recreated.
        Helpers.ClearSlot(Content);

        foreach (var iabCategory in currentIabCategorieList)
        {
            // A continue inside this switch applies to the foreach and skips the category, while
            // break goes on to load its products. For example, with filter InappRubies and
            // categories Goldpack and Rubypack, only Rubypack gets cards.
            switch (currentFilter)
            {
                case Enums.InappShopFilter.All:
                    {
                        // pass
                        break;
                    }
                case Enums.InappShopFilter.InappSpecials:
                    {
                        if (iabCategory != Enums.IABCategory.Special) continue;
                        break;
                    }
                case Enums.InappShopFilter.InappRubies:
                    {
                        if (iabCategory != Enums.IABCategory.Rubypack) continue;
                        break;
                    }
                case Enums.InappShopFilter.InappGold:
                    {
                        if (iabCategory != Enums.IABCategory.Goldpack) continue;
                        break;
                    }
                case Enums.InappShopFilter.BuffAttack:
                    {
                        // buff only
                        if (iabCategory != Enums.IABCategory.BuffAttack) continue;
                        break;
                    }
                // BuffCombo and InappBuffs both select the InappBuff category, so they list the
                // same products.
                case Enums.InappShopFilter.BuffCombo:
                    {
                        // buff only
                        if (iabCategory != Enums.IABCategory.InappBuff) continue;
                        break;
                    }
                case Enums.InappShopFilter.InappBuffs:
                    {
                        // buff only
                        if (iabCategory != Enums.IABCategory.InappBuff) continue;
                        break;
                    }
                case Enums.InappShopFilter.InappHeroes:
                    {
                        // Heroes only
                        if (iabCategory != Enums.IABCategory.Heroes) continue;
                        break;
                    }
                case Enums.InappShopFilter.InappLegions:
                    {
                        // The legions filter keeps two categories, so both legion packs and
                        // legion-limit products appear.
                        if (iabCategory != Enums.IABCategory.Legions && iabCategory != Enums.IABCategory.LegionLimit) continue;
                        break;
                    }
                case Enums.InappShopFilter.BuffSpeed:
                    {
                        if (iabCategory != Enums.IABCategory.BuffSpeed) continue;
                        break;
                    }
                case Enums.InappShopFilter.BuffDefense:
                    {
                        if (iabCategory != Enums.IABCategory.BuffDefense) continue;
                        break;
                    }
                case Enums.InappShopFilter.BuffEnergy:
                    {
                        if (iabCategory != Enums.IABCategory.BuffEnergy) continue;
                        break;
                    }
                case Enums.InappShopFilter.BuffXp:
                    {
                        if (iabCategory != Enums.IABCategory.BuffXp) continue;
                        break;
                    }
                case Enums.InappShopFilter.BuffGold:
                    {
                        if (iabCategory != Enums.IABCategory.BuffGold) continue;
                        break;
                    }
                default:
                    // An unhandled filter logs a warning and then reaches the product listing
                    // below, so every category is shown.
                    DebugController.LogWarning($"filter method for FiterType '{currentFilter}' not defined");
                    break;
            }

            // Products are fetched and spawned per category, so cards are grouped in the order of
            // the shop's category list.
            List<IABItem> validIabPacks = IABController.Instance.GetInAppProductListOfIabCategory(iabCategory);
            CreateIabProducts(validIabPacks);
        }

        // The top row shows shop-type buttons, not per-filter buttons. It is rebuilt every time so
        // the current type's highlight stays in step.
        CreateCategoryFilterButtons();
    }

    /// <summary>
    /// Builds one button for each entry in the current shop's filter list, with the filter appended
    /// to its name and its enum name as the label.
    /// </summary>
    private void CreateFilterButtons()
    {
        Helpers.ClearSlot(FilterPanel.gameObject);


        foreach (var filter in currentFilterList)
        {
            GameObject filterButton = Instantiate(FilterButtonPrefab, Vector3.zero, gameObject.transform.rotation) as GameObject;
            filterButton.transform.SetParent(FilterPanel);
            filterButton.name += "_" + filter;

            // Reset rotate and position
            filterButton.transform.localPosition = Vector3.zero;
            filterButton.transform.localScale = Vector3.one;

            var filterButtonComp = filterButton.GetComponent<GuiShopFilterButton>();
            filterButtonComp.Setup(filter, filter.ToString());
        }
    }


    private void CreateCategoryFilterButtons()
    {
        Helpers.ClearSlot(FilterPanel.gameObject);

        foreach (var shopType in IabShops)
        {
            // The button is spawned at the origin and then parented. Local position and scale are
            // reset afterwards because SetParent keeps the world transform by default, which would
            // leave the button offset or rescaled in the layout.
            GameObject filterButton = Instantiate(FilterButtonPrefab, Vector3.zero, gameObject.transform.rotation) as GameObject;
            filterButton.transform.SetParent(FilterPanel);

            // Reset rotate and position
            filterButton.transform.localPosition = Vector3.zero;
            filterButton.transform.localScale = Vector3.one;

            var filterButtonComp = filterButton.GetComponent<GuiShopCategoryFilterButton>();
            // The button for the shop type currently shown gets true so it can display as
            // selected.
            filterButtonComp.Setup(shopType.ShopType, currentIabShopType == shopType.ShopType);
        }
    }

    private void CreateIabProducts(List<IABItem> listOfIabCategory)
    {
        foreach (var iabProduct in listOfIabCategory)
        {
            // Skips the product with this exact ID once LegionLimit is 25 or more; other
            // legion-limit products still show.
            if (LegionController.Instance.LegionLimit >= 25 && iabProduct.IabCategory == Enums.IABCategory.LegionLimit &&
                iabProduct.ProductID.Equals("tinyArmy.legionLimit.5"))
                continue;

            // Owned packages are left out, which is why a legion-limit purchase triggers a
            // rebuild.
            if (IABController.Instance.IsOwningPackage(iabProduct.ProductID))
                continue;

            GameObject inappGameObject = Instantiate(InappProductPrefab, Vector3.zero, gameObject.transform.rotation) as GameObject;
            GuiInappProduct inappProduct = inappGameObject.GetComponent<GuiInappProduct>();
            inappProduct.Setup(iabProduct);

            // Parenting under Content places the card in the product area, and the reset below
            // undoes the world offset that SetParent keeps.
            inappGameObject.transform.SetParent(Content.transform);
            // Reset rotate and position
            inappGameObject.transform.localPosition = Vector3.zero;
            inappGameObject.transform.localScale = Vector3.one;
        }
    }

    public void SetIabShopTypeAndUpdateView(Enums.IabShopType newShopType, Enums.InappShopFilter filter = Enums.InappShopFilter.All, bool forced = false)
    {
        // The same type without forced is a no-op and the filter argument is ignored, so the
        // context-menu helpers do nothing when that shop is already shown.
        if (currentIabShopType == newShopType && !forced) return;

        currentIabShopType = newShopType;
        currentFilter = filter;
        // Both lists come from the same IabShops entry. An unknown type yields empty arrays, so
        // the rebuild shows no cards.
        currentIabCategorieList = GetIabCategoriesOfShopType(currentIabShopType);
        currentFilterList = GetFilterOfShopType(currentIabShopType);
        UpdateShopView();

    }

    private Enums.InappShopFilter[] GetFilterOfShopType(Enums.IabShopType shopType)
    {
        foreach (var shopSetting in IabShops)
        {
            if (shopSetting.ShopType == shopType)
            {
                return shopSetting.Filter;
            }
        }

        // Returns an empty array rather than null, so callers can iterate without a check.
        return new Enums.InappShopFilter[0];
    }

    private Enums.IABCategory[] GetIabCategoriesOfShopType(Enums.IabShopType shopType)
    {
        foreach (var shopSetting in IabShops)
        {
            if (shopSetting.ShopType == shopType)
            {
                return shopSetting.ListedIabCategories;
            }
        }

        return new Enums.IABCategory[0];
    }

    public void ActionClose()
    {
        MainUIController.Instance.OpenScreen(GameScreen.MainScreen, null);
    }

    public void ActionFilterButtonClicked(Enums.InappShopFilter newFilter)
    {
        SetShopFilterTo(newFilter);
    }

    private void SetShopFilterTo(Enums.InappShopFilter newFilter)
    {
        // Reselecting the active filter skips the rebuild.
        if (currentFilter == newFilter) return;

        currentFilter = newFilter;
        UpdateShopView();
    }

    public void ActionCategoryFilterButtonClicked(Enums.IabShopType newFilter)
    {
        // Goes through OpenShop, which forces a rebuild and resets the filter to All even when the
        // chosen type is already shown.
        OpenShop(newFilter, Enums.InappShopFilter.All);
    }

    /// <summary>
    /// Editor context-menu helpers for switching the shop type from the inspector.
    /// </summary>
    [ContextMenu("Set Legion Shop")]
    private void SetLegionShop()
    {
        SetIabShopTypeAndUpdateView(Enums.IabShopType.Legions);
    }

    [ContextMenu("Set Currency Shop")]
    private void SetCurrencyShop()
    {
        SetIabShopTypeAndUpdateView(Enums.IabShopType.Currency);
    }

    [ContextMenu("Set Buff Shop")]
    private void SetBuffShop()
    {
        SetIabShopTypeAndUpdateView(Enums.IabShopType.Buffs);
    }

    [ContextMenu("Set Packages Shop")]
    private void SetPackagesShop()
    {
        SetIabShopTypeAndUpdateView(Enums.IabShopType.Packages);
    }
}

/// <summary>
/// Serializable so that each shop's fields are edited in the inspector. ListedIabCategories also
/// sets card order, and Filter feeds the per-filter buttons.
/// </summary>
[System.Serializable]
public class IabShop
{
    public string Description;
    public Enums.IabShopType ShopType;
    public Enums.IABCategory[] ListedIabCategories;
    public Enums.InappShopFilter[] Filter;
}
