/*
 * Fades a BlurOptimized image effect on this object in and out when the GUI asks for blur, and
 * turns it off on restart. Tweens drive a 0–1 value that SetBlur doubles into the effect's blur
 * size. A new request first kills any running tween, and fading out disables the effect when the
 * tween finishes, or at once if the request is instant.
 */
using DG.Tweening;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class BlurController : MonoBehaviour
{
    BlurOptimized blurEffect;
    private Tweener blurTween;
    private float blurTempSize;

    void Awake()
    {
        // Must exist on the same object; every handler uses it without a null check.
        blurEffect = gameObject.GetComponent<BlurOptimized>();
    }

    void OnEnable()
    {
        GUIController.OnActivateBlur += HandleOnActivateBlur;
        GameController.OnRestart += HandleOnRestart;
    }

    void OnDisable()
    {
        GUIController.OnActivateBlur -= HandleOnActivateBlur;
        GameController.OnRestart -= HandleOnRestart;
    }

    private void HandleOnActivateBlur(bool activateBlur, bool instant)
    {
        if (blurTween != null)
        {
            blurTween.Kill();
        }

        // Every request first applies full blur, before deciding whether to fade in or out.
        SetBlur(1.0f);

        if (activateBlur)
        {
            blurEffect.enabled = true;
            // Tweens from the value held in blurTempSize up to 1 over one second, so the blur size
            // ends at 2.
            blurTween = DOTween.To(() => blurTempSize, SetBlur, 1.0f, 1.0f);
        }
        else if (blurEffect.enabled)
        {
            if (instant)
            {
                DisableBlurEffect();
            }
            else
            {
                // Halving the current blur size turns it back into the 0–1 value that SetBlur
                // expects, so the fade starts from where the blur is now.
                blurTween = DOTween.To(() => blurEffect.blurSize / 2, SetBlur, 0.0f, 1.0f).OnComplete(DisableBlurEffect);
            }
        }
    }

    private void HandleOnRestart()
    {
        DisableBlurEffect();
    }

    void SetBlur(float value)
    {
        // A value of 1 gives a blur size of 2, and 0 gives 0.
        blurEffect.blurSize = value * 2;
    }

    void DisableBlurEffect()
    {
        blurEffect.enabled = false;
    }
}
