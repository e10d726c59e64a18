using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Gui shop filter button.
/// </summary>
public class GuiShopCategoryFilterButton : MonoBehaviour
{

    /// <summary>
    /// Delegate that tells which filter category was selected
    /// </summary>
    public delegate void FilterButtonSelectedHandler(Enums.IabShopType filterCategory);
    /// <summary>
    /// This event is fired when a filter button is selected
    /// </summary>
    public static event FilterButtonSelectedHandler OnFilterButtonSelected;

    #region fields
    [SerializeField]
    private Text TextButtonName;

    [SerializeField]
    private Image ImageButton;

    [SerializeField]
    private Outline textOutline;

    [SerializeField]
    private Sprite spriteUnselected;

    [SerializeField]
    private Sprite spriteSelected;

    private Enums.IabShopType filterCategory;

    private Button me;

    #endregion fields

    #region monobehaviour
    private void Awake()
    {
        me = GetComponent<Button>();
    }

    /// <summary>
    /// Called when [enable].
    /// </summary>
    public void OnEnable()
    {
        // Every button listens to the shared static event, so when one is clicked each button
        // re-styles itself as selected or unselected.
        OnFilterButtonSelected += HandleOnFilterButtonSelected;
        me.onClick.AddListener(OnClick);
    }

    /// <summary>
    /// Called when [disable].
    /// </summary>
    public void OnDisable()
    {
        OnFilterButtonSelected -= HandleOnFilterButtonSelected;
        me.onClick.RemoveListener(OnClick);
    }

    #endregion

    /// <summary>
    /// Sets up.
    /// </summary>
    /// <param name="filter">Filter.</param>
    /// <param name="selected">Whether the button starts selected.</param>
    public void Setup(Enums.IabShopType filter, bool selected)
    {
        this.filterCategory = filter;
        // Styles only this button as selected without raising the event, so the other buttons are
        // not notified here.
        if (selected)
            HandleOnFilterButtonSelected(filter);

        TextButtonName.text = I2.Loc.ScriptLocalization.Get("InappShopFilter." + filter);
    }

    /// <summary>
    /// Handles the on filter button selected.
    /// </summary>
    /// <param name="filter">Filter.</param>
    private void HandleOnFilterButtonSelected(Enums.IabShopType filter)
    {
        if (filter == filterCategory)
        {
            ImageButton.sprite = spriteSelected;
            TextButtonName.color = Color.white;
            textOutline.enabled = true;
        }
        else
        {
            ImageButton.sprite = spriteUnselected;
            // Dark brown colour for unselected button text.
            TextButtonName.color = new Color32((byte)64, (byte)44, (byte)26, (byte)255);
            textOutline.enabled = false;
        }
    }


    
    /// <summary>
    /// Ons the click.
    /// </summary>
    private void OnClick()
    {
        // The shop is told before the event fires, so the view changes before the buttons restyle.
        GuiIabShop.Instance.ActionCategoryFilterButtonClicked(filterCategory);

        if (OnFilterButtonSelected != null)
            OnFilterButtonSelected(filterCategory);

        
        AnalyticsController.Instance.LogEvent("ShopAction", "Action", "Filter_"+filterCategory, true);
    }
}
