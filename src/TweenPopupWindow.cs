/*
 * Grows a popup from its current scale to full size each time it is enabled. On request it shrinks
 * the popup to a flat 0.05 scale over the same 0.4 s and then deactivates it, destroying it one
 * second later when removal was asked for.
 */
using UnityEngine;
using System.Collections;

public class TweenPopupWindow : MonoBehaviour
{
	private bool removeActive = false;

	private Vector3 invisibleScale = new Vector3(0.05f,0.05f,1);
	private Vector3 normalScale = Vector3.one;
	private float timeForTweening = 0.4f;

	public bool HideFrogWhileFadeOutBackground = true;

	void OnEnable()
	{
		// Runs on every activation, so re-enabling a shrunken popup replays the grow tween from
		// that small scale.
		ScaleDialogToNormalScale();
	}

	void OnDisable()
	{

	}

	void ScaleDialogToNormalScale()
	{
		iTween.ScaleTo(gameObject, iTween.Hash(
			"scale", normalScale,
			"isLocal", true,
			"easetype", iTween.EaseType.easeOutBack,
			"looptype", iTween.LoopType.none,
			"time", timeForTweening));
	}

	public void ScaleDialogNoInvisibleScale()
	{
		iTween.ScaleTo(gameObject, iTween.Hash(
			"scale", invisibleScale,
			"isLocal", true,
			"easetype", iTween.EaseType.easeInBack,
			"looptype", iTween.LoopType.none,
			"time", timeForTweening));

		StartCoroutine(DeactivateDialog());
	}

	public void ScaleDialogToInvisibleAndRemove()
	{
		removeActive = true;
		ScaleDialogNoInvisibleScale();
	}

	IEnumerator DeactivateDialog()
	{
		yield return new WaitForSeconds(timeForTweening);

		if (removeActive)
			Invoke("DestroyPanel", 1);

		gameObject.SetActive(false);
	}

	void DestroyPanel()
	{
		DestroyObject(gameObject);
	}
}
