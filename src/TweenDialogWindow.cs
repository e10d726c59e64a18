/*
 * Slides a dialog panel from its starting local position to local y = 0, then grows its buttons to
 * their scene scales and starts TweenBuyButton tweens on them. An optional sub panel with sub
 * buttons follows one tween time later. Awake records every starting position and scale, and all
 * later show, hide and reset steps tween or snap back to those records. Hiding reverses the move,
 * then on timers returns the sub panel, shrinks buttons, resets buy buttons and deactivates the
 * object. When the hide was started through HideAndRemoveDialogWindow, the object is destroyed
 * afterwards.
 */
using UnityEngine;
using System.Collections;

public class TweenDialogWindow : MonoBehaviour
{

	private Vector3 panelSpawnPosition;
	private Vector3 panelTargetPosition;
	/// <summary>
	/// Duration in seconds of every move and scale tween here; the Invoke delays are derived from
	/// it, so changing it shifts the whole show and hide sequence (0.35 s steps, 0.7 s to
	/// deactivation).
	/// </summary>
	private float timeForTweening = 0.35f;

	public Transform[] Buttons;

	private Vector3[] buttonSpawnPositions;
	private Vector3[] buttonSpawnScales;

	public bool SubPanelIsAdded;
	public Transform SubPanel;
	public float SubPanelOffset;

	private Vector3 subPanelSpawnPosition;
	private Vector3 subPanelTargetPosition;
	
	public Transform[] SubButtons;

	private Vector3[] subButtonSpawnPositions;
	private Vector3[] subButtonSpawnScales;

	/// <summary>
	/// Near-zero scale used to hide buttons while they stay active, so a later ScaleTo can grow
	/// them back to their recorded scale.
	/// </summary>
	private Vector3 buttonInvisibleScale;

	public bool showFrog;

	private GameObject levelUpEffect;

	void Awake()
	{
		// Awake must run before any show or hide call, since every target below is derived from
		// this starting position.
		panelSpawnPosition = transform.localPosition;
		// The shown position keeps the starting x and z and changes only y, to 0.
		panelTargetPosition = new Vector3(panelSpawnPosition.x , 0, panelSpawnPosition.z);

		buttonSpawnPositions = new Vector3[Buttons.Length];
		buttonSpawnScales = new Vector3[Buttons.Length];
		subButtonSpawnPositions = new Vector3[SubButtons.Length];
		subButtonSpawnScales = new Vector3[SubButtons.Length];

		for (int i = 0; i < Buttons.Length; ++i)
		{
			buttonSpawnPositions[i] = Buttons[i].localPosition;
			buttonSpawnScales[i] = Buttons[i].localScale;
		}

		if (SubPanelIsAdded)
		{
			subPanelSpawnPosition = SubPanel.localPosition;
			// The sub panel rests SubPanelOffset below the shown panel; e.g. panel target (0, 0,
			// 5) and offset 300 give (0, -300, 5) before the z override below.
			subPanelTargetPosition = panelTargetPosition - new Vector3(0, SubPanelOffset , 0);

			// The z of the sub panel target is picked from the object's name: 2 for names
			// containing "Minigame", -1 for "Rubies", otherwise 0.
			if (name.Contains("Minigame"))
				subPanelTargetPosition = new Vector3(subPanelTargetPosition.x, subPanelTargetPosition.y, 2);
			else if (name.Contains("Rubies"))
				subPanelTargetPosition = new Vector3(subPanelTargetPosition.x, subPanelTargetPosition.y, -1);
			else
				subPanelTargetPosition = new Vector3(subPanelTargetPosition.x, subPanelTargetPosition.y, 0);

			subButtonSpawnPositions = new Vector3[SubButtons.Length];
			subButtonSpawnScales = new Vector3[SubButtons.Length];

			for (int i = 0; i < SubButtons.Length; ++i)
			{
				subButtonSpawnPositions[i] = SubButtons[i].localPosition;
				subButtonSpawnScales[i] = SubButtons[i].localScale;
			}
		}

		buttonInvisibleScale = (Vector3.one * 0.0005f);
	}

	void OnEnable()
	{

	}

	void OnDisable()
	{

	}

	public void ShowDialogWindow()
	{
		// Cancels tweens still running on the panel, such as an unfinished hide move, so the show
		// move is the only one driving its position.
		iTween.Stop(gameObject);

		// When the move ends, iTween calls ShowDialogWindowButtons on this object by name, so that
		// method name must stay in step with the string.
		iTween.MoveTo(gameObject, iTween.Hash(
			"position", panelTargetPosition,
			"isLocal", true,
			"easetype", iTween.EaseType.easeOutBack,
			"looptype", iTween.LoopType.none,
			"time", timeForTweening,
			"onComplete", "ShowDialogWindowButtons" ,
			"onCompleteTarget", gameObject));

		if (SubPanelIsAdded)
		{
			// Delayed by one tween time so the sub panel starts moving when the main panel has
			// arrived.
			Invoke("ShowSubDialogWindow", timeForTweening);
		}
	}

