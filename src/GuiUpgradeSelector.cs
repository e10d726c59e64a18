/*
 * Drives one upgrade tile. InitUpgradeSelector binds an Upgrade and sets the tile's ribbons, icon
 * tint and caption from that upgrade's state. After that, the tile reacts to static events from
 * GuiForgeMenu and UpgradeController, and it listens only while the component is enabled. Every
 * handler returns early until an Upgrade is bound, then filters by its ID, so each event reaches
 * every tile but changes only the matching one.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class GuiUpgradeSelector : MonoBehaviour
{

    #region Inspector-Variables

    /// <summary>
    /// Optional; when it is unassigned, the unlock and finished triggers are skipped, and
    /// StartUnlock also skips showing the lock ribbon.
    /// </summary>
    [SerializeField]
    private Animator animator;

    [SerializeField]
    private GameObject RibbonLock;

    [SerializeField]
    private GameObject RibbonNew;

    [SerializeField]
    private GameObject RibbonProgress;

    [SerializeField]
    private Text TextSubUpgrades;

    [SerializeField]
    private Image ImageBackground;

    [SerializeField]
    private Image ImageUnlockProgess;

    [SerializeField]
    private Image ImageSelectedFrame;

    [SerializeField]
    private Image ImageUpgradeIcon;

    [SerializeField]
    private Text TextNew;

    /// <summary>
    /// When assigned, enabling it together with TextNew runs the new-upgrade highlight; when it is
    /// missing, TextNew is never toggled.
    /// </summary>
    [SerializeField]
    private DG.Tweening.DOTweenVisualManager doTweenVisualManager;

    #endregion Inspector-Variables

    #region Member

    /// <summary>
    /// Null until InitUpgradeSelector runs, and every handler returns early while it is null.
    /// </summary>
    public Upgrade Upgrade;

    #endregion

    #region UnityCallbacks

    /// <summary>
    /// Subscribing here and unsubscribing in OnDisable keeps the static events from reaching tiles
    /// that are disabled or destroyed.
    /// </summary>
    private void OnEnable()
    {
        GuiForgeMenu.OnSelectUpgrade += HandleOnSelectUpgrade;
        UpgradeController.OnUpgrade += HandlenOnUpgrade;
        UpgradeController.OnUpgradeFinished += HandleOnUpgradeFinished;
        UpgradeController.OnUpgradeStarted += HandleOnUpgradeStarted;
    }


    private void OnDisable()
    {
        GuiForgeMenu.OnSelectUpgrade -= HandleOnSelectUpgrade;
        UpgradeController.OnUpgrade -= HandlenOnUpgrade;
        UpgradeController.OnUpgradeStarted -= HandleOnUpgradeStarted;
        UpgradeController.OnUpgradeFinished -= HandleOnUpgradeFinished;
    }

    #endregion UnityCallbacks

    #region EventHandling

    /// <summary>
    /// Every tile receives the selection. The matching tile swaps its background for the selection
    /// frame and drops the new ribbon, and every other tile restores its background, so only one
    /// frame shows at a time.
    /// </summary>
    private void HandleOnSelectUpgrade(Upgrade up)
    {
        if(Upgrade == null)
        {
            return;
        }

        if (up.ID == Upgrade.ID)
        {
            ImageBackground.enabled = false;
            ImageSelectedFrame.enabled = true;

            if (RibbonNew)
            {
                RibbonNew.gameObject.SetActive(false);
            }
        }
        else
        {
            ImageBackground.enabled = true;
            ImageSelectedFrame.enabled = false;
        }
    }

    /// <summary>
    /// Runs when this tile's upgrade begins: it clears the sub-upgrade caption and shows the
    /// progress ribbon. nationID is not checked here.
    /// </summary>
    private void HandleOnUpgradeStarted(int nationID, int upgradeID)
    {
        if(Upgrade == null)
        {
            return;
        }

        if (upgradeID == Upgrade.ID)
        {
            if (TextSubUpgrades != null)
            {
                TextSubUpgrades.text = string.Empty;
            }

            if (RibbonProgress != null)
            {
                RibbonProgress.SetActive(true);
            }
        }
    }

    private void HandleOnUpgradeFinished(int nationid, int upgradeId)
    {
        if(Upgrade == null)
        {
            return;
        }

        if (upgradeId == Upgrade.ID)
        {
            if (RibbonProgress)
            {
                RibbonProgress.SetActive(false);
            }
            // Restores the done / total caption that HandleOnUpgradeStarted cleared.
            UpdateSubUpgradeDoneState();

            // Restores the full-colour icon, which InitUpgradeSelector tints gray while no
            // sub-upgrade is done.
            ImageUpgradeIcon.color = Color.white;
            
            if (animator != null)
            {
                animator.SetTrigger("StartFinished");
            }
        }
    }

    /// <summary>
    /// Must run before any handler acts on this tile. It resets the ribbons, caption and highlight,
    /// then reapplies them from the upgrade's current state, so calling it again rebinds the tile.
    /// </summary>
    public void InitUpgradeSelector(Upgrade up)
    {
        Upgrade = up;

        RibbonProgress.SetActive(false);
        RibbonLock.SetActive(false);

        TextSubUpgrades.text = string.Empty;

        // The sprite is loaded from a Resources folder by the upgrade's Icon name; an unknown name
        // makes Resources.Load return null and leaves the sprite empty.
        ImageUpgradeIcon.sprite = Resources.Load<Sprite>("UpgradeIcons/" + Upgrade.Icon);

        // Gray means no sub-upgrade is done yet; for example, 0 of 3 done gives gray and 1 of 3
        // gives white.
        if (Upgrade.GetSubUpgradesDoneCount() > 0)
        {
            ImageUpgradeIcon.color = Color.white;
        }
        else
        {
            ImageUpgradeIcon.color = Color.gray;
        }

        if (doTweenVisualManager != null)
        {
            doTweenVisualManager.enabled = false;
            TextNew.enabled = false;
        }

        if (RibbonNew != null)
        {
            RibbonNew.SetActive(false);
        }
        switch (Upgrade.GetState())
        {
            case UpgradeState.Locked:
                // Locked tiles show the required level; for example, UnlockLevel 5 gives "Level
                // 5".
                TextSubUpgrades.text = "Level " + Upgrade.UnlockLevel;
                RibbonLock.SetActive(true);
                break;
            case UpgradeState.Upgrading:
                TextSubUpgrades.text = string.Empty;
                RibbonProgress.SetActive(true);
                break;
            case UpgradeState.Open:
                // The unlock animation plays only once per upgrade because StartUnlock sets
                // HasSeenUnlock; later inits go straight to the new highlight.
                if (Upgrade.HasSeenUnlock == false)
                {
                    StartUnlock();
                }
                else
                {
                    StartNewTween();
                }
                UpdateSubUpgradeDoneState();
                break;
            case UpgradeState.Done:
            case UpgradeState.Finished:
                UpdateSubUpgradeDoneState();
                break;
            default:
                break;
        }
    }

    private void StartUnlock()
    {
        if (animator != null)
        {
            RibbonLock.SetActive(true);
            animator.SetTrigger("StartUnlock");
        }

        Upgrade.HasSeenUnlock = true;
        // Invoke finds the method by this name string, so the text must match StartNewTween; the
        // highlight starts one second after the unlock trigger.
        Invoke("StartNewTween", 1f);
    }

    /// <summary>
    /// Does nothing unless the upgrade is flagged IsNew, so the delayed call from StartUnlock never
    /// highlights an upgrade that is not new.
    /// </summary>
    private void StartNewTween()
    {
        if (Upgrade.IsNew == false)
        {
            return;
        }

        if (RibbonNew != null)
        {
            RibbonNew.SetActive(Upgrade.IsNew);
        }

        if (doTweenVisualManager != null)
        {
            doTweenVisualManager.enabled = true; 
            TextNew.enabled = true;
        }
    }

    private void StopNewTween()
    {
        if (RibbonNew != null)
        {
            RibbonNew.SetActive(false);
        }

        if (doTweenVisualManager != null)
        {
            doTweenVisualManager.enabled = false; 
            TextNew.enabled = false;
        }
    }

    /// <summary>
    /// Only ArmyUpgrade tiles get a caption; for example, 2 of 5 sub-upgrades done gives "2 / 5".
    /// Other upgrade types keep whatever text is already set.
    /// </summary>
    private void UpdateSubUpgradeDoneState()
    {
        if (Upgrade as ArmyUpgrade != null)
        {
            var upgrade = Upgrade as ArmyUpgrade;
            TextSubUpgrades.text = upgrade.GetSubUpgradesDoneCount() + " / " + upgrade.GetSubUpgradeCount();
        }
    }

    /// <summary>
    /// A progress tick counts only for this tile's upgrade in the player's current nation; if the
    /// player or nation is missing, the tick is dropped.
    /// </summary>
    private void HandlenOnUpgrade(int nationId, int upgradeId, float progress, System.TimeSpan timeLeft)
    {
        if (Upgrade == null || Upgrade.ID != upgradeId || Player.Instance == null || Player.Instance.CurrentNation == null || Player.Instance.NationId != nationId)
        {
            return;
        }

        // Every matching tick hides the new highlight.
        StopNewTween();

        if (ImageUnlockProgess)
        {
            // fillAmount spans 0 to 1, so a progress of 0.25 fills a quarter of the bar.
            ImageUnlockProgess.fillAmount = progress;
        }
    }

    /// <summary>
    /// Clears the highlight before handing the selection to GuiForgeMenu.
    /// </summary>
    public void ActionSelectUpgrade()
    {
        StopNewTween();
        GuiForgeMenu.Instance.ActionSelectedUpgrade(Upgrade);
    }

    #endregion EventHandling

}
