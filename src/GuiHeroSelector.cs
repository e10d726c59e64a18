/*
 * Displays one hero tile. InitHero loads the icon, picks the caption, and greys the tile and shows
 * a ribbon when the hero is locked or not owned. SetHeroActive swaps between gold and plain
 * sprites. While enabled, the tile listens to two static events: a hero selection toggles its
 * selected frame, and a value change for its own hero re-runs InitHero. Taps are passed to the
 * nearest parent GuiHeroMenu.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class GuiHeroSelector : MonoBehaviour {

	public Hero Hero;

	[SerializeField]
	public GameObject RibbonLock;
	
	[SerializeField]
	public GameObject RibbonNotOwned;
	
	[SerializeField]
	private Image imageHero;
	
	[SerializeField]
	private Image imageBackground;
	
	[SerializeField]
	private Image imageSelectedFrame;
	
	[SerializeField]
	private Sprite spriteGoldBackground;
	
	[SerializeField]
	private Sprite spriteGoldSelectedFrame;
	
	[SerializeField]
	private Sprite spriteBackground;
	
	[SerializeField]
	private Sprite spriteSelectedFrame;
	
	[SerializeField]
	private Text textHeroUnlockLevel;

	private void OnEnable() {
		GuiHeroMenu.OnSelectHero += HandleOnSelectHero;
		Hero.OnHeroValuesChanged += HandleOnHeroValuesChanged;
	}

	private void OnDisable() {
		GuiHeroMenu.OnSelectHero -= HandleOnSelectHero;
		Hero.OnHeroValuesChanged -= HandleOnHeroValuesChanged;
	}

	public void SetHeroActive(bool isActive) {
		if (isActive) {
			imageBackground.sprite = spriteGoldBackground;
			imageSelectedFrame.sprite = spriteGoldSelectedFrame;
		} else {
			imageBackground.sprite = spriteBackground;
			imageSelectedFrame.sprite = spriteSelectedFrame;
		}
	}

	/// <summary>
	/// The caption reads "Level N" only while the nation's level is below the hero's unlock level
	/// and the hero is still locked. Otherwise it is the first whitespace-separated word of the
	/// localized name.
	/// </summary>
	public void InitHero(Hero newhero) {
		Hero = newhero;
		imageHero.sprite = Resources.Load<Sprite>("HeroIcons/" + newhero.Icon + "_small");

		if (Player.Instance.CurrentNation.Level < newhero.UnlockLevel && Hero.LockState == LockState.Locked) {
			textHeroUnlockLevel.text = "Level " + newhero.UnlockLevel;
		} else {
			textHeroUnlockLevel.text = I2.Loc.ScriptLocalization.Get(newhero.NameKey).Split()[0];
		}
		
		// Colours are reset to white first because the same tile is re-initialised when its hero's
		// lock or ownership changes, and an earlier grey tint would otherwise remain.
		imageBackground.color = new Color(1, 1, 1);
		imageSelectedFrame.color = new Color(1,1,1);
		imageHero.color = new Color(1,1,1);

		if (Hero.LockState == LockState.Locked) {
			RibbonLock.SetActive(true);
			imageBackground.color = new Color(0.5f, 0.5f, 0.5f);
			imageSelectedFrame.color = new Color(0.5f, 0.5f, 0.5f);
			imageHero.color = new Color(0.5f, 0.5f, 0.5f);
		} else {
			RibbonLock.SetActive(false);
			if (Hero.Ownership == Ownership.NotOwned) {
				RibbonNotOwned.SetActive(true);
				imageBackground.color = new Color(0.5f, 0.5f, 0.5f);
				imageSelectedFrame.color = new Color(0.5f, 0.5f, 0.5f);
				imageHero.color = new Color(0.5f, 0.5f, 0.5f);
			} else {
				RibbonNotOwned.SetActive(false);
			}
		}
	}
	
	public void ActionSelectHero() {
		var heroMenu = GetComponentInParent<GuiHeroMenu>();
		if (heroMenu != null) {
			heroMenu.ActionSelectHero(Hero);
		}
	}

	/// <summary>
	/// Only the tile whose hero ID matches shows the selected frame; every other tile hides it.
	/// </summary>
	private void HandleOnSelectHero(Hero h) {
		if (Hero.Id == h.Id) {
			imageSelectedFrame.enabled = true;
		} else {
			imageSelectedFrame.enabled = false;
		}
	}
	
	/// <summary>
	/// The event is static and fires for every hero, so the ID check makes each tile refresh only
	/// for its own hero.
	/// </summary>
	private void HandleOnHeroValuesChanged(Hero h) {
		if (Hero.Id == h.Id) {
			InitHero(h);
		}
	}
}
