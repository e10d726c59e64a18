/*
 * Drives one skill tile. InitSkillSelector reads the skill's lock and upgrade state to set the
 * icon tint, ribbons, unlock-level text and animator triggers. It also decides whether to play the
 * unlock animation or the "new" highlight. While enabled, the tile follows static events for hero
 * and skill selection, skill changes, upgrade progress and upgrade completion, each filtered by
 * the stored hero and skill IDs. Taps pass the skill to the nearest parent GuiHeroMenu.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class GuiHeroSkillSelector : MonoBehaviour {

	[SerializeField]
	private Animator animator;

	[SerializeField]
	private Image ImageSkill;

	[SerializeField]
	private Image imageBackground;

	[SerializeField]
	private Image imageSelectedFrame;

	[SerializeField]
	private GameObject UnlockRibbon;

	[SerializeField]
	private GameObject UpgradeRibbon;
	
	[SerializeField]
	private GameObject UpgradeNewRibbon;

	[SerializeField]
	private Image UgradeProgress;

	[SerializeField]
	private Text TextUnlockLevel;

	[SerializeField]
	private Text TextNew;

	[SerializeField]
	private DOTweenVisualManager doTweenVisualManager;

	/// <summary>
	/// heroID and heroSkill are set by InitSkillSelector, and every event handler uses them to
	/// match incoming IDs. canUpgrade is cached there for StartNewTween.
	/// </summary>
	private int heroID;
	private HeroSkill heroSkill; 
	private bool canUpgrade;
	
	public void ActionSelectSkill() {
		StopNewTween();
		GuiHeroMenu heroMenu = GetComponentInParent<GuiHeroMenu>();
		if (heroMenu != null) {
			heroMenu.ActionSelectSkill(heroSkill);
		}
	}

	/// <summary>
	/// Triggers left set by an earlier call are cleared and the "new" highlight is stopped first,
	/// so a re-initialised tile starts from a neutral animation state. A null skill changes nothing
	/// else and keeps the previously stored skill.
	/// </summary>
	public void InitSkillSelector(HeroSkill skill, int hID) {
		heroID = hID;

		if (animator != null) {
			animator.ResetTrigger("StartIdle");
			animator.ResetTrigger("StartFinished");
			animator.ResetTrigger("StartUnlock");
		}

		StopNewTween();

		if (skill != null) {
			this.heroSkill = skill;
			canUpgrade = skill.CanUpgrade(Player.Instance.CurrentNation, Player.Instance.CurrentNation.GetHeroByID(hID));
			if (skill.LockState == LockState.Unlocked) {
				UpgradeRibbon.SetActive(false);
				switch (skill.SkillState) {
					// An open skill that can be upgraded plays the unlock animation until
					// HasSeenUnlock is true, and shows the "new" highlight after that. One that
					// cannot be upgraded only keeps the unlock ribbon.
					case SkillState.Open: {
						if (canUpgrade) {
							if (skill.HasSeenUnlock) {
								UnlockRibbon.SetActive(false);
								StartNewTween();
							}
							else {
								UnlockRibbon.SetActive(true);
								StartUnlock();
							}
						}
						else {
							UnlockRibbon.SetActive(true);
						}
						
						ImageSkill.color = Color.gray;
						break;
					}
					case SkillState.Upgrading: {
						UnlockRibbon.SetActive(false);
						ImageSkill.color = Color.gray;
						UpgradeRibbon.SetActive(true);
						break;
					}
						
					case SkillState.Done: {
						UnlockRibbon.SetActive(false);
						ImageSkill.color = Color.white;
						break;
					}
				}

				TextUnlockLevel.text = string.Empty;
			} else {
				ImageSkill.color = Color.gray;
				UnlockRibbon.SetActive(true);
				UpgradeRibbon.SetActive(false);

				if (animator != null) {
					animator.SetTrigger("StartIdle");
				}
				TextUnlockLevel.text = "Level " + skill.UnlockLevel.ToString("D");
			}
			
			ImageSkill.sprite = Resources.Load<Sprite>("HeroSkillIcons/" + skill.IconName);
		}
	}

	private void OnEnable() {
		GuiHeroMenu.OnSelectHero += HandleOnSelectHero;
		GuiHeroMenu.OnSelectHeroSkill += HandleOnSelectHeroSkill;
		HeroSkill.OnHeroSkillChanged += HandleOnHeroSkillChanged;
		HeroSkillController.OnSkillUpgrade += HandleOnSkillUpgrade;
		HeroSkillController.OnHeroSkillUpgradeFinished += HandleOnHeroSkillUpgradeFinished;
	}

	private void OnDisable() {
		GuiHeroMenu.OnSelectHero -= HandleOnSelectHero;
		GuiHeroMenu.OnSelectHeroSkill -= HandleOnSelectHeroSkill;
		HeroSkill.OnHeroSkillChanged -= HandleOnHeroSkillChanged;
		HeroSkillController.OnSkillUpgrade -= HandleOnSkillUpgrade;
		HeroSkillController.OnHeroSkillUpgradeFinished -= HandleOnHeroSkillUpgradeFinished;
	}

	private void HandleOnHeroSkillUpgradeFinished(int theHeroID, int theSkillID) {
		if (heroID == theHeroID && heroSkill.ID == theSkillID) {
			if (animator != null) {
				animator.SetTrigger("StartFinished");
			}
		}
	}

	/// <summary>
	/// Both steps run by name through Invoke. The "new" highlight starts after 1 second, and
	/// HasSeenUnlock is set after 2 seconds only when an animator exists, so without one the unlock
	/// path is taken again on the next init.
	/// </summary>
	private void StartUnlock() {
		if (animator != null) {
			UnlockRibbon.SetActive(true);
			animator.SetTrigger("StartUnlock");
			Invoke("MarkUnlockAnimationAsSeen", 2f);
		}
		Invoke("StartNewTween", 1f);
	}

	private void MarkUnlockAnimationAsSeen() {
		heroSkill.HasSeenUnlock = true;
	}
	
	/// <summary>
	/// The ribbon appears only for a new, upgradable, unlocked skill, while the tween and "New"
	/// text depend only on IsNew.
	/// </summary>
	private void StartNewTween() {
		if (!heroSkill.IsNew) {
			return;
		}
		
		if (UpgradeNewRibbon != null) {
			UpgradeNewRibbon.SetActive(heroSkill.IsNew && canUpgrade && heroSkill.LockState == LockState.Unlocked);
		}
		
		if (doTweenVisualManager != null) {
			doTweenVisualManager.enabled = true;
			TextNew.enabled = true;
		}
	}

	private void StopNewTween() {
		if (UpgradeNewRibbon != null) {
			UpgradeNewRibbon.SetActive(false);
		}
		
		if (doTweenVisualManager != null) {
			doTweenVisualManager.enabled = false;
			TextNew.enabled = false;
		}
	}

	private void HandleOnSelectHeroSkill(HeroSkill hs) {
		if (heroSkill.ID == hs.ID) {
			imageBackground.enabled = false;
			imageSelectedFrame.enabled = true;
			if (UpgradeNewRibbon != null) {
				UpgradeNewRibbon.SetActive(false);
			}
		} else {
			imageBackground.enabled = true;
			imageSelectedFrame.enabled = false;
		}
	}
	
	/// <summary>
	/// progress goes straight into the image's fill amount, which Unity clamps to the range 0 to 1.
	/// </summary>
	private void HandleOnSkillUpgrade(int hID, int skillID, float progress, TimeSpan left) {
		if (heroSkill.ID == skillID && hID == heroID) {
			if (!UpgradeRibbon.activeSelf) {
				UpgradeRibbon.SetActive(true);
			}
			
			UgradeProgress.fillAmount = progress;
		}
	}
	
	private void HandleOnHeroSkillChanged(HeroSkill skill) {
		if (heroSkill.ID == skill.ID && skill.HeroID == heroID) {
			InitSkillSelector(skill, skill.HeroID);
		}
	}
	
	/// <summary>
	/// Selecting any hero clears this tile's selection highlight, whichever hero it is.
	/// </summary>
	private void HandleOnSelectHero(Hero hero) {
		imageBackground.enabled = true;
		imageSelectedFrame.enabled = false;
	}
}
