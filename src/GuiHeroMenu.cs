/*
 * Drives the hero menu screen. On enable it rebuilds one selector per hero of the player's current
 * nation, highlights the active hero and shows the selected hero's details, level bar, skill
 * selectors and the buy, unlock or use button that fits its state. Opening a skill swaps the hero
 * panel for a skill panel with upgrade status, prices and timer. Button actions spend gold or
 * rubies, start or skip skill upgrades, or switch the active hero, then redraw through
 * SetSelectedHero and SetSelectedHeroSkill, which share the selectedHero and selectedHeroSkill
 * fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GuiHeroMenu : MonoBehaviour
{
	/// <summary>
	/// Set in Awake to the most recently awakened menu; nothing here clears it.
	/// </summary>
	public static GuiHeroMenu Instance;

	/// <summary>
	/// Rebuilt from scratch by InitScreen on each enable, in the order of the nation's hero
	/// collection; ActionUseHero walks it to move the active highlight.
	/// </summary>
	public List<GuiHeroSelector> GuiHeroSelectors;

	/// <summary>
	/// Static events outlive any menu instance. OnHeroSelected fires only when the selection
	/// changes, while OnSelectHero and OnSelectHeroSkill fire on every redraw of a non-null hero or
	/// skill.
	/// </summary>
	public static event OnHeroSelectedHander OnHeroSelected;
	public static event OnHeroSwitchedHander OnHeroSwitched;
	public static event OnSelectHeroHandler OnSelectHero;
	public static event OnHeroMenuOpenedHandler OnHeroMenuOpened;
	public static event OnSelectHeroSkillHandler OnSelectHeroSkill;

	[SerializeField] private GameObject heroPrefab;
	[SerializeField] private GameObject heroScrollContent;
	[SerializeField] private GameObject panelHeroInfo;
	[SerializeField] private GameObject panelHeroSkillInfo;

	[SerializeField] private Text textHeroName;
	[SerializeField] private Text textHeroDescription;
	[SerializeField] private Text textHeroSkillName;
	[SerializeField] private Text textHeroLevel;
	[SerializeField] private Image imageHero;
	[SerializeField] private Image imageLevelProgress;
	[SerializeField] private Image imagePassiveUpgradeProgress;
	[SerializeField] private Image imageActiveUpgradeProgress;

	[SerializeField] private Button ButtonUse;
	[SerializeField] private Button ButtonUnlockGold;
	[SerializeField] private Button ButtonUnlockAndBuy;
	[SerializeField] private Button ButtonUnlockSkill;
	[SerializeField] private Button ButtonUnlockAndBuySkill;
	[SerializeField] private Button ButtonSkillTimer;

	[SerializeField] private Text TextHeroUnlockPrice;
	[SerializeField] private Text TextHeroUnlockAndBuyPrice;
	[SerializeField] private Text TextSkillUnlockPrice;
	[SerializeField] private Text TextSkillUnlockAndBuyPrice;
	[SerializeField] private Text TextSkillUnlockTimer;

	[SerializeField] private Sprite spriteFillbarMaxLevel;
	[SerializeField] private Sprite spriteFillbarNormal;
	
	[SerializeField] private GameObject goMaxLevelFx;

	/// <summary>
	/// Hero whose panel is shown; null until InitScreen selects one, and read by every action
	/// method.
	/// </summary>
	private Hero selectedHero;

	// Skill selection
	[SerializeField] private GameObject HeroSkillSelectorPref;
	/// <summary>
	/// Filled in order with the hero's skills of the matching type; skills beyond the array length
	/// get no selector.
	/// </summary>
	[SerializeField] private GuiHeroSkillSelector[] passiveHeroSkillSelectors;
	[SerializeField] private GuiHeroSkillSelector[] activeHeroSkillSelectors;

	[SerializeField] private GameObject SkillUpgradeAble;
	[SerializeField] private GameObject SkillUpgradeDone;

	[SerializeField] private Image imageSkillIcon;
	[SerializeField] private Image imageSkillEffectIcon;

	[SerializeField] private Text textSkillName;
	[SerializeField] private Text textSkillDesc;
	[SerializeField] private Text textSkillAvailable;
	[SerializeField] private Text textSkillType;
	[SerializeField] private Text textSkillUnlockDuration;
	[SerializeField] private Text textSkillEffectValue;

	/// <summary>
	/// Last skill opened through ActionSelectSkill; selecting another hero does not clear it, so
	/// skill actions and timer updates keep referring to it.
	/// </summary>
	private HeroSkill selectedHeroSkill;

	private void Awake()
	{
		Instance = this;
	}

	private void OnEnable()
	{
		// Raised before the handlers below are attached and before InitScreen redraws, so
		// listeners hear of the opening ahead of any selection events.
		if (OnHeroMenuOpened != null) {
			OnHeroMenuOpened();
		}

		// Attached here and detached in OnDisable, so the static events reach the menu only while
		// it is enabled.
		Hero.OnHeroValuesChanged += HandleOnHeroValuesChanged;
		HeroSkillController.OnSkillUpgrade += HandleOnSkillUpgrade;

		InitScreen();
	}

	private void OnDisable()
	{
		Hero.OnHeroValuesChanged -= HandleOnHeroValuesChanged;
		HeroSkillController.OnSkillUpgrade -= HandleOnSkillUpgrade;
	}

	private void HandleOnHeroValuesChanged(Hero hero)
	{
		// Does nothing while no hero is selected, which happens when InitScreen found no hero to
		// select.
		if (selectedHero != null && selectedHero.Id == hero.Id) {
			// Matching is by Id, and the panel is redrawn from the instance that raised the event.
			SetSelectedHero(hero);
		}
	}

	private void InitScreen()
	{
		Helpers.ClearSlot(heroScrollContent);

		var nationID = Player.Instance.CurrentNation;
		var heroes = nationID.Heroes;

		GuiHeroSelectors = new List<GuiHeroSelector>();

		foreach (var hero in heroes.Values) {
			CreateHeroSelector(hero);
		}

		// Highlights exactly the selector whose hero Id matches the current hero; with no current
		// hero SetHeroActive is not called at all.
		if (Player.Instance.CurrentNation.GetCurrentHero() != null) {
			for (int i = 0; i < GuiHeroSelectors.Count; ++i) {
				GuiHeroSelectors[i].SetHeroActive(GuiHeroSelectors[i].Hero.Id == Player.Instance.CurrentNation.GetCurrentHero().Id);
			}
		}

		if (Player.Instance.CurrentNation.GetCurrentHero() != null) {
			SetSelectedHero(Player.Instance.CurrentNation.GetCurrentHero());
		} else {
			// Without a current hero, the hero with ID 100 is shown; if that lookup yields null,
			// SetSelectedHero falls into its empty "Select Hero" branch.
			SetSelectedHero(Player.Instance.CurrentNation.GetHeroByID(100));
		}
	}

	private void CreateHeroSelector(Hero hero)
	{
		var go = Instantiate(heroPrefab, Vector3.zero, gameObject.transform.rotation) as GameObject;
		// SetParent keeps the world position by default, so scale and local position are reset
		// afterwards to sit at the content's origin at unit scale.
		go.transform.SetParent(heroScrollContent.transform);
		go.transform.localScale = Vector3.one;
		go.transform.localPosition = Vector3.zero;

		var heroSelector = go.GetComponent<GuiHeroSelector>();
		heroSelector.InitHero(hero);

		GuiHeroSelectors.Add(heroSelector);
	}

	private void ResetButtons()
	{
		ButtonUse.gameObject.SetActive(false);
		ButtonUnlockAndBuy.gameObject.SetActive(false);
		ButtonUnlockGold.gameObject.SetActive(false);
		ButtonUnlockSkill.gameObject.SetActive(false);
		ButtonUnlockAndBuySkill.gameObject.SetActive(false);
		ButtonSkillTimer.gameObject.SetActive(false);

		// Stopping by name only affects coroutines this component started under that same string
		// name.
		StopCoroutine("StartSkillTimer");
	}

	private void SetSelectedHero(Hero hero)
	{
		// Every button is hidden first, so each branch below only turns on the one it needs.
		ResetButtons();

		if (hero != null) {
			panelHeroInfo.SetActive(true);
			panelHeroSkillInfo.SetActive(false);

			selectedHero = hero;
			textHeroName.text = I2.Loc.ScriptLocalization.Get(selectedHero.NameKey);
			textHeroDescription.text = I2.Loc.ScriptLocalization.Get(selectedHero.DescriptionKey);

			imageHero.sprite = Resources.Load<Sprite>("HeroIcons/" + hero.Icon);
			// A maxed hero gets a full bar, the max-level sprite, the effect object and a
			// localized label instead of a number.
			if (hero.HasMaxLevel()) {
				imageLevelProgress.sprite = spriteFillbarMaxLevel;
				imageLevelProgress.fillAmount = 1f;
				goMaxLevelFx.SetActive(true);
				textHeroLevel.text = I2.Loc.ScriptLocalization.Get("Level.Max");
			} else {
				imageLevelProgress.sprite = spriteFillbarNormal;
				imageLevelProgress.fillAmount = selectedHero.GetLevelProgress();
				goMaxLevelFx.SetActive(false);
				textHeroLevel.text = selectedHero.Level.ToString("D");
			}

			var ability = hero.GetHeroAbilityName();
			// An empty ability name blanks the label rather than looking up a bare "EffectType."
			// key.
			if (string.IsNullOrEmpty(ability)) {
				textHeroSkillName.text = string.Empty;
			} else {
				textHeroSkillName.text = I2.Loc.ScriptLocalization.Get("EffectType." + ability);
			}

			int passiveSkillProgress = 0;
			var heroPassiveSkills = hero.GetHeroSkillsOfType(Enums.SkillType.Passive);
			for (int i = 0; i < heroPassiveSkills.Count; ++i) {
				if (passiveHeroSkillSelectors.Length <= i) {
					Debug.Log("Not enough activeHeroSkillSelectors");
					break;
				}

				passiveHeroSkillSelectors[i].InitSkillSelector(heroPassiveSkills[i], selectedHero.Id);

				if (heroPassiveSkills[i].SkillState == SkillState.Done) {
					++passiveSkillProgress;
				}
			}
			// The bar divides by one less than the skill count: with 3 passive skills of which 1
			// is Done, fillAmount = 1 / 2 = 0.5.
			imagePassiveUpgradeProgress.fillAmount = passiveSkillProgress / (heroPassiveSkills.Count - 1f);

			int activeSkillProgress = 0;
			var heroActiveSkills = hero.GetHeroSkillsOfType(Enums.SkillType.Active);
			for (int i = 0; i < heroActiveSkills.Count; ++i) {
				if (activeHeroSkillSelectors.Length <= i) {
					Debug.Log("Not enough activeHeroSkillSelectors");
					break;
				}

				activeHeroSkillSelectors[i].InitSkillSelector(heroActiveSkills[i], selectedHero.Id);

				if (heroActiveSkills[i].SkillState == SkillState.Done) {
					++activeSkillProgress;
				}
			}
			imageActiveUpgradeProgress.fillAmount = activeSkillProgress / (heroActiveSkills.Count - 1f);

			// Price is the gold cost that ActionBuyHero charges; UnlockPrice is the ruby cost that
			// ActionUnlockAndBuyHero charges.
			TextHeroUnlockPrice.text = hero.Price.ToString("D");
			TextHeroUnlockAndBuyPrice.text = hero.UnlockPrice.ToString("D");


			// Set buttons state
			if (hero.LockState == LockState.Unlocked && hero.Ownership == Ownership.Owning) {
				if (Player.Instance.CurrentNation.GetCurrentHero() != hero) {
					ButtonUse.gameObject.SetActive(true);
				} else {
					// This hero is already active, show nothing
				}
			} else if (hero.LockState == LockState.Locked) {
				ButtonUnlockAndBuy.gameObject.SetActive(true);
			} else {
				ButtonUnlockGold.gameObject.SetActive(true);
			}

			if (OnSelectHero != null) {
				OnSelectHero(hero);
			}

		} else {
			// In this branch selectedHero keeps its previous value and the buttons stay hidden
			// from ResetButtons.
			textHeroName.text = string.Empty;
			textHeroDescription.text = "Select Hero";
			imageLevelProgress.fillAmount = 0;
			textHeroLevel.text = string.Empty;
		}
	}

	private void HandleOnSkillUpgrade(int heroID, int skillID, float progress, TimeSpan timeLeft)
	{
		if (selectedHero == null || selectedHeroSkill == null) {
			return;
		}

		// Duration and skip price are refreshed only for the opened skill, with the price
		// recomputed from the remaining seconds; the timer text below updates for any hero's
		// upgrade.
		if (selectedHero.Id == heroID && selectedHeroSkill.ID == skillID) {
			textSkillUnlockDuration.text = timeLeft.Hours.ToString("D2") + ":" + timeLeft.Minutes.ToString("D2") + ":" + timeLeft.Seconds.ToString("D2");
			TextSkillUnlockAndBuyPrice.text = Balancing.Instance.CalcSkipPrice((float)timeLeft.TotalSeconds).ToString("D");
		}

		// Formats as hh:mm:ss, e.g. 1 h 5 min 9 s gives 01:05:09; TimeSpan.Hours leaves out whole
		// days.
		TextSkillUnlockTimer.text = timeLeft.Hours.ToString("D2") + ":" + timeLeft.Minutes.ToString("D2") + ":" + timeLeft.Seconds.ToString("D2");
	}

	public void ActionSelectSkill(HeroSkill skill)
	{
		SetSelectedHeroSkill(skill);
	}


	private void SetSelectedHeroSkill(HeroSkill skill)
	{
		if (skill != null) {
			panelHeroInfo.SetActive(false);
			panelHeroSkillInfo.SetActive(true);

			// Opening a skill marks it as no longer new, before OnSelectHeroSkill is raised at the
			// end.
			skill.IsNew = false;

			selectedHeroSkill = skill;
			textSkillName.text = I2.Loc.ScriptLocalization.Get(skill.NameKey);
			textSkillDesc.text = I2.Loc.ScriptLocalization.Get(skill.DescriptionKey);
			textSkillType.text = I2.Loc.ScriptLocalization.Get("SkillType." + skill.SkillType);

			// Active and passive types get different fixed text colors.
			if (skill.SkillType == Enums.SkillType.Active) {
				textSkillType.color = new Color32(10, 201, 253, 255);
			} else {
				textSkillType.color = new Color32(95, 209, 55, 255);
			}


			// When the hero misses the upgrade conditions, the missing condition's localized text
			// is shown with [Level] replaced by its required value, e.g. a ConditionValue of 5
			// puts "5" in its place.
			if (skill.CanUpgrade(Player.Instance.CurrentNation, selectedHero) == false) {
				var upgradeCond = skill.GetMissingUpgradeConditions(Player.Instance.CurrentNation, selectedHero);

				string textID = "UpgradeConditionType." + upgradeCond.ConditionType.ToString() + ".Missing";

				var text = I2.Loc.ScriptLocalization.Get(textID);
				text = text.Replace("[Level]", upgradeCond.ConditionValue.ToString());

				textSkillAvailable.text = text;
				textSkillAvailable.color = new Color32(247, 52, 3, 255);
			} else {
				textSkillAvailable.text = I2.Loc.ScriptLocalization.Get("SkillState." + skill.SkillState);
				textSkillAvailable.color = new Color32(246, 133, 11, 255);
			}

			imageSkillIcon.sprite = Resources.Load<Sprite>("HeroSkillIcons/" + skill.IconName);

			// Only the first effect is shown because of the break; a skill without effects leaves
			// the icon and value text of the previously shown skill.
			var effects = skill.SkillEffects;
			foreach (var skillEffect in effects) {
				imageSkillEffectIcon.sprite = Resources.Load<Sprite>("UpgradeEffectIcons/" + skillEffect.EffectType);
				if (skillEffect.EffectValue != 0) {
					textSkillEffectValue.text = skillEffect.EffectValue + "%";
				} else {
					textSkillEffectValue.text = string.Empty;
				}
				break;
			}

			// Needed again because this method is reached directly from ActionSelectSkill without
			// SetSelectedHero.
			ResetButtons();

			TextSkillUnlockPrice.text = skill.UnlockPrice.ToString("D");
			// Default skip price; the Open and Upgrading cases below overwrite it.
			TextSkillUnlockAndBuyPrice.text = skill.UnlockSkipPrice.ToString("D");

			if (skill.LockState != LockState.Locked) {
				switch (skill.SkillState) {
					// Upgrade buttons appear only when conditions are met; if any skill is already
					// upgrading they are swapped for a disabled timer button.
					case SkillState.Open:
						SkillUpgradeAble.SetActive(true);
						SkillUpgradeDone.SetActive(false);
						TextSkillUnlockAndBuyPrice.text = skill.InstantBuyAndUnlockPrice.ToString("D");
						bool canUpgrade = skill.CanUpgrade(Player.Instance.CurrentNation, selectedHero);

						ButtonUnlockSkill.gameObject.SetActive(canUpgrade);
						ButtonUnlockAndBuySkill.gameObject.SetActive(canUpgrade);

						textSkillUnlockDuration.text = Helpers.GetTimeStringFromSeconds(skill.UnlockTime, true);

						ButtonUnlockSkill.interactable = canUpgrade;
						ButtonUnlockAndBuySkill.interactable = canUpgrade;

						// Prevent buying if another Skill is upgrading
						if (HeroSkillController.Instance.IsUpgradingSkill()) {
							ButtonUnlockSkill.interactable = false;
							ButtonUnlockAndBuySkill.interactable = false;

							ButtonUnlockSkill.gameObject.SetActive(false);
							ButtonUnlockAndBuySkill.gameObject.SetActive(false);

							ButtonSkillTimer.gameObject.SetActive(true);
							ButtonSkillTimer.interactable = false;
						}
						break;
					// The duration starts from the controller's current upgrade and the skip price
					// from the skill's full UnlockTime, until HandleOnSkillUpgrade replaces both
					// with live values; buy-now shows only for the skill actually being upgraded.
					case SkillState.Upgrading:
						SkillUpgradeAble.SetActive(true);
						SkillUpgradeDone.SetActive(false);

						ButtonUnlockSkill.gameObject.SetActive(false);

						textSkillUnlockDuration.text = Helpers.GetTimeStringFromSeconds(HeroSkillController.Instance.GetTimeLeftForCurrentUpgrade(), true);
						TextSkillUnlockAndBuyPrice.text = Balancing.Instance.CalcSkipPrice(skill.UnlockTime).ToString("D");

						if (HeroSkillController.Instance.GetCurrentUpgradingSkill().ID == skill.ID) {
							ButtonUnlockAndBuySkill.gameObject.SetActive(true);
							ButtonUnlockAndBuySkill.interactable = true;
						}

						ButtonSkillTimer.gameObject.SetActive(true);
						ButtonSkillTimer.interactable = false;
						break;
					case SkillState.Done:
						SkillUpgradeAble.SetActive(false);
						SkillUpgradeDone.SetActive(true);
						textSkillUnlockDuration.text = string.Empty;
						break;
				}
			} else {
				// A locked skill shows neither the upgradeable nor the done block, only its full
				// unlock duration.
				SkillUpgradeAble.SetActive(false);
				SkillUpgradeDone.SetActive(false);
				textSkillUnlockDuration.text = Helpers.GetTimeStringFromSeconds(skill.UnlockTime, true);
			}


			if (OnSelectHeroSkill != null) {
				OnSelectHeroSkill(skill);
			}
		} else {
			textSkillName.text = string.Empty;
			textSkillDesc.text = "Select Skill";
			textHeroLevel.text = string.Empty;
			textSkillUnlockDuration.text = string.Empty;
			imageSkillIcon.sprite = null;
		}
	}

	public void ActionStartSkillUpgrade()
	{
		// Gold is checked and removed before the controller starts the upgrade; DateTime.Now
		// supplies the local start time.
		if (HeroSkillController.Instance.CanDoSkillUpgrade()) {
			var nation = Player.Instance.CurrentNation;
			if (nation.HasEnoughGold(selectedHeroSkill.UnlockPrice)) {
				nation.RemoveGold(selectedHeroSkill.UnlockPrice);
				HeroSkillController.Instance.StartUpgradeSkillForHero(selectedHeroSkill.ID, selectedHero.Id, DateTime.Now);
			} else {
				UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.NotEnoughCurrency, new Reward(RewardType.Gold, selectedHeroSkill.UnlockPrice));
			}
		} else {
			Debug.Log("Can't start skill upgrade!");
		}

		// The hero redraw switches to the hero panel and the skill redraw switches back, so this
		// order leaves the skill panel showing with refreshed buttons and progress bars.
		SetSelectedHero(selectedHero);
		SetSelectedHeroSkill(selectedHeroSkill);

		// Logged whether or not the upgrade started.
		AnalyticsController.Instance.LogEvent("HeroMenuAction", "Action", "SkillBuy_" + selectedHeroSkill.NameKey, true);
	}


	public void ActionInstantSkillUpgrade()
	{
		// An Open skill is bought outright at InstantBuyAndUnlockPrice; any other state goes to
		// the skip call for the running upgrade.
		if (selectedHeroSkill.SkillState == SkillState.Open) {
			HeroSkillController.Instance.InstantUpgradeSkill(selectedHeroSkill.ID, selectedHero.Id, selectedHeroSkill.InstantBuyAndUnlockPrice);
		} else {
			HeroSkillController.Instance.SkipUpgradeSkill(selectedHeroSkill.ID, selectedHero.Id);
		}

		SetSelectedHero(selectedHero);
		SetSelectedHeroSkill(selectedHeroSkill);

		AnalyticsController.Instance.LogEvent("HeroMenuAction", "Action", "SkillBuyItNow_" + selectedHeroSkill.NameKey, true);
	}

	public void ActionUseHero()
	{
		// The nation's current hero is set first, so the highlight loop and the OnHeroSwitched
		// listeners already see the new hero.
		Player.Instance.CurrentNation.SetCurrentHero(selectedHero);

		for (int i = 0; i < GuiHeroSelectors.Count; i++) {
			GuiHeroSelectors[i].SetHeroActive(GuiHeroSelectors[i].Hero.Id == Player.Instance.CurrentNation.GetCurrentHero().Id);
		}
		if (OnHeroSwitched != null) {
			OnHeroSwitched(selectedHero);
		}

		SetSelectedHero(selectedHero);

		AnalyticsController.Instance.LogEvent("HeroMenuAction", "Action", "HeroUse_" + selectedHero.NameKey, true);
	}

	public void ActionBuyHero()
	{
		if (selectedHero != null) {
			// Gold comes from the nation; after buying, the hero becomes current, and
			// ActionUseHero then updates the highlights, raises OnHeroSwitched and redraws once
			// more.
			if (Player.Instance.CurrentNation.HasEnoughGold(selectedHero.Price)) {
				Player.Instance.CurrentNation.RemoveGold(selectedHero.Price);
				selectedHero.SetBought();
				Player.Instance.CurrentNation.SetCurrentHero(selectedHero);

				if (OnHeroSwitched != null) {
					OnHeroSwitched(selectedHero);
				}

				SetSelectedHero(selectedHero);

				ActionUseHero();
			} else {
				UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.NotEnoughCurrency, new Reward(RewardType.Gold, selectedHero.Price));
			}

			// Logged even when gold was short.
			AnalyticsController.Instance.LogEvent("HeroMenuAction", "Action", "HeroBuy_" + selectedHero.NameKey, true);
		}

	}

	public void ActionUnlockAndBuyHero()
	{
		if (selectedHero != null) {
			// Rubies belong to the player rather than the nation; the hero is unlocked and bought
			// before being redrawn, and since it is already selected, OnHeroSelected is not
			// raised.
			if (Player.Instance.HasEnoughRubies(selectedHero.UnlockPrice)) {
				Player.Instance.RemoveRubies(selectedHero.UnlockPrice);
				selectedHero.UnlockHero();
				selectedHero.SetBought();
				ActionSelectHero(selectedHero);
				ActionUseHero();
			} else {
				UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.NotEnoughCurrency, new Reward(RewardType.Rubies, selectedHero.UnlockPrice));
			}

			AnalyticsController.Instance.LogEvent("HeroMenuAction", "Action", "HeroUnlockAndBuy_" + selectedHero.NameKey, true);
		}
	}

	public void ActionSelectHero(Hero hero)
	{
		// The event fires only for a different hero, but the panel is redrawn either way.
		if (OnHeroSelected != null && selectedHero != hero) {
			OnHeroSelected(hero);
		}
		SetSelectedHero(hero);
	}

	public void ActionClose()
	{
		MainUIController.Instance.OpenScreen(GameScreen.MainScreen, null);
	}

	public delegate void OnHeroSelectedHander(Hero hero);
	public delegate void OnHeroSwitchedHander(Hero hero);
	public delegate void OnSelectHeroHandler(Hero hero);
	public delegate void OnHeroMenuOpenedHandler();
	public delegate void OnSelectHeroSkillHandler(HeroSkill skill);

}
