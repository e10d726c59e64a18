/*
 * Makes a Button act as one choice in a group of shop filter buttons. A click reports the button's
 * Enums.InappShopFilter to GuiIabShop, then raises a static event that every enabled button
 * handles. The clicked button shows the selected sprite, white text and outline, while the rest
 * switch to the unselected look. Setup must run first to assign the category and label.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Gui shop filter button.
/// </summary>
[RequireComponent(typeof(Button))]
public class GuiShopFilterButton : MonoBehaviour
{
    #region delegates
    public delegate void FilterButtonSelectedHandler(Enums.InappShopFilter filterCategory);
    /// <summary>
    /// Static, so one event reaches all enabled instances. Each instance removes its handler in
    /// OnDisable, or the event would keep calling it.
    /// </summary>
    public static event FilterButtonSelectedHandler OnFilterButtonSelected;
    #endregion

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

    private Enums.InappShopFilter filterCategory;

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
    /// <param name="buttonName">Button name.</param>
    public void Setup(Enums.InappShopFilter filter, string buttonName)
    {
        this.filterCategory = filter;
        // Only the All button is styled as selected during setup; other buttons keep the prefab's
        // look until the first click.
        if (filter == Enums.InappShopFilter.All)
            HandleOnFilterButtonSelected(Enums.InappShopFilter.All);

        // The label key is 'InappShopFilter.' plus the enum name, for example
        // 'InappShopFilter.All'.
        TextButtonName.text = I2.Loc.ScriptLocalization.Get("InappShopFilter." + filter);
    }

    /// <summary>
    /// Handles the on filter button selected.
    /// </summary>
    /// <param name="filter">Filter.</param>
    private void HandleOnFilterButtonSelected(Enums.InappShopFilter filter)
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
            TextButtonName.color = new Color32((byte)64, (byte)44, (byte)26, (byte)255);
            textOutline.enabled = false;
        }
    }

    private void OnClick()
    {
        // The shop is told about the filter before the buttons restyle.
        GuiIabShop.Instance.ActionFilterButtonClicked(filterCategory);

        if (OnFilterButtonSelected != null)
            OnFilterButtonSelected(filterCategory);
    }
}
