/*
 * A popup shown when the current hero levels up. Each time it is enabled it reads the hero from
 * the player's current nation and fills the title and description with the level. It shows the
 * skill unlocked at that level, or, when there is none, shows and grants a fixed two-ruby reward.
 * Closing plays the idle animation, waits half a second, raises a static closed event and then
 * deactivates the object. Because the fallback reward is granted inside OnEnable, every activation
 * at a level with no skill grants it again.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class UILevelUpHero : MonoBehaviour
{
    #region member data

    #region events

    public delegate void LevelUpHeroHandler();

    /// <summary>
    /// Static, so subscribers hear about a close from any instance of this popup.
    /// </summary>
    public static event LevelUpHeroHandler OnLevelUpHeroClosed;

    #endregion

    #region serialized members

    [SerializeField] private Animator animator;
    [SerializeField] private Text TextTitle;
    [SerializeField] private Text TextDesc;
    [SerializeField] private Image ImageHero;
    [SerializeField] private Image ImageSkill_1;
    [SerializeField] private Text TextSkillRibbonTitle_1;
    [SerializeField] private Text TextSkillName_1;
    [SerializeField] private Text TextSkillDesc_1;
    [SerializeField] private Sprite rewardSprite;

    #endregion

    #endregion

    #region button callbacks

    public void ActionClose()
    {
        if (animator != null)
        {
            animator.SetTrigger("StartIdle");
        }
        // The half-second delay gives the idle animation time to play before Close raises the
        // event and hides the object.
        Invoke("Close", 0.5f);
    }

    #endregion

    #region private methods

    private void Close()
    {
        if (OnLevelUpHeroClosed != null)
        {
            OnLevelUpHeroClosed();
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
        Hero hero = Player.Instance.CurrentNation.GetCurrentHero();
        // The "[LV]" placeholder is replaced with the plain level, so level 5 turns "Level [LV]"
        // into "Level 5".
        TextTitle.text = ScriptLocalization.Get("LevelUp.Hero.Title").Replace("[LV]", hero.Level.ToString("D"));
        TextDesc.text = ScriptLocalization.Get("LevelUp.Hero.Desc").Replace("[LV]", hero.Level.ToString("D"));
        // Loads from Resources/HeroIcons using the hero's icon name plus "_Big". A missing asset
        // yields a null sprite.
        ImageHero.sprite = Resources.Load<Sprite>("HeroIcons/" + hero.Icon + "_Big");
        HeroSkill heroSkillByLevel = hero.GetHeroSkillByLevel(hero.Level);

        if (heroSkillByLevel != null)
        {
            SetSkill(heroSkillByLevel, ImageSkill_1, TextSkillRibbonTitle_1, TextSkillName_1, TextSkillDesc_1);
        }
        else
        {
            // A level with no skill falls back to a two-ruby reward, which SetReward both displays
            // and grants.
            SetReward(new Reward(RewardType.Rubies,2), ImageSkill_1, TextSkillRibbonTitle_1, TextSkillName_1, TextSkillDesc_1);
        }
    }

    private void SetSkill(HeroSkill skill, Image imageSkill, Text ribbonText, Text textName, Text textDesc)
    {
        imageSkill.sprite = Resources.Load<Sprite>("HeroSkillIcons/" + skill.IconName);
        textName.text = ScriptLocalization.Get(skill.NameKey);
        textDesc.text = ScriptLocalization.Get(skill.DescriptionKey);
        ribbonText.text = ScriptLocalization.Get("LevelUp.Unlocked");
    }

    /// <summary>
    /// Displays the reward and also adds it to the player, so calling it grants the reward.
    /// </summary>
    private void SetReward(Reward reward, Image image, Text ribbonText, Text textName, Text textDesc)
    {
        image.sprite = rewardSprite;
        string rewardName = ScriptLocalization.Get("RewardType." + reward.RewardType);
        textName.text = rewardName;
        string rewardDesc = ScriptLocalization.Get("LevelUp.Reward.Desc");
        // The description template's "[Value]" becomes the amount and "[RewardType]" the localized
        // type name, so two rubies fill in "2" and the rubies name.
        rewardDesc = rewardDesc.Replace("[Value]", reward.GetRewardValue().ToString());
        rewardDesc = rewardDesc.Replace("[RewardType]", rewardName);
        textDesc.text = rewardDesc;
        ribbonText.text = ScriptLocalization.Get("LevelUp.Reward.Title");

        // reward the player
        Player.Instance.AddReward(reward);
    }

    #endregion
}
