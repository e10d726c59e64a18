/*
 * Runs the respawn screen shown after a defeat. OnEnable sets up each GuiGameRespawnItem by its
 * index as a free first option, an owned-legion option, a ruby purchase or a level-locked slot,
 * then selects the first item. Item clicks come back through ActionOnItemClick, which records the
 * chosen index, currency and cost, highlights that item, and sets the continue button's icon,
 * value, transparency and interactability by whether the player can pay. Continue deducts the
 * recorded cost, hands the selected legion count to LegionController and asks GUIController to
 * respawn; exit marks the game canceled and opens the result panel.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class GuiGameRespawn : MonoBehaviour {

  [SerializeField]
  private GuiGameRespawnItem[] guiGameRespawnItems;

  [SerializeField]
  private Button continueButton;

  [SerializeField]
  private Text continueText;

  [SerializeField]
  private Image continueCurrencyImage;

  [SerializeField]
  private Text continueValueText;

  [SerializeField]
  private Sprite rubySprite;

  [SerializeField]
  private Sprite goldSprite;

  [SerializeField]
  private Sprite legionSprite;

  private RewardType continueCurrencyType;

  private int continueCurrencyValues;

  private int selectedLegions;

  private void OnEnable() {
		for (int i = 0; i < guiGameRespawnItems.Length; i++)
		{
			// Item i offers a respawn with i + 1 legions, so the level gate, legion count and ruby
			// price all use i + 1; for example, index 2 checks the level needed for 3 legions.
			if (LegionController.Instance.HasRequiredNationLevelForLegions(i + 1))
			{
				switch (i)
				{
				// The first item is always enabled and highlighted and costs nothing: type Legion
				// with value 0.
				case 0:
					guiGameRespawnItems[i].Init(this, i, true, true, RewardType.Legion, 0);
					break;
				case 1:
					// If the player owns at least i + 1 legions, the item spends i + 1 legions.
					// Otherwise it is priced in rubies from GetRubiesForLegion and is enabled only
					// when HasEnoughRubies(i + 1) returns true. The default branch below repeats
					// this logic for every index from 2 up.
					if (LegionController.Instance.Legions >= i + 1)
                    {
                        guiGameRespawnItems[i].Init(this, i, true, false, RewardType.Legion, i + 1);
                    }
                    else
                    {
                        guiGameRespawnItems[i].Init(this, i, Player.Instance.HasEnoughRubies(i + 1), false, RewardType.Rubies, LegionController.Instance.GetRubiesForLegion(i + 1));
                    }
                    break;
				default:
					if (LegionController.Instance.Legions >= i + 1)
					{
						guiGameRespawnItems[i].Init(this, i, true, false, RewardType.Legion, i + 1);
					}
					else
					{
						guiGameRespawnItems[i].Init(this, i, Player.Instance.HasEnoughRubies(i + 1), false, RewardType.Rubies, LegionController.Instance.GetRubiesForLegion(i + 1));
					}
					break;
				}
			}
			else
			{
				Debug.Log("not required level for respawn with legion");
				// For a locked slot, the value passed is the required level rather than a price;
				// the item shows it in its unlock text, and RewardType.None tells it to hide the
				// currency.
				guiGameRespawnItems[i].Init(this, i, false, false, RewardType.None, LegionController.Instance.GetRequiredLevelForLegions(i + 1));
			}
		}
		// Selects the first item every time the panel opens. With type Legion and value 0,
		// SetContinueButtonValues tests Legions >= 0 to decide whether continue is clickable.
		ActionOnItemClick(0, RewardType.Legion, 0);
	}
			
  public void ActionOnExitClick () {
		GameController.Instance.GameCanceled = true;
		GUIController.Instance.ShowResultPanel();


		AnalyticsController.Instance.LogEvent("CancelBattleAction");

  }

  /// <summary>
  /// Spends whatever the last ActionOnItemClick recorded. Legion removes that many legions, Gold
  /// removes nation gold, and every other type, None included, removes rubies. The preselected free
  /// item calls RemoveLegion(0).
  /// </summary>
  public void ActionOnContinueClick () {
    switch (this.continueCurrencyType)
    {
      case RewardType.Gold:
        Player.Instance.CurrentNation.RemoveGold(this.continueCurrencyValues);
        break;
      case RewardType.Legion:
        LegionController.Instance.RemoveLegion(this.continueCurrencyValues);
        break;
      default:
        Player.Instance.RemoveRubies(this.continueCurrencyValues);
        break;
    }

    GameController.Instance.GameCanceled = false;
    // selectedLegions is the clicked index plus one, so item 0 preselects 1 legion.
    LegionController.Instance.SetPreSelectedLegions(this.selectedLegions);

    GUIController.Instance.ActionRespawn();
  }

	/// <summary>
	/// Stores the type and value only after the continue button has been updated from the same
	/// arguments, so the button always shows what ActionOnItemClick will spend.
	/// </summary>
	public void ActionOnItemClick (int index, RewardType currencyType, int currencyValue) {
		selectedLegions = index + 1;
		UpdateItems(index);
		SetContinueButtonValues(currencyType, currencyValue);
		continueCurrencyType = currencyType;
		continueCurrencyValues = currencyValue;
		// The label joins the legion count, the value and the enum name; for example, index 1
		// costing 4 rubies gives "LegionButton_2_4Rubies".
		AnalyticsController.Instance.LogEvent("GameRespawnAction", "Action", "LegionButton_" + selectedLegions + "_" + currencyValue + currencyType, true);
	}
		
	private void UpdateItems (int indexToActivate) {
		for (int i = 0; i < guiGameRespawnItems.Length; i++) {
			guiGameRespawnItems[i].SelectItem(i == indexToActivate);
		}
	}

	/// <summary>
	/// Chooses the icon and the affordability test from the currency type; any type other than
	/// Legion or Gold is treated as rubies.
	/// </summary>
	private void SetContinueButtonValues (RewardType currencyType, int currencyValue) {
		bool hasEnoughSelectedCurrency = false;
		switch (currencyType) {
		case RewardType.Legion:
			continueCurrencyImage.sprite = legionSprite;
			hasEnoughSelectedCurrency = LegionController.Instance.Legions >= currencyValue;
			break;
		case RewardType.Gold:
			continueCurrencyImage.sprite = goldSprite;
			hasEnoughSelectedCurrency = Player.Instance.CurrentNation.HasEnoughGold(currencyValue);
			break;
		default:
			continueCurrencyImage.sprite = rubySprite;
			hasEnoughSelectedCurrency = Player.Instance.HasEnoughRubies(currencyValue);
			break;
		}

		continueValueText.text = currencyValue.ToString();

		// An unaffordable cost dims the label, icon and value to half alpha; otherwise all three
		// are restored to full alpha, because the same widgets are reused across clicks.
		if (!hasEnoughSelectedCurrency) {
			var color = continueText.color;
			color.a = 0.5f;
			continueText.color = color;

			color = continueCurrencyImage.color;
			color.a = 0.5f;
			continueCurrencyImage.color = color;
			color = continueValueText.color;
			color.a = 0.5f;
			continueValueText.color = color;
		} else {
			var color = continueText.color;
			color.a = 1f;
			continueText.color = color;

			color = continueCurrencyImage.color;
			color.a = 1f;
			continueCurrencyImage.color = color;

			color = continueValueText.color;
			color.a = 1f;
			continueValueText.color = color;
		}

		continueButton.interactable = hasEnoughSelectedCurrency;
	}
}