	void ShowDialogWindowButtons()
	{
		for (int i = 0; i < Buttons.Length; ++i)
		{
			// Only the first button carries the completion callback; all buttons start together
			// with the same duration, so ActivateButtonAnimation runs once, when they finish.
			if (i == 0)
			{
				iTween.ScaleTo(Buttons[i].gameObject, iTween.Hash(
					"scale", buttonSpawnScales[i],
					"easetype", iTween.EaseType.easeOutBack,
					"looptype", iTween.LoopType.none,
					"time", timeForTweening,
					"onComplete", "ActivateButtonAnimation" ,
					"onCompleteTarget", gameObject));
			}
			else
			{
				iTween.ScaleTo(Buttons[i].gameObject, iTween.Hash(
					"scale", buttonSpawnScales[i],
					"easetype", iTween.EaseType.easeOutBack,
					"looptype", iTween.LoopType.none,
					"time", timeForTweening));
			}
		}
	}

	void ActivateButtonAnimation()
	{
		// Starts the buy-button tween on each button that has a TweenBuyButton component; other
		// buttons are left as they are.
		for (int i = 0; i < Buttons.Length; ++i)
		{
			if (Buttons[i].GetComponent<TweenBuyButton>())
				Buttons[i].GetComponent<TweenBuyButton>().StartBuyButtonTween();
		}
	}

	void ShowSubDialogWindow()
	{
		iTween.Stop(SubPanel.gameObject);

		iTween.MoveTo(SubPanel.gameObject, iTween.Hash(
			"position", subPanelTargetPosition,
			"isLocal", true,
			"easetype", iTween.EaseType.easeOutBack,
			"looptype", iTween.LoopType.none,
			"time", timeForTweening,
			"onComplete", "ShowSubDialogWindowButtons" ,
			"onCompleteTarget", gameObject));
	}

	void ShowSubDialogWindowButtons()
	{
		// Same pattern as the main buttons: the first sub button's completion starts
		// ActivateSubButtonAnimation once for all of them.
		for (int i = 0; i < SubButtons.Length; ++i)
		{
			if (i == 0)
			{
				iTween.ScaleTo(SubButtons[i].gameObject, iTween.Hash(
					"scale", subButtonSpawnScales[i],
					"easetype", iTween.EaseType.easeOutBack,
					"looptype", iTween.LoopType.none,
					"time", timeForTweening,
					"onComplete", "ActivateSubButtonAnimation" ,
					"onCompleteTarget", gameObject));
			}
			else
			{
				iTween.ScaleTo(SubButtons[i].gameObject, iTween.Hash(
					"scale", subButtonSpawnScales[i],
					"easetype", iTween.EaseType.easeOutBack,
					"looptype", iTween.LoopType.none,
					"time", timeForTweening));
			}
		}
	}

	void ActivateSubButtonAnimation()
	{
		for (int i = 0; i < SubButtons.Length; ++i)
		{
			if (SubButtons[i].GetComponent<TweenBuyButton>())
				SubButtons[i].GetComponent<TweenBuyButton>().StartBuyButtonTween();
		}
	}

	/// <summary>
	/// Set only by HideAndRemoveDialogWindow and never cleared here, so once removal is requested
	/// the object is destroyed after it deactivates.
	/// </summary>
	private bool removeActive = false;

	public void HideAndRemoveDialogWindow(bool showGUI = true, bool moveToBottom = false, bool fromTaskToGoButton = false, bool isAnimated = true)
	{
		removeActive = true;
		HideDialogWindow(showGUI, moveToBottom, fromTaskToGoButton, isAnimated);
	}

	/// <summary>
	/// moveToBottom sends the panel 2000 units below its starting position instead of back to it,
	/// and isAnimated false snaps it there at once. showGUI and fromTaskToGoButton only choose
	/// which deactivation method runs later.
	/// </summary>
	public void HideDialogWindow(bool showGUI = true, bool moveToBottom = false, bool fromTaskToGoButton = false, bool isAnimated = true)
	{
		if(isAnimated)
		{
			if(!moveToBottom)
			{
				iTween.MoveTo(gameObject, iTween.Hash(
					"position", panelSpawnPosition,
					"isLocal", true,
					"easetype", iTween.EaseType.easeInBack,
					"looptype", iTween.LoopType.none,
					"time", timeForTweening));
			}
			else
			{
				iTween.MoveTo(gameObject, iTween.Hash(
					"position", panelSpawnPosition - new Vector3(0,2000,0),
					"isLocal", true,
					"easetype", iTween.EaseType.easeInBack,
					"looptype", iTween.LoopType.none,
					"time", timeForTweening));
			}
		}
		else
		{
			if(!moveToBottom)
			{
				gameObject.transform.localPosition = panelSpawnPosition;
			}
			else
			{
				gameObject.transform.localPosition = panelSpawnPosition - new Vector3(0,2000,0);
			}
		}

		//tween sub buttons
		if (SubPanelIsAdded)
		{
			Invoke("HideSubDialogWindow", timeForTweening);
		}

		Invoke("HideDialogWindowButtons", timeForTweening);

		if (fromTaskToGoButton)
		{
			// fromTaskToGoButton takes precedence over showGUI; with 0.35 s tweens the chosen
			// deactivation step runs 0.7 s after the call, after the panel has finished moving
			// away.
			Invoke("DeactivatePanelAndResetGuiWithoutAnimation", timeForTweening*2);
		}
		else if (showGUI)
		{
			Invoke("DeactivatePanelAndResetGUI", timeForTweening*2);
		}
		else
		{
			Invoke("DeactivatePanel", timeForTweening*2);
		}
	}

