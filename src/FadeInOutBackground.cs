/*
 * Fades the background image's alpha to 0.4 over one second when enabled, and back to zero when
 * disabled.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class FadeInOutBackground : MonoBehaviour 
{

	[SerializeField]
	private Image background;

	private void OnEnable()
	{
		DOTween.ToAlpha(() => background.color, x => background.color = x, 0.4f, 1f);
	}

	private void OnDisable()
	{
		DOTween.ToAlpha(() => background.color, x => background.color = x, 0f, 1f);
	}
}
