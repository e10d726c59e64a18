/*
 * Animates a fill bar toward the share of boids left, retargeting a one-second DOTween tween on
 * every SetBoidCount call.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class SwarmBoidCount : MonoBehaviour
{
    private Image boidCountFillSprite;
    private Tweener boidCountTweener;
    private float tempFillAmount;

    public void SetBoidCount(int boidCount, int maxBoidCount)
    {
        KillTween();

        if(boidCountFillSprite != null)
        {
            // The current fill becomes the tween's start, so an interrupted tween continues from
            // wherever the bar is.
            tempFillAmount = boidCountFillSprite.fillAmount;
        }

        // The target is clamped to 0..1: 30 of 40 gives 0.75, and 50 of 40 gives 1.
        boidCountTweener = DOTween.To(() => { return tempFillAmount; }, SetBoidCountSprite, Mathf.Clamp((float)boidCount/(float)maxBoidCount, 0, 1), 1.0f);
    }

    private void Awake()
    {
        boidCountFillSprite = GetComponent<Image>();
    }

    private void SetBoidCountSprite(float fillAmount)
    {
        boidCountFillSprite.fillAmount = fillAmount;
    }

    private void KillTween()
    {
        if(boidCountTweener != null)
        {
            boidCountTweener.Kill(false);
        }
    }
}
