/*
 * Fades two canvas groups together through an iTween value tween whose updates call FadeAlpha,
 * which writes the same alpha to both.
 */
using UnityEngine;

public class SetAlphaUI : MonoBehaviour {

    [SerializeField] private CanvasGroup canvasGroupTop;
    [SerializeField] private CanvasGroup canvasGroupBottom;

    public void FadeOutUI()
    {
        iTween.ValueTo(gameObject, iTween.Hash(
            "name", "fadeOut",
            "from", 1,
            "to", 0,
            "easetype", iTween.EaseType.easeOutQuint,
            "time", 1.0f,
            "onupdatetarget", gameObject,
            "onupdate", "FadeAlpha"
            ));

        // Destruction comes 3 s after the 1 s fade starts and does not wait for the tween to
        // report completion.
        Invoke("DestroyUI", 3);
    }

    public void FadeInUI()
    {
        // Setting alpha to 0 first keeps the UI from showing at full opacity before the first
        // tween update.
        FadeAlpha(0);

        iTween.ValueTo(gameObject, iTween.Hash(
            "name", "fadeOut",
            "from", 0,
            "to", 1,
            "easetype", iTween.EaseType.easeOutQuint,
            "time", 1.0f,
            "onupdatetarget", gameObject,
            "onupdate", "FadeAlpha"
            ));
    }

    private void DestroyUI()
    {
        Destroy(gameObject);
    }

    private void FadeAlpha(float alpha)
    {
        canvasGroupTop.alpha = alpha;
        canvasGroupBottom.alpha = alpha;
    }
}
