/*
 * Fades a vignette in while the camera focuses on the death position and out afterwards, driven by
 * SwarmGroupController's focus event. Enabling the object fades the vignette in immediately. Awake
 * caches the Image and its starting colour. ResetAlpha restores that colour once a fade-out
 * finishes and then hides the image.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ShowDeathVignette : MonoBehaviour {

    private Image vignetteImage;
    private Tweener alphaTween;

    private Color spawnColor;
    private Color tempColor;
    private float fadeTime = 0.75f;

    private void Awake()
    {
        vignetteImage = GetComponent<Image>();
        spawnColor = vignetteImage.color;
    }

    private void OnEnable()
    {
        HandleOnFocusOnDeathPosition(true);
        SwarmGroupController.OnFocusOnDeathPosition += HandleOnFocusOnDeathPosition;
    }

    private void OnDisable()
    {
        SwarmGroupController.OnFocusOnDeathPosition -= HandleOnFocusOnDeathPosition;
    }

    private void HandleOnFocusOnDeathPosition(bool focusOn)
    {
        // Killing the running tween first keeps a fade-in and a fade-out from both writing the
        // colour.
        if (alphaTween != null)
        {
            alphaTween.Kill(false);
        }

        if (focusOn)
        {
            vignetteImage.enabled = true;
            // The getter returns the current image colour, so the tween starts from that
            // value.
            alphaTween = DOTween.ToAlpha(() => { return vignetteImage.color;}, SetAlpha, fadeTime, 1);
        }
        else
        {
            // After the 0.75 s fade to zero, the original colour and its alpha come back and the
            // Image is disabled, ready for the next fade-in.
            alphaTween = DOTween.ToAlpha(() => { return vignetteImage.color; }, SetAlpha, fadeTime, 0).OnComplete(ResetAlpha);
        }
    }

    private void SetAlpha(Color newColor)
    {
        vignetteImage.color = newColor;
    }

    private void ResetAlpha()
    {
        SetAlpha(spawnColor);
        vignetteImage.enabled = false;
    }
}
