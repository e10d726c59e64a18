/*
 * Sets the menu background art. Soldier sprites follow progress in upgrades 1002 and 1006. Past
 * tutorial step 4, the hero image and effect follow the current hero's id. The art is refreshed on
 * save load, hero switch and completion of those two upgrades. Hero effects are hidden on other
 * screens and while the feedback screen is open. The first time the logo animation reaches idle on
 * the main screen, the effect is delayed by 0.5 s.
 */
using UnityEngine;
using UnityEngine.UI;
using static Enums;

public class GuiBackground : MonoBehaviour
{
    [SerializeField]
    private Sprite[] SpritesHeroBackground;
    [SerializeField]
    private Sprite[] SpritesSoldierBackground;
    [SerializeField]
    private GameObject[] HeroBackgroundFx;
    [SerializeField]
    private Image ImageHero;
    [SerializeField]
    private Image ImageSoldierLeft;
    [SerializeField]
    private Image ImageSoldierRight;

    private bool intoScreenFinished;

    void OnEnable()
    {
        SaveController.OnSaveGameLoaded += HandleOnSavegameLoaded;
        GuiHeroMenu.OnHeroSwitched += HandleOnHeroSwitched;
        UpgradeController.OnUpgradeFinished += HandleOnUpgradeFinished;
        MainUIController.OnGameScreenChanged += HandleOnGameScreenChanged;
        LogoAnimationCanvas.OnLogoAnimationInIdle += HandleShowHeroBackgroundFx;
        UIFeedbackController.OnFeedbackScreenOpened += HandleHideHeroBackgroundFx;
        UIFeedbackController.OnFeedbackScreenClosed += HandleShowHeroBackgroundFx;
        SetBackgroundArmy();
    }

    void OnDisable()
    {
        SaveController.OnSaveGameLoaded -= HandleOnSavegameLoaded;
        GuiHeroMenu.OnHeroSwitched -= HandleOnHeroSwitched;
        UpgradeController.OnUpgradeFinished -= HandleOnUpgradeFinished;
        MainUIController.OnGameScreenChanged -= HandleOnGameScreenChanged;
        LogoAnimationCanvas.OnLogoAnimationInIdle -= HandleShowHeroBackgroundFx;
        UIFeedbackController.OnFeedbackScreenOpened -= HandleHideHeroBackgroundFx;
        UIFeedbackController.OnFeedbackScreenClosed -= HandleShowHeroBackgroundFx;
    }

    void HandleOnSavegameLoaded()
    {
        SetBackgroundArmy();
    }

    void HandleOnHeroSwitched(Hero hero)
    {
        SetBackgroundArmy();
    }

    void HandleOnUpgradeFinished(int nationID, int upgradeID)
    {
        // Only these two upgrade IDs change the soldier art; other upgrades are ignored.
        if (upgradeID == 1002 || upgradeID == 1006)
        {
            SetBackgroundArmy();
        }
    }

    void SetBackgroundArmy()
    {
        // Soldier1 is the default. Upgrade 1006 is checked after 1002, so it wins when both have
        // sub-upgrades done.
        BoidPool.PoolType soldierPool = BoidPool.PoolType.Soldier1;
        if (UpgradeController.Instance != null)
        {
            if(UpgradeController.Instance.GetUpgradeByID(1002) != null
               && UpgradeController.Instance.GetUpgradeByID(1002).GetSubUpgradesDoneCount() > 0)
            {
                soldierPool = BoidPool.PoolType.Soldier2;
            }

            if(UpgradeController.Instance.GetUpgradeByID(1006) != null
               && UpgradeController.Instance.GetUpgradeByID(1006).GetSubUpgradesDoneCount() > 0)
            {
                soldierPool = BoidPool.PoolType.Soldier3;
            }
        }
        // The enum's integer value is used as the array index, so SpritesSoldierBackground must be
        // ordered the same way as PoolType.
        int spriteIndex = (int) soldierPool;
        ImageSoldierLeft.sprite = SpritesSoldierBackground[spriteIndex];
        ImageSoldierRight.sprite = SpritesSoldierBackground[spriteIndex];
        // The hero image takes the soldier sprite first. The code below replaces it only past the
        // tutorial check and for hero ids 100, 101 or 102; any other id keeps the soldier sprite.
        ImageHero.sprite = SpritesSoldierBackground[spriteIndex];

        // With no TutorialController, or before step 4, neither a hero sprite nor an effect is
        // applied.
        if(TutorialController.Instance == null || TutorialController.Instance.CurrentTutorialStep < 4)
        {
            return;
        }

        if(Player.Instance.CurrentNation.GetCurrentHero() != null)
        {
            switch (Player.Instance.CurrentNation.GetCurrentHero().Id)
            {
                case 100:
                    ImageHero.sprite = SpritesHeroBackground[0];
                    break;
                case 101:
                    ImageHero.sprite = SpritesHeroBackground[1];
                    break;
                case 102:
                    ImageHero.sprite = SpritesHeroBackground[2];
                    break;
            }
        }

        if (MainUIController.Instance.CurrentGameScreen == GameScreen.MainScreen)
        {
            ActivateCurrentHeroMainScreenFx();
        }
    }

    /// <summary>
    /// Exactly the effect whose position matches index is turned on. An index of -1 matches none,
    /// which hides all effects.
    /// </summary>
    void ActivateHeroBackgroundFx(int index)
    {
        for (int i = 0; i < this.HeroBackgroundFx.Length; i++)
        {
            this.HeroBackgroundFx[i].SetActive(index == i);
        }        
    }

    /// <summary>
    /// Coming back to the main screen re-activates the effect only after intoScreenFinished has
    /// been set by the first logo idle or feedback-close event.
    /// </summary>
    void HandleOnGameScreenChanged(GameScreen screen)
    {
        if (screen != GameScreen.MainScreen)
        {
            HandleHideHeroBackgroundFx();
        }
        else if (this.intoScreenFinished)
        {
            this.ActivateCurrentHeroMainScreenFx();
        }
    }

    void ActivateCurrentHeroMainScreenFx()
    {
        if (Player.Instance == null)
        {
            return;
        }

        if (Player.Instance.CurrentNation == null)
        {
            return;
        }

        Hero hero = Player.Instance.CurrentNation.GetCurrentHero();
        if (hero == null)
        {
            return;
        }

        switch (hero.Id)
        {
            case 100:
                ActivateHeroBackgroundFx(0);
                break;
            case 101:
                ActivateHeroBackgroundFx(1);
                break;
            case 102:
                ActivateHeroBackgroundFx(2);
                break;
        }
    }

    /// <summary>
    /// Works only on the main screen. The first call sets the flag and runs the effect after 0.5 s
    /// through Invoke by name; later calls run it at once.
    /// </summary>
    void HandleShowHeroBackgroundFx()
    {
        if(MainUIController.Instance != null && MainUIController.Instance.CurrentGameScreen == GameScreen.MainScreen)
        {
            if (!intoScreenFinished)
            {
                intoScreenFinished = true;
                Invoke("ActivateCurrentHeroMainScreenFx", 0.5f);
            }
            else
            {
                ActivateCurrentHeroMainScreenFx();
            }
        }
    }

    void HandleHideHeroBackgroundFx()
    {
        ActivateHeroBackgroundFx(-1);
    }
}
