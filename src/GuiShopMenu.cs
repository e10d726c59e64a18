/*
 * Holds the click handlers for a shop menu. Close returns to the main screen, and four buttons
 * each open GameScreen.Shop with a different Enums.IabShopType through MainUIController. The class
 * keeps no state of its own, so each call is independent of earlier clicks.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

/// <summary>
/// Shop menu.
/// </summary>
public class GuiShopMenu : MonoBehaviour
{
    //==================================================================
    #region FIELDS
    //==================================================================
    #region public
    //==================================================================



    //==================================================================
    #endregion
    //==================================================================
    #region private
    //==================================================================



    //==================================================================
    #endregion
    //==================================================================
    #region protected      
    //==================================================================



    //==================================================================
    #endregion
    //==================================================================
    #endregion

    //==================================================================
    #region METHODS
    //==================================================================
    #region public
    //==================================================================

    /// <summary>
    /// Actions the close.
    /// </summary>
    public void ActionClose()
    {
        // Leaves the shop by switching MainUIController to the main screen.
        MainUIController.Instance.OpenScreen(GameScreen.MainScreen);
    }

    /// <summary>
    /// Actions the open currency shop.
    /// </summary>
    public void ActionOpenCurrencyShop()
    {
        // All four shop buttons open the same Shop screen; only the Enums.IabShopType argument
        // differs, here Currency.
        MainUIController.Instance.OpenScreen(GameScreen.Shop, Enums.IabShopType.Currency);
    }

    /// <summary>
    /// Actions the open pack shop.
    /// </summary>
    public void ActionOpenPackShop()
    {
        // The pack button maps to IabShopType.Packages.
        MainUIController.Instance.OpenScreen(GameScreen.Shop, Enums.IabShopType.Packages);
    }

    /// <summary>
    /// Actions the open legion shop.
    /// </summary>
    public void ActionOpenLegionShop()
    {
        // The legion button maps to IabShopType.Legions.
        MainUIController.Instance.OpenScreen(GameScreen.Shop, Enums.IabShopType.Legions);
    }

    /// <summary>
    /// Actions the open potion shop.
    /// </summary>
    public void ActionOpenPotionShop()
    {
        // The potion button maps to IabShopType.Buffs, whose name differs from the button's.
        MainUIController.Instance.OpenScreen(GameScreen.Shop, Enums.IabShopType.Buffs);
    }

    //==================================================================
    #endregion
    //==================================================================
    #region private
    //==================================================================



    //==================================================================
    #endregion
    //==================================================================
    #region protected
    //==================================================================



    //==================================================================
    #endregion
    //==================================================================
    #endregion
    //==================================================================
}
