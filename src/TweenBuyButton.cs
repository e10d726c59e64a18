using UnityEngine;

/// <summary>
/// Lets a buy button pulse once its dialog is shown, to draw the eye to it.
/// </summary>
public class TweenBuyButton : MonoBehaviour
{
    [SerializeField]
    private float pulseScale = 1.1f;

    [SerializeField]
    private float pulseTime = 0.6f;

    private Vector3 originalScale;

    private void Awake()
    {
        originalScale = transform.localScale;
    }

    public void StartBuyButtonTween()
    {
        iTween.Stop(gameObject);
        iTween.ScaleTo(gameObject, iTween.Hash(
            "scale", originalScale * pulseScale,
            "easetype", iTween.EaseType.easeInOutSine,
            "looptype", iTween.LoopType.pingPong,
            "time", pulseTime));
    }

    public void StopBuyButtonTween()
    {
        iTween.Stop(gameObject);
    }

    public void ResetBuyButtonScale()
    {
        transform.localScale = originalScale;
    }
}
