using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Forge screen. It lists the current nation's army upgrades as tiles, passes the selection on to
/// the detail panel and the tutorial, and buys, starts and skips upgrades.
/// </summary>
public class GuiForgeMenu : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the most recently awakened menu wins.
    /// </summary>
    public static GuiForgeMenu Instance;

    public delegate void OnSelectUpgradeHandler(Upgrade upgrade);

    public static event OnSelectUpgradeHandler OnSelectUpgrade;

    public List<GuiUpgradeSelector> AllUpgrades = new List<GuiUpgradeSelector>();

    [SerializeField]
    private GameObject upgradeSelectorPrefab;

    [SerializeField]
    private GameObject upgradeScrollContent;

    private Upgrade selectedUpgrade;

    private void Awake()
    {
        Instance = this;
    }

    private void OnEnable()
    {
        InitScreen();
    }

    /// <summary>
    /// Rebuilds the tiles on every enable and selects the running or next open combat upgrade.
    /// </summary>
    private void InitScreen()
    {
        Helpers.ClearSlot(upgradeScrollContent);
        AllUpgrades = new List<GuiUpgradeSelector>();

        foreach (ArmyUpgrade upgrade in UpgradeController.Instance.GetAllUpgrades())
        {
            var go = Instantiate(upgradeSelectorPrefab, Vector3.zero, gameObject.transform.rotation) as GameObject;
            go.transform.SetParent(upgradeScrollContent.transform);
            go.transform.localScale = Vector3.one;
            go.transform.localPosition = Vector3.zero;

            var upgradeSelector = go.GetComponent<GuiUpgradeSelector>();
            upgradeSelector.InitUpgradeSelector(upgrade);
            AllUpgrades.Add(upgradeSelector);
        }

        Upgrade firstUpgrade = UpgradeController.Instance.GetCurrentUpgrade();
        if (firstUpgrade == null)
        {
            firstUpgrade = UpgradeController.Instance.GetNextAvailableUpgrade(ArmyUpgradeCategory.Combat);
        }
        if (firstUpgrade != null)
        {
            ActionSelectedUpgrade(firstUpgrade);
        }
    }

    public Upgrade GetSelectedUpgrade()
    {
        return selectedUpgrade;
    }

    public void ActionSelectedUpgrade(Upgrade upgrade)
    {
        selectedUpgrade = upgrade;
        // Seeing an upgrade ends its "new" state.
        upgrade.IsNew = false;

        if (OnSelectUpgrade != null)
        {
            OnSelectUpgrade(upgrade);
        }
    }

    /// <summary>
    /// Pays the selected upgrade's gold price and starts its timer.
    /// </summary>
    public void ActionStartUpgrade()
    {
        if (selectedUpgrade == null)
        {
            return;
        }

        Nation nation = Player.Instance.CurrentNation;
        int price = selectedUpgrade.GetUpgradePrice();
        if (!nation.HasEnoughGold(price))
        {
            UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.NotEnoughCurrency, new Reward(RewardType.Gold, price));
            return;
        }

        if (UpgradeController.Instance.StartUpgrade(selectedUpgrade))
        {
            nation.RemoveGold(price);
        }

        ActionSelectedUpgrade(selectedUpgrade);
        AnalyticsController.Instance.LogEvent("ForgeMenuAction", "Action", "UpgradeBuy_" + selectedUpgrade.ID, true);
    }

    /// <summary>
    /// Buys the selected upgrade's step at once, or skips the rest of the running one, for rubies.
    /// </summary>
    public void ActionInstantUpgrade()
    {
        if (selectedUpgrade == null)
        {
            return;
        }

        UpgradeController.Instance.InstantUpgrade(selectedUpgrade);

        ActionSelectedUpgrade(selectedUpgrade);
        AnalyticsController.Instance.LogEvent("ForgeMenuAction", "Action", "UpgradeBuyItNow_" + selectedUpgrade.ID, true);
    }

    public void ActionClose()
    {
        MainUIController.Instance.OpenScreen(GameScreen.MainScreen, null);
    }
}