	void HideSubDialogWindow()
	{
		// Snaps back without a tween; this runs one tween time after the hide started, when the
		// main panel's move has finished.
		SubPanel.transform.localPosition = subPanelSpawnPosition;

		if (SubButtons.Length > 0)
		{
			for (int i = 0; i < SubButtons.Length; ++i)
			{
				SubButtons[i].transform.localScale = buttonInvisibleScale;
			}
		}
	}
	
	void HideDialogWindowButtons()
	{
		// Main buttons are shrunk only when both Buttons and SubButtons are non-empty.
		if (Buttons.Length > 0 && SubButtons.Length > 0)
		{
			for (int i = 0; i < Buttons.Length; ++i)
			{
				Buttons[i].transform.localScale = buttonInvisibleScale;
			}
		}
	}

	void DeactivatePanelAndResetGuiWithoutAnimation()
	{
		if (SubPanelIsAdded)
		{
			ResetBuyButtons(SubButtons);
		}

		// Sub buttons are reset before main buttons; each reset stops the buy tween and restores
		// its scale through TweenBuyButton.
		ResetBuyButtons(Buttons);
		StartCoroutine(DeactivateDialogWindow());
	}

	void DeactivatePanelAndResetGUI()
	{
		if (SubPanelIsAdded)
		{
			ResetBuyButtons(SubButtons);
		}

		ResetBuyButtons(Buttons);
		StartCoroutine(DeactivateDialogWindow());
	}

	void DeactivatePanel()
	{
		if (SubPanelIsAdded)
		{
			ResetBuyButtons(SubButtons);
		}
		ResetBuyButtons(Buttons);

		// Panels are parked at a fixed local y by name, overriding the position the hide aimed
		// for: 800 for "QuestStart", 1000 for "FreeCredits".
		if (name.Contains("QuestStart"))
		{
			transform.localPosition = new Vector3(transform.localPosition.x, 800, transform.localPosition.z);
		}
		else if (name.Contains("FreeCredits"))
		{
			transform.localPosition = new Vector3(transform.localPosition.x, 1000, transform.localPosition.z);
		}

		// showFrog stays set only for panels whose name contains "QuestEnd" or "Minigame".
		if (!(name.Contains("QuestEnd")) && !(name.Contains("Minigame")))
		{
			showFrog = false;
		}

		StartCoroutine(DeactivateDialogWindow());
	}

	IEnumerator DeactivateDialogWindow()
	{
		// After a short pause, destruction is scheduled 1.5 s ahead when removal was requested,
		// and only then is the object deactivated.
		yield return new WaitForSeconds(0.15f);

		if (removeActive)
			Invoke("DestroyPanel", 1.5f);

		gameObject.SetActive(false);
	}

	void DestroyPanel()
	{
		Destroy(gameObject);
	}

	void ResetBuyButtons(Transform[] transforms)
	{
		for (int i = 0; i < transforms.Length; ++i)
		{
			TweenBuyButton tween = transforms[i].GetComponent<TweenBuyButton>();

			if (tween)
			{
				tween.StopBuyButtonTween();
				tween.ResetBuyButtonScale();
			}
		}
	}

	/// <summary>
	/// Puts the panel and all buttons back at their Awake positions and hides the buttons at
	/// near-zero scale, so ShowDialogWindow can grow them again.
	/// </summary>
	void ResetTransforms()
	{
		transform.localPosition = panelSpawnPosition;
		for (int i = 0; i < Buttons.Length; ++i)
		{
			Buttons[i].localPosition = buttonSpawnPositions[i];
			Buttons[i].localScale = buttonInvisibleScale;
		}

		if (SubPanelIsAdded)
		{
			SubPanel.localPosition = subPanelSpawnPosition;
			for (int i = 0; i < SubButtons.Length; ++i)
			{
				SubButtons[i].localPosition = subButtonSpawnPositions[i];
				SubButtons[i].localScale = buttonInvisibleScale;
			}
		}
	}
}
