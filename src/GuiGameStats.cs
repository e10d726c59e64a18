/*
 * Fills five stat texts with the game controller's kill, death, buff, camp and treasure counts as
 * plain integers each time the panel is enabled; without a controller the texts keep their
 * previous values.
 */
using UnityEngine;
using UnityEngine.UI;

public class GuiGameStats : MonoBehaviour
{
	[SerializeField] private Text TextKills;
	[SerializeField] private Text TextDeaths;
	[SerializeField] private Text TextBuffs;
	[SerializeField] private Text TextCamps;
	[SerializeField] private Text TextTreasure;

	private void OnEnable()
	{
		if (GameController.Instance == null) {
			return;
		}

		TextKills.text = GameController.Instance.Kills.ToString("D");
		TextDeaths.text = GameController.Instance.Deaths.ToString("D");
		TextBuffs.text = GameController.Instance.ConqueredBuffs.ToString("D");
		TextCamps.text = GameController.Instance.ConqueredCamps.ToString("D");
		TextTreasure.text = GameController.Instance.ConqueredTreasures.ToString("D");
	}
}
