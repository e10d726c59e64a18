/*
 * Drives one respawn option button. Init stores the parent panel, index, currency and value, which
 * ActionOnItemClick later sends back to the parent unchanged. Init also sets the lock overlay and
 * interactability from isEnabled and the highlight from isActive. It shows either the price with a
 * currency icon or, for RewardType.None, a localized unlock text that treats the value as a level.
 * SelectItem redoes only the highlight when the parent changes the selection.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class GuiGameRespawnItem : MonoBehaviour {

  [SerializeField]
  private Button button;

  [SerializeField]
  private Image backgroundImage;

  [SerializeField]
  private Sprite backgroundActiveSprite;

  [SerializeField]
  private Sprite backgroundInActiveSprite;

  [SerializeField]
  private Image currencyImage;

  [SerializeField]
  private Text currencyText;

  [SerializeField]
  private Text lockedText;

  [SerializeField]
  private Sprite rubySprite;

  [SerializeField]
  private Sprite goldSprite;

  [SerializeField]
  private Sprite legionSprite;

  [SerializeField]
  private GameObject goLocked;

  [SerializeField]
  private Image[] imagesToColor;

  private GuiGameRespawn parentPanel;

  private int currentIndex;

  private RewardType currentCurrencyType;

  private int currentCurrencyValue;

  public void ActionOnItemClick () {
    this.parentPanel.ActionOnItemClick(this.currentIndex, this.currentCurrencyType, this.currentCurrencyValue);
  }

  public void Init(GuiGameRespawn parent, int index, bool isEnabled, bool isActive, RewardType currencyType, int currencyValue)
  {
    this.parentPanel = parent;
    this.currentIndex = index;
    this.currentCurrencyType = currencyType;
    this.currentCurrencyValue = currencyValue;
    this.button.interactable = isEnabled;
    // goLocked is shown exactly when the button cannot be pressed.
    this.goLocked.SetActive(!isEnabled);
    this.backgroundImage.enabled = isActive;
	// Highlighted items tint their images white; others get a mid-grey tint, both fully opaque.
	if (isActive) {
		foreach (Image image in imagesToColor) {
			image.color = new Color(1,1,1,1);
		}
	} else {
		foreach (Image image in imagesToColor) {
			image.color = new Color(0.5f,0.5f,0.5f,1);
		}

	}
	// Resets visibility to the price layout before the switch, because the same item is set up
	// again each time the parent panel is enabled and may change from locked to priced.
	currencyText.text = currencyValue.ToString();
	currencyText.enabled = true;
	currencyImage.enabled = true;
	lockedText.enabled = false;

    switch (currencyType)
    {
      case RewardType.None:
        this.lockedText.enabled = true;
        this.currencyImage.enabled = false;
        this.currencyText.enabled = false;
        // Replaces the "[lv]" placeholder in the localized string with the level; a value of 5
        // becomes "5".
        this.lockedText.text = ScriptLocalization.Get("Legion.UnlockLevel").Replace("[lv]", currencyValue.ToString("D"));
        break;

      case RewardType.Legion:
        this.currencyImage.sprite = legionSprite;
        break;

      case RewardType.Gold:
        this.currencyImage.sprite = this.goldSprite;
        break;

      default:
        this.currencyImage.sprite = this.rubySprite;
        break;
    }
  }

  /// <summary>
  /// Toggles the background and tint exactly as Init does for isActive, without touching price,
  /// lock or interactability.
  /// </summary>
  public void SelectItem(bool isSelected)
  {
    backgroundImage.enabled = isSelected;

	if (isSelected) {
		foreach (Image image in imagesToColor) {
			image.color = new Color(1,1,1,1);
		}
	} else {
		foreach (Image image in imagesToColor) {
			image.color = new Color(0.5f,0.5f,0.5f,1);
		}

	}
  }
}
