/*
 * A popup shown when the current nation levels up, following the same show-on-enable and
 * delayed-close pattern as the hero level-up popup. On each enable it fills the title and
 * description with the nation level. If the nation has a level-up reward, it shows that reward and
 * grants it at once. It also shows an upgrade panel only when UpgradeController has an upgrade for
 * this level. Closing raises a static event and then deactivates the object.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class UILevelUpNation : MonoBehaviour
{
    #region member data

    #region events

    public delegate void LevelUpNationHandler();

    /// <summary>
    /// Static, so subscribers hear about a close from any instance.
    /// </summary>
    public static event LevelUpNationHandler OnLevelUpNationClosed;

    #endregion

    #region serialized members

    [SerializeField] private Animator animator;
    [SerializeField] private Text TextTitle;
    [SerializeField] private Text TextDesc;
    [SerializeField] private GameObject goReward;
    [SerializeField] private Text TextRewardName;
    [SerializeField] private Text TextRewardDesc;
    [SerializeField] private Image ImageReward;
    [SerializeField] private GameObject GoUpgrade;
    [SerializeField] private Image ImageUpgrade_1;
    [SerializeField] private Text TextUpgradeRibbonTitle_1;
    [SerializeField] private Text TextUpgradeName_1;
    [SerializeField] private Text TextUpgradeDesc_1;
    [SerializeField] private Sprite SpriteRubies;
    [SerializeField] private Sprite SpriteGold;
    [SerializeField] private Sprite SpriteXp;
    [SerializeField] private Sprite SpriteLegion;

    #endregion

    #endregion

    #region button callbacks

    public void ActionClose()
    {
        if (animator != null)
        {
            animator.SetTrigger("StartIdle");
        }
        // Waits half a second for the idle animation before Close raises the event and hides the
        // popup.
        Invoke("Close", 0.5f);
    }

    #endregion

    #region private methods

    private void Close()
    {
        if (OnLevelUpNationClosed != null)
        {
            OnLevelUpNationClosed();
        }
        gameObject.SetActive(false);
    }

    private void OnEnable()
    {
        InitLevelUpScreen();
        if (animator != null)
        {
            animator.SetTrigger("StartShow");
        }
    }

    private void InitLevelUpScreen()
    {
        Nation nation = Player.Instance.CurrentNation;

        // update title and desc
        TextTitle.text = ScriptLocalization.Get("LevelUp.Nation.Title").Replace("[LV]", nation.Level.ToString("D"));
        TextDesc.text = ScriptLocalization.Get("LevelUp.Nation.Desc").Replace("[LV]", nation.Level.ToString("D"));

        // update reward
        Reward reward = nation.GetLevelUpReward();

        // When there is no reward, the reward name, description and icon are not written and keep
        // their earlier content.
        if (reward != null)
        {
            string rewardName = ScriptLocalization.Get("RewardType." + reward.RewardType);
            TextRewardName.text = rewardName;
            

            // select the icon
            string rewardValueString = reward.GetRewardValue().ToString();
            // Picks the icon by reward type; a type not listed keeps the previous sprite. For a
            // potion the reward value is a buff id. So a potion reward with value 12 shows buff
            // 12's icon, uses its title in the description and reads "1" as the amount. The name
            // label above, already set, still shows the reward-type name.
            switch (reward.GetRewardType())
            {
                case RewardType.Rubies:
                    ImageReward.sprite = SpriteRubies;
                    break;
                case RewardType.Gold:
                    ImageReward.sprite = SpriteGold;
                    break;
                case RewardType.XP:
                    ImageReward.sprite = SpriteXp;
                    break;
                case RewardType.Potion:
                    Buff buff = BuffController.Instance.GetBuffByID(reward.GetRewardValue());
                    ImageReward.sprite = buff.Icon;
                    rewardName = ScriptLocalization.Get(buff.Title);
                    rewardValueString = "1";
                    break;
                case RewardType.Legion:
                    ImageReward.sprite = SpriteLegion;
                    break;
            }
            // The same "[Value]" and "[RewardType]" template used for hero rewards, filled with
            // the possibly potion-adjusted strings.
            string rewardDesc = ScriptLocalization.Get("LevelUp.Reward.Desc");
            rewardDesc = rewardDesc.Replace("[Value]", rewardValueString);
            rewardDesc = rewardDesc.Replace("[RewardType]", rewardName);
            TextRewardDesc.text = rewardDesc;

            // reward the player
            Player.Instance.AddReward(reward);
        }        

        // update upgrade/upgrades

        // 1. check global upgrades
        Upgrade upgrade1 = UpgradeController.Instance.GetUpgradeByLevel(nation.Level);
        // Only global upgrades unlocked at exactly this nation level are shown. Without one, the
        // whole upgrade panel is hidden.
        if (upgrade1 != null)
        {
            SetUpgrade(upgrade1, ImageUpgrade_1, TextUpgradeRibbonTitle_1, TextUpgradeName_1, TextUpgradeDesc_1);
            GoUpgrade.SetActive(true);
        }
        else
        {
            GoUpgrade.SetActive(false);
        }
    }

    /// <summary>
    /// Loads the icon from Resources/UpgradeIcons and marks the upgrade as unlocked with the shared
    /// ribbon key.
    /// </summary>
    private void SetUpgrade(Upgrade upgrade, Image imageUpgrade, Text ribbonText, Text textName, Text textDesc)
    {
        imageUpgrade.sprite = Resources.Load<Sprite>("UpgradeIcons/" + upgrade.Icon);
        textName.text = ScriptLocalization.Get(upgrade.Title);
        textDesc.text = ScriptLocalization.Get(upgrade.Description);
        ribbonText.text = ScriptLocalization.Get("LevelUp.Unlocked");
    }

    #endregion
}
