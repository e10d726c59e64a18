/*
 * Runs a defeat panel where the player picks one of three legion options, and each option sets a
 * price and currency for continuing the battle. OnEnable preselects option one. Each
 * Action…Selected method stores the amount and currency type, writes the price and currency icon
 * onto the continue button, and swaps sprites so only the picked legion button looks selected.
 * ActionLeaveBattle and ActionContinueBattle have empty bodies, so the stored price is not spent
 * in this class.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class GuiGameDefeatedPanel : MonoBehaviour {

	[SerializeField]
	private Sprite IconRuby;

	[SerializeField]
	private Sprite IconGold;

	[SerializeField]
	private Sprite IconButtonNormal;

	[SerializeField]
	private Sprite IconButtonSelected;

	[SerializeField]
	private GameObject[] LegionButtons;

	[SerializeField]
	private Text payGoldAmountLegionOneText;

	[SerializeField]
	private Text payRubbyAmountLegionTwoText;

	[SerializeField]
	private Text payRubbyAmountLegionThreeText;

	[SerializeField]
	private Text payAmountContinueButtonText;

	[SerializeField]
	private Image payCurrencyContinueButtonImage;

	int currencyAmountToContinue;
	string currencyType;
		
	private void OnEnable()
	{
		ActionLegionOneSelected();
	}

	public void ActionLegionOneSelected(){
		currencyAmountToContinue = 200;
		currencyType = "Gold";
		payAmountContinueButtonText.text = currencyAmountToContinue.ToString();
		payCurrencyContinueButtonImage.sprite = IconGold;
		SetButtonHighlighted(0);
	}
		
	public void ActionLegionTwoSelected(){
		currencyAmountToContinue = 4;
		currencyType = "Ruby";
		payAmountContinueButtonText.text = currencyAmountToContinue.ToString();
		payCurrencyContinueButtonImage.sprite = IconRuby;
		SetButtonHighlighted(1);
	}

	public void ActionLegionThreeSelected(){
		currencyAmountToContinue = 12;
		currencyType = "Ruby";
		payAmountContinueButtonText.text = currencyAmountToContinue.ToString();
		payCurrencyContinueButtonImage.sprite = IconRuby;
		SetButtonHighlighted(2);
	}

	/// <summary>
	/// Marks one button by array position: index 1 gives the second button IconButtonSelected and
	/// every other button IconButtonNormal, while an index outside the array leaves all of them
	/// normal. Each entry in LegionButtons must carry an Image component, or GetComponent returns
	/// null and the sprite write throws.
	/// </summary>
	private void SetButtonHighlighted (int buttonIndex) {
		for (int i = 0; i < LegionButtons.Length; i++) {
			if (i == buttonIndex) {
				LegionButtons[i].GetComponent<Image>().sprite = IconButtonSelected;
			}
			else {
				LegionButtons[i].GetComponent<Image>().sprite = IconButtonNormal;
			}
		}
	}

	public void ActionLeaveBattle(){
	}

	public void ActionContinueBattle(){
	}
}
