/*
 * Shows one legion-size choice in the lobby, locked either by nation level or by the legion count
 * LegionController reports, and highlights whichever item is selected. Selection is shared through
 * the static OnLegionSelected event. Every enabled item subscribes, so a click broadcasts the
 * chosen size and each item lights its background only when that size matches its own.
 */
using System;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class UILobbySpawnItem : MonoBehaviour
{
	[SerializeField]
	private Image imageBg, imageLegionIcon;
	[SerializeField]
	private GameObject goLock;
	[SerializeField]
	private Text textTitle;

	[SerializeField]
	private Text textRibbon;
	[SerializeField]
	private GameObject goLockRibbon, goPriceRibbon;
	[SerializeField]
	private Button buttonLegion;
	[SerializeField]
	private Image[] imagesToColor;

	private int legions;
	private bool isPreSelected;

	public static event LegionSelectedHandler OnLegionSelected;

	public delegate void LegionSelectedHandler(int legionsize);

	/// <summary>
	/// Editor context-menu helper that fills imagesToColor with every Image on this object and its
	/// children.
	/// </summary>
	[ContextMenu("Load all Images")]
	private void GetImages()
	{
		imagesToColor = gameObject.GetComponentsInChildren<Image>();
	}

	private void OnEnable()
	{
		OnLegionSelected += HandleOnLegionSelected;
		buttonLegion.onClick.AddListener(OnLegionButtonClicked);
	}

	private void OnDisable()
	{
		OnLegionSelected -= HandleOnLegionSelected;
		buttonLegion.onClick.RemoveListener(OnLegionButtonClicked);
	}

	public void ActionSelectedItem()
	{
		OnLegionButtonClicked();
	}

	public void InitSpawnItem(int legion, bool preSelected)
	{
		legions = legion;
		isPreSelected = preSelected;
		// The level lock is checked first; only items that pass it are tested against
		// LegionController.Instance.Legions.
		if (!LegionController.Instance.HasRequiredNationLevelForLegions(legions))
		{
			SetLegionButtonUnavailableCauseLevel(LegionController.Instance.GetRequiredLevelForLegions(legions), goLockRibbon, goPriceRibbon,
				textRibbon, buttonLegion);
		}
		else
		{
			SetLegionButtonAvailable(legions, goLockRibbon, goPriceRibbon, textRibbon, buttonLegion);
		}

		imageBg.gameObject.SetActive(preSelected);
		// A preselected item selects itself at once; isPreSelected is true during that call, which
		// keeps it out of analytics, and is cleared afterwards so later clicks are logged.
		if (preSelected)
		{
			imageLegionIcon.color = new Color32(255, 255, 255, 255);
			OnLegionButtonClicked();
		}
		else
		{
			// 144/255 dims the icon to about 56 % brightness for unselected items.
			imageLegionIcon.color = new Color32(144, 144, 144, 255);
		}
	    isPreSelected = false;
	}

	private void SetLegionButtonUnavailableCauseLevel(int minLevel, GameObject lockRibbon, GameObject priceRibbon, Text ribbonText, Button button)
	{
		button.interactable = false;
		goLock.SetActive(true);
		lockRibbon.SetActive(true);
		priceRibbon.SetActive(false);
		foreach (var imageColor in imagesToColor)
		{
			imageColor.color = new Color(0.5f,0.5f,0.5f,1.0f);
		}
		// The localised text has its [lv] placeholder replaced by the required level, e.g. level 5
		// gives "5".
		ribbonText.text = ScriptLocalization.Get("Legion.UnlockLevel").Replace("[lv]", minLevel.ToString("D"));
		ribbonText.color = Color.white;
	}

	private void SetLegionButtonAvailable(int legion, GameObject lockRibbon, GameObject priceRibbon, Text ribbonText, Button button)
	{
		goLock.SetActive(false);
		foreach (var imageColor in imagesToColor)
		{
			imageColor.color = new Color(1, 1, 1, 1f);
		}
		// Sizes up to the available legion count are selectable; larger ones show the red
		// Unavailable ribbon and a disabled button.
		if (legion <= LegionController.Instance.Legions)
		{
			lockRibbon.SetActive(false);
			priceRibbon.SetActive(true);
			button.interactable = true;
		}
		else
		{
			button.interactable = false;
			ribbonText.text = ScriptLocalization.Get("Legion.Unavailable");
			ribbonText.color = Color.red;
			lockRibbon.SetActive(true);
			priceRibbon.SetActive(false);
		}
	}

	private void HandleOnLegionSelected(int legionSize)
	{
		bool selected = legions == legionSize;
		imageBg.gameObject.SetActive(selected);
		if (selected)
		{
			imageLegionIcon.color = new Color32(255, 255, 255, 255);
		}
		else
		{
			imageLegionIcon.color = new Color32(144, 144, 144, 255);
		}
	}

	private void OnLegionButtonClicked()
	{
		if (OnLegionSelected != null)
		{
			OnLegionSelected(legions);
		}
		// The direct call also updates this item when it is not subscribed to the event, such as
		// while it is disabled.
		HandleOnLegionSelected(legions);

		if (!isPreSelected)
		{
			AnalyticsController.Instance.LogEvent("LobbyAction", "Action", "LegionButton_" + legions, true);
		}
	}
}
