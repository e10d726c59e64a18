/*
 * Shows the end-of-battle results in sequence. OnEnable stops the battle timer, picks a reward
 * level from time in game and points unless the game was canceled, stores the player rank and
 * raises OnGameResultKnown. It then resets all labels, chooses the nation and hero icons, sets the
 * XP bars to their pre-match fill and starts ShowResult. That coroutine plays nation XP, then hero
 * XP when a hero exists, then gold, using animator triggers and counter tweens. It pauses while a
 * level-up screen is open, until a closed event clears waitForCloseLevelUp. OnDisable unsubscribes
 * those events and resets the screen.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class GuiGameResult : MonoBehaviour
{
  /// <summary>
  /// Listeners get the match points, the points needed to win and the rank, which is passed as 0
  /// for a canceled game.
  /// </summary>
  public delegate void OnGameResultKnownHandler(int points, int pointsNeededForWin, int rank);

  public delegate void OnGameResultRewardShownHandler(RewardType rewardType);

  [SerializeField]
  private Animator animator;

  [SerializeField]
  private GameObject ContentWindow;

  [SerializeField]
  private GameObject cultureContent;

  [SerializeField]
  private GameObject heroContent;

  [SerializeField]
  private GameObject rewardContent;

  [SerializeField]
  private Text textEarnedNationXp;

  [SerializeField]
  private Text textRankNationXp;

  [SerializeField]
  private Text textBonusNationXp;

  [SerializeField]
  private Text textCombinedNationXp;

  [SerializeField]
  private Text textEarnedHeroXp;

  [SerializeField]
  private Text textRankHeroXp;

  [SerializeField]
  private Text textBonusHeroXp;

  [SerializeField]
  private Text textCombinedHeroXp;

  [SerializeField]
  private Text collectedGoldLabel;

  [SerializeField]
  private Text rankGoldLabel;

  [SerializeField]
  private Text bonusGoldLabel;

  [SerializeField]
  private Text combinedGoldLabel;

  [SerializeField]
  private Image imageNation;

  [SerializeField]
  private Sprite[] spritesNation;

  [SerializeField]
  private Image fillbarNationXpImage;

  [SerializeField]
  private Image fillbarNationXpNewImage;

  [SerializeField]
  private Text fillbarNationLabel;

  [SerializeField]
  private Image imageHero;

  [SerializeField]
  private Image imageHeroIcon;

  [SerializeField]
  private Image fillbarHeroImage;

  [SerializeField]
  private Image fillbarHeroNewImage;

  [SerializeField]
  private Text fillbarHeroLabel;

  [SerializeField]
  private DOTweenVisualManager doTweenVisualManagerGoldPotion;

  [SerializeField]
  private Sprite spriteFillbarNormal;

  [SerializeField]
  private Sprite spriteFillbarMaxLevel;

  [SerializeField]
  private GameObject goFxMaxLevelNation;

  [SerializeField]
  private GameObject goFxMaxLevelHero;

  [SerializeField]
  private float delayToOpenLevelUp = 2f;

  private bool gameCanceled;

  private Hero hero;

  /// <summary>
  /// Set true when a level-up screen opens; ShowResult polls it every 0.1 seconds and resumes only
  /// after HandleOnLevelUpClosed clears it.
  /// </summary>
  private bool waitForCloseLevelUp;

  private Nation nation;

  /// <summary>
  /// Level before the match, used to decide whether the bar animates normally or is drawn full as
  /// max level.
  /// </summary>
  private int nationLevelAtGameStart;

  private int heroLevelAtGameStart;

  /// <summary>
  /// Static events, so subscribers hear about results from any instance without holding a reference
  /// to it.
  /// </summary>
  public static event OnGameResultKnownHandler OnGameResultKnown;

  public static event OnGameResultRewardShownHandler OnGameResultRewardShown;

  /// <summary>
  /// During the tutorial, closing leaves the battle directly; otherwise it goes on to the
  /// leaderboard result.
  /// </summary>
  public void ActionClose()
  {
    if (TutorialController.Instance.IsInTutorial)
    {
      GUIController.Instance.ActionLeaveBattle ();
    }
    else
    {
      GUIController.Instance.ShowLeaderboardResult();
    }
  }

  /// <summary>
  /// Clears the wait flag one second after either level-up screen closes, which gives ShowResult
  /// one more second before it continues.
  /// </summary>
  private void HandleOnLevelUpClosed()
  {
    Invoke("SetEndOfWait", 1f);
  }

  private void SetEndOfWait()
  {
    this.waitForCloseLevelUp = false;
  }

  private void HideWindow()
  {
    animator.SetTrigger("StartIdle");
  }

  /// <summary>
  /// Mirrors the subscriptions made in OnEnable so handlers do not pile up across repeated
  /// showings.
  /// </summary>
  private void OnDisable()
  {
    UILevelUpHero.OnLevelUpHeroClosed -= HandleOnLevelUpClosed;
    UILevelUpNation.OnLevelUpNationClosed -= HandleOnLevelUpClosed;
    ResetScreen();
  }

  private void OnEnable()
  {
    UILevelUpHero.OnLevelUpHeroClosed += HandleOnLevelUpClosed;
    UILevelUpNation.OnLevelUpNationClosed += HandleOnLevelUpClosed;

    TimeController.Instance.StopBattleTimer();

    var timeInGame = NetworkController.Instance.GetTimeInGame();

    var rewardLevel = RewardLevel.none;

    // Reads gameCanceled for this game before the reward level is worked out.
    this.gameCanceled = GameController.Instance.GameCanceled;
    // A canceled game keeps RewardLevel.none. Otherwise, half needs both more time than
    // TimeForHalfReward and more points than MinPointsForReward, and full needs only more time
    // than TimeForFullReward. Full is checked second and overrides half, so a long enough game
    // earns full even with too few points for half.
    if (!this.gameCanceled)
    {
      if (timeInGame > Balancing.Instance.TimeForHalfReward && GameController.Instance.GamePoints > Balancing.Instance.MinPointsForReward)
      {
        rewardLevel = RewardLevel.half;
      }

      if (timeInGame > Balancing.Instance.TimeForFullReward)
      {
        rewardLevel = RewardLevel.full;
      }
    }

    Player.Instance.SetRewardLevel(rewardLevel);

    // The rank is stored before the event below reads CurrentRank.
    GameController.Instance.SetPlayerRank(LeaderboardController.Instance.CalcCurrentPlayerRank());

    // Clears labels and kills tweens left over from an earlier showing before new values are
    // written.
    ResetScreen();

    if (OnGameResultKnown != null)
    {
      OnGameResultKnown(
          GameController.Instance.GamePoints,
          Balancing.Instance.PointsNeededToWinRound,
          this.gameCanceled ? 0 : GameController.Instance.CurrentRank
      );
    }

    this.nationLevelAtGameStart = GameController.Instance.LevelNationAtMatchStart;
    this.nation = Player.Instance.CurrentNation;

    // Sprite 0 is the default. Upgrade 1006 done switches to sprite 1, and 1206 done to sprite 2;
    // the later check wins when both are done. spritesNation needs at least three entries for
    // these indices.
    this.imageNation.sprite = this.spritesNation[0];

    if (UpgradeController.Instance != null)
    {
      if (UpgradeController.Instance.CheckSpecificUpgradeForState(1006, UpgradeState.Done))
      {
        this.imageNation.sprite = this.spritesNation[1];
      }

      if (UpgradeController.Instance.CheckSpecificUpgradeForState(1206, UpgradeState.Done))
      {
        this.imageNation.sprite = this.spritesNation[2];
      }
    }

    this.hero = this.nation.GetCurrentHero();

    // With no current hero, heroLevelAtGameStart keeps its old value and every hero step in
    // SetProgressbarAtStart and ShowResult is skipped.
    if (this.hero != null)
    {
      this.heroLevelAtGameStart = GameController.Instance.LevelHeroAtMatchStart;
      // Icons load from Resources under HeroIcons using the hero's Icon name plus "_big" or
      // "_small".
      this.imageHero.sprite = Resources.Load<Sprite>("HeroIcons/" + this.hero.Icon + "_big");
      this.imageHeroIcon.sprite = Resources.Load<Sprite>("HeroIcons/" + this.hero.Icon + "_small");
    }

    SetProgressbarAtStart();

    StartCoroutine(ShowResult());
  }

  private void ResetScreen()
  {
    try
    {
      if (doTweenVisualManagerGoldPotion != null)
      {
        doTweenVisualManagerGoldPotion.enabled = false;
        doTweenVisualManagerGoldPotion.gameObject.SetActive(false);
      }

      DOTween.Kill("AnimateNationXp");
      DOTween.Kill("AnimateHeroXp");
      DOTween.Kill("AnimateGold");

      this.textEarnedNationXp.text = string.Empty;
      this.textRankNationXp.text = string.Empty;
      this.textBonusNationXp.text = string.Empty;
      this.textCombinedNationXp.text = "0";

      this.textEarnedHeroXp.text = string.Empty;
      this.textRankHeroXp.text = string.Empty;
      this.textBonusHeroXp.text = string.Empty;
      this.textCombinedHeroXp.text = "0";

      this.collectedGoldLabel.text = string.Empty;
      this.rankGoldLabel.text = string.Empty;
      this.bonusGoldLabel.text = string.Empty;
      this.combinedGoldLabel.text = "0";


      this.cultureContent.SetActive(false);
      this.heroContent.SetActive(false);

      goFxMaxLevelHero.SetActive(false);
      goFxMaxLevelNation.SetActive(false);
    }
    catch (Exception exception)
    {
      Debug.LogWarning("Catch Exception on GuiGameResult.ResetScreen(): " + exception);
    }
  }

  /// <summary>
  /// Below max level, a bar starts at the pre-match XP divided by the XP required for the pre-match
  /// level. At max level, passing 1 of 1 fills it completely, and the bar uses the max-level
  /// sprite.
  /// </summary>
  private void SetProgressbarAtStart()
  {
    if (this.hero != null)
    {
      if (this.heroLevelAtGameStart < this.hero.MaxLevel)
      {
        fillbarHeroImage.sprite = spriteFillbarNormal;

        int heroRequiredXp = this.hero.GetRequiredXpForLevel(GameController.Instance.LevelHeroAtMatchStart);
        int heroXp = GameController.Instance.XpHeroAtMatchStart;

        SetHeroProgressBar(heroXp, 0, heroRequiredXp);
      }
      else
      {
        fillbarHeroImage.sprite = spriteFillbarMaxLevel;
        SetHeroProgressBar(1, 0, 1);
      }
    }

    if (this.nationLevelAtGameStart < this.nation.MaxLevel)
    {
      fillbarNationXpImage.sprite = spriteFillbarNormal;

      int nationRequiredXp = this.nation.GetRequiredXpForLevel(GameController.Instance.LevelNationAtMatchStart);
      int nationXp = GameController.Instance.XpNationAtMatchStart;

      SetNationProgressBar(nationXp, 0, nationRequiredXp);
    }
    else
    {
      fillbarNationXpImage.sprite = spriteFillbarMaxLevel;
      SetNationProgressBar(1, 0, 1);
    }
  }

  /// <summary>
  /// The order is fixed: nation, then hero, then gold. Each section waits for its own animation and
  /// any level-up screen before the next begins.
  /// </summary>
  private IEnumerator ShowResult()
  {
    this.animator.SetTrigger("StartShowCulture");
    yield return new WaitForSeconds(0.5f);

    var sessionXp = GameController.Instance.XpGetSession;
    var rankXp = GameController.Instance.CalcRankXp();

    this.SetNationXpResults(sessionXp, rankXp);

    // fillbarNationXpNewImage animates on top of the old bar, which stays at the pre-match fill
    // until a level-up resets both bars.
    if (this.nationLevelAtGameStart < this.nation.MaxLevel)
    {
      this.fillbarNationLabel.text = string.Empty;

      // The fill runs at one full bar per second. At a pre-match fill of 0.3, the remaining 0.7
      // takes 0.7 seconds after a 0.2-second delay. Waiting delayLevelUp + 0.2, here 1.1 seconds,
      // lets it finish before both bars drop to zero. The new bar then tweens to the new level
      // progress over a number of seconds equal to that progress.
      if (this.nation.HasLeveledUp)
      {
        var delayFillBarTo100 = 1f - fillbarNationXpImage.fillAmount;
        var delayLevelUp = delayFillBarTo100 + 0.2f;

        fillbarNationXpNewImage.DOFillAmount(1f, delayFillBarTo100).SetDelay(0.2f);

        // Reaching the max level leaves the bar full, swaps in the max-level sprite and turns on
        // its effect instead of restarting the bar.
        if (!this.nation.HasMaxLevel())
        {
          yield return new WaitForSeconds(delayLevelUp + 0.2f);

          this.fillbarNationXpImage.fillAmount = 0f;
          this.fillbarNationXpNewImage.fillAmount = 0f;

          yield return new WaitForSeconds(0.1f);
          this.fillbarNationXpNewImage.DOFillAmount(this.nation.GetLevelProgress(), this.nation.GetLevelProgress());
        }
        else
        {
          yield return new WaitForSeconds(delayFillBarTo100);
          this.fillbarNationXpImage.sprite = spriteFillbarMaxLevel;
          goFxMaxLevelNation.SetActive(true);
        }

        // After two seconds, the window hides and the level-up screen opens. HasLeveledUp is
        // cleared so the same level-up is not replayed later.
        yield return new WaitForSeconds(2f);

        this.waitForCloseLevelUp = true;
        HideWindow();
        GUIController.Instance.ShowNationLevelUpScreen();
        this.nation.HasLeveledUp = false;
      }
      else
      {
        this.fillbarNationXpNewImage.DOFillAmount(this.nation.GetLevelProgress(), 1f);
        yield return new WaitForSeconds(2f);
      }

      while (waitForCloseLevelUp)
      {
        yield return new WaitForSeconds(0.1f);
      }
    }
    else
    {
      // A nation already at max level before the match gets a full max-level bar and no XP
      // animation.
      fillbarNationXpImage.sprite = spriteFillbarMaxLevel;
      fillbarNationXpImage.fillAmount = 1f;
      goFxMaxLevelNation.SetActive(true);
      yield return new WaitForSeconds(2f);
    }

    if (this.hero != null)
    {
      // The hero section repeats the nation logic with hero values. Here the XP labels fill after
      // a one-second wait, and the pause after zeroing the bars is one frame instead of 0.1
      // seconds.
      this.animator.SetTrigger("StartShowHero");

      if (this.heroLevelAtGameStart < this.hero.MaxLevel)
      {
        yield return new WaitForSeconds(1f);
        this.SetHeroXpResults(sessionXp, rankXp);

        this.fillbarHeroLabel.text = string.Empty;

        if (this.hero.HasLeveledUp)
        {
          var delayFillBarTo100 = 1f - fillbarHeroImage.fillAmount;
          var delayLevelUp = delayFillBarTo100 + 0.2f;

          fillbarHeroNewImage.DOFillAmount(1f, delayFillBarTo100).SetDelay(0.2f);

          if (!this.hero.HasMaxLevel())
          {
            yield return new WaitForSeconds(delayLevelUp + 0.2f);

            this.fillbarHeroImage.fillAmount = 0f;
            this.fillbarHeroNewImage.fillAmount = 0f;

            yield return new WaitForEndOfFrame();
            this.fillbarHeroNewImage.DOFillAmount(this.hero.GetLevelProgress(), this.hero.GetLevelProgress());
          }
          else
          {
            yield return new WaitForSeconds(delayFillBarTo100);
            fillbarHeroImage.sprite = spriteFillbarMaxLevel;
            goFxMaxLevelHero.SetActive(true);
          }

          yield return new WaitForSeconds(2f);

          this.waitForCloseLevelUp = true;
          HideWindow();
          GUIController.Instance.ShowHeroLevelUpScreen();
          this.hero.HasLeveledUp = false;
        }
        else
        {
          // Without a level-up, the bar tweens to the hero's progress over a number of seconds
          // equal to that progress, for example 0.6 seconds for a bar filled to 0.6.
          this.fillbarHeroNewImage.DOFillAmount(this.hero.GetLevelProgress(), this.hero.GetLevelProgress());
          yield return new WaitForSeconds(2f);
        }

        while (waitForCloseLevelUp)
        {
          yield return new WaitForSeconds(0.1f);
        }
      }
      else
      {
        // A hero already at max level gets a full bar but still shows its XP breakdown.
        fillbarHeroImage.sprite = spriteFillbarMaxLevel;
        fillbarHeroImage.fillAmount = 1f;
        goFxMaxLevelHero.SetActive(true);
        yield return new WaitForSeconds(1f);
        SetHeroXpResults(sessionXp, rankXp);
        yield return new WaitForSeconds(2f);
      }
    }

    // A finished current mission plays the winning gold animation; GetCurrentMission must not
    // return null here.
    Mission mission = MissionController.Instance.GetCurrentMission();
    if (mission.IsDone())
    {
      this.animator.SetTrigger("StartShowGoldWin");
    }
    else
    {
      this.animator.SetTrigger("StartShowGold");
    }

    yield return new WaitForSeconds(1f);

    // The gold potion effect appears only when active buffs raise the gold multiplier above 1.
    ArmyUpgradeEffect buffs = BuffController.Instance.GetAllActiveBuffEffects();
    if (buffs.Gold > 1f)
    {
      doTweenVisualManagerGoldPotion.gameObject.SetActive(true);
      doTweenVisualManagerGoldPotion.enabled = true;
    }

    this.SetGoldResults(GameController.Instance.GoldCollectedInSession, GameController.Instance.CalcRankGold());
  }

  /// <summary>
  /// The tween drives a float, so the counter shows whole numbers by truncating; 149.9 displays as
  /// 149.
  /// </summary>
  private void AnimateTotalNationXpCounter(float value)
  {
    this.textCombinedNationXp.text = ((int)value).ToString();
  }

  private void AnimateTotalHeroXpCounter(float value)
  {
    this.textCombinedHeroXp.text = ((int)value).ToString();
  }

  private void AnimateTotalGoldCounter(float value)
  {
    this.combinedGoldLabel.text = ((int)value).ToString();
  }

  /// <summary>
  /// Both bars get the same pre-match fraction, so the new-XP bar starts exactly where the old bar
  /// ends.
  /// </summary>
  private void SetNationProgressBar(float xpBeforeBattle, float xpGainFromBattle, float xpRequiredForNextLevel)
  {
    this.fillbarNationXpImage.fillAmount = this.GetPreGameFillAmount(xpBeforeBattle, xpRequiredForNextLevel);
    this.fillbarNationXpNewImage.fillAmount = this.GetPreGameFillAmount(xpBeforeBattle, xpRequiredForNextLevel);
  }

  private void SetHeroProgressBar(int xpBeforeBattle, int xpGainFromBattle, int xpRequiredForNextLevel)
  {
    this.fillbarHeroNewImage.fillAmount = this.GetPreGameFillAmount(xpBeforeBattle, xpRequiredForNextLevel);
    this.fillbarHeroImage.fillAmount = this.GetPreGameFillAmount(xpBeforeBattle, xpRequiredForNextLevel);
  }

  /// <summary>
  /// Returns the share of the next level already earned, for example 150 of 200 gives 0.75. XP
  /// above the requirement clamps to 1, and a requirement of 0 with positive XP divides to
  /// infinity, which also clamps to 1.
  /// </summary>
  private float GetPreGameFillAmount(float xpBeforeBattle, float xpRequiredForNextLevel)
  {
    return Mathf.Clamp(xpBeforeBattle / xpRequiredForNextLevel, 0f, 1f);
  }

  private float GetPostGameFillAmount(float xpBeforeBattle, float xpGainFromBattle, float xpRequiredForNextLevel)
  {
    float totalXp = xpBeforeBattle + xpGainFromBattle;

    // Cap XP At Current Level
    if (totalXp > xpRequiredForNextLevel)
    {
      totalXp = xpRequiredForNextLevel;
    }

    return Mathf.Clamp(totalXp / xpRequiredForNextLevel, 0f, 1f);
  }

  /// <summary>
  /// The label total is earned plus bonus plus rank XP, counted up from 0 over one second after 0.2
  /// seconds; for example, 100 + 20 + 30 counts to 150. The XP reward event fires here and again in
  /// SetHeroXpResults when a hero is shown.
  /// </summary>
  private void SetNationXpResults(int earnedXp, int rankXp)
  {
    var bonusXp = GameController.Instance.BonusXpGetSession;

    this.textEarnedNationXp.text = earnedXp.ToString("D");
    this.textRankNationXp.text = rankXp.ToString("D");
    this.textBonusNationXp.text = bonusXp.ToString("D");

    DOTween
      .To(this.AnimateTotalNationXpCounter, 0f, earnedXp + bonusXp + rankXp, 1f)
      .SetId("AnimateNationXp")
      .SetEase(Ease.InOutSine)
      .SetDelay(0.2f);

    if (OnGameResultRewardShown != null)
    {
      OnGameResultRewardShown(RewardType.XP);
    }
  }

  private void SetHeroXpResults(int earnedXp, int rankXp)
  {
    var bonusXp = GameController.Instance.BonusXpGetSession;

    this.textEarnedHeroXp.text = earnedXp.ToString("D");
    this.textBonusHeroXp.text = bonusXp.ToString("D");
    this.textRankHeroXp.text = rankXp.ToString("D");

    DOTween
      .To(this.AnimateTotalHeroXpCounter, 0f, earnedXp + bonusXp + rankXp, 1f)
      .SetId("AnimateHeroXp")
      .SetEase(Ease.InOutSine)
      .SetDelay(0.2f);

    if (OnGameResultRewardShown != null)
    {
      OnGameResultRewardShown(RewardType.XP);
    }
  }

  private void SetGoldResults(int collectedGold, int rankGold)
  {
    // Gold counts up the same way as XP but over 1.8 seconds, totaling collected, bonus and rank
    // gold before the Gold reward event is raised.
    int bonusGold = GameController.Instance.BonusGoldCollectedInSession;

    this.collectedGoldLabel.text = collectedGold.ToString("D");
    this.rankGoldLabel.text = rankGold.ToString("D");
    this.bonusGoldLabel.text = bonusGold.ToString("D");

    DOTween
      .To(this.AnimateTotalGoldCounter, 0f, collectedGold + bonusGold + rankGold, 1.8f)
      .SetId("AnimateGold")
      .SetEase(Ease.InOutSine)
      .SetDelay(0.2f);

    if (OnGameResultRewardShown != null)
    {
      OnGameResultRewardShown(RewardType.Gold);
    }
  }
}
