/*
 * Shows the player's gold and animates changes to it. Awake takes the starting value. Each
 * gold-change event kills the running "AnimateCoin" tween and counts the text from lastCoins to
 * the new value over 0.5 s after a 0.25 s delay. The "+N" label and the collect animation start
 * 0.1 s later. AnimateText updates lastCoins on every step, so a change that arrives mid-tween
 * starts from the value currently shown.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class GameUICoinCounter : MonoBehaviour {

    [SerializeField]
    Animator animator;

    [SerializeField]
    private Text TextGoldValue;
    [SerializeField]
    private Text TextGoldAdd;

    private int lastCoins;

    private float duration = 0.5f;
    private float delay = 0.25f;

    void Awake()
    {
        this.lastCoins = Player.Instance.CurrentNation.Gold;
        this.TextGoldValue.text = lastCoins.ToString("D");
        this.animator.enabled = false;
    }

    void OnEnable()
    {
        Nation.OnPlayerGoldChanged += HandleOnGameCoinsChanged;
    }

    void OnDisable()
    {
        Nation.OnPlayerGoldChanged -= HandleOnGameCoinsChanged;
    }

    void HandleOnGameCoinsChanged(int coins, bool increase)
    {
        // If the display shows 100 and the event brings 150, the label reads "+50". A decrease
        // gives a text such as "+-20".
        int addedCoins = coins - this.lastCoins;

        // Passing false kills the tween without completing it, so the text stays where it stopped.
        DG.Tweening.DOTween.Kill("AnimateCoin", false);

        DG.Tweening.DOTween.To(AnimateText, (float)lastCoins, (float)coins, duration).SetId("AnimateCoin").SetEase(DG.Tweening.Ease.InOutSine).SetDelay(delay);

        if (this.animator == null || this.TextGoldAdd == null)
        {
            return;
        }
        this.TextGoldAdd.text = "+" + addedCoins.ToString("D");

        if (this.animator.enabled == false)
        {
            this.animator.enabled = true;
        }
        // CancelInvoke also drops a pending DisableAnimator, so the animator stays on for the new
        // collect animation.
        this.CancelInvoke();
		Invoke("DoStartCollect",0.1f);
    }

    void DisableAnimator()
    {
        this.animator.enabled = false;
    }

    /// <summary>
    /// The animator is disabled two seconds after the trigger.
    /// </summary>
    void DoStartCollect()
    {
        this.animator.SetTrigger("StartCollect");
        Invoke("DisableAnimator", 2f);
    }

    void AnimateText(float coins)
    {
        this.TextGoldValue.text = ((int)coins).ToString("D");
        this.lastCoins = (int)coins;
    }
}
