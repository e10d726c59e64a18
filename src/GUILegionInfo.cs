/*
 * Shows the army size as a number and as two stacked fill bars scaled by
 * Balancing.Instance.MaxBoidAmount. When the army shrinks, the back image keeps the old fill with
 * the reduce sprite. When it grows, the back image jumps to the new fill with the add sprite. In
 * both cases the front image then tweens from the old fill to the new one over one second.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUILegionInfo : MonoBehaviour {

    [SerializeField]
    private Image currentSizeImage;
    [SerializeField]
    private Image oldSizeImage;

    [SerializeField]
    private Sprite fillSpriteNormal;
    [SerializeField]
    private Sprite fillSpriteAdd;
    [SerializeField]
    private Sprite fillSpriteReduce;

    [SerializeField]
    private Text ArmySizeText;

    void OnEnable()
    {
        SwarmGroupController.OnSwarmGroupSizeChanged += HandleOnSwarmGroupSizeChanged;
    }

    void OnDisable()
    {
        SwarmGroupController.OnSwarmGroupSizeChanged -= HandleOnSwarmGroupSizeChanged;
    }

    void HandleOnSwarmGroupSizeChanged(int oldAmount, int newAmount)
    {
        int maxAmount = Balancing.Instance.MaxBoidAmount;

        ArmySizeText.text = newAmount.ToString("D");

        // With a max of 100 and 60 going down to 40, the back image is 0.6 (reduce sprite) and the
        // front tweens from 0.6 to 0.4. The front is first set to 0.4 here, but the tween's first
        // update moves it back to 0.6.
        if (oldAmount > newAmount)
        {
            currentSizeImage.fillAmount = (float)newAmount / (float)maxAmount;
            oldSizeImage.fillAmount = (float)oldAmount / (float)maxAmount;
            oldSizeImage.sprite = fillSpriteReduce;
            currentSizeImage.sprite = fillSpriteNormal;
        }
        else
        {
            // This branch also covers equal amounts. For 40 going up to 60 with a max of 100, the
            // front starts at 0.4, the back shows 0.6, and the tween raises the front to 0.6.
            currentSizeImage.fillAmount = (float)oldAmount / (float)maxAmount;
            oldSizeImage.fillAmount = (float)newAmount / (float)maxAmount;
            currentSizeImage.sprite = fillSpriteNormal;
            oldSizeImage.sprite = fillSpriteAdd;
        }
        StartTweenTo((float)oldAmount / (float)maxAmount, (float)newAmount / (float)maxAmount);
    }

    void StartTweenTo(float oldFill, float newFill)
    {
        // Stopping earlier tweens on this object keeps an older value tween from writing the fill
        // at the same time as the new one.
        iTween.Stop(gameObject);
        iTween.ValueTo(gameObject, iTween.Hash(
            "from", oldFill, "to", newFill, "time", 1f, "onupdatetarget", gameObject, "onupdate", "tweenOnUpdateCallBack", "easetype", iTween.EaseType.easeOutQuad));
    }

    /// <summary>
    /// iTween calls this by name through onupdate, so renaming it breaks the animation.
    /// </summary>
    void tweenOnUpdateCallBack(float newValue)
    {
        currentSizeImage.fillAmount = newValue;
    }
}
