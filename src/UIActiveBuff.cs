/*
 * Controls one slot in the active-buff bar. InitActiveBuff turns the buff's end time into whole
 * seconds left against the Photon server time, loads the icon, plays the appear animation and
 * starts a once-per-second countdown. UpdateActiveBuff recomputes the remaining time when the same
 * buff is refreshed and restarts the countdown. DeactivateBuff stops the countdown and hides the
 * slot, which frees it for reuse by the pool owner.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UIActiveBuff : MonoBehaviour
{
    [SerializeField]
    private Animator animator;
    [SerializeField]
    private Text textBuffDuration;
    [SerializeField]
    private Image imageBuff;

    private int currentDuration;

    private IEnumerator UpdateBuffEnumerator;

    public void InitActiveBuff(TempBuff buff)
    {
        // Flooring drops the fraction, e.g. an end time of 105.7 against a server time of 100.2
        // gives 5.
        currentDuration = Mathf.FloorToInt(buff.EndTime - Helpers.GetPhotonServerTime());

        imageBuff.sprite = Resources.Load<Sprite>("BuffIcons/Potion_02_" + buff.Type);

        animator.SetTrigger("StartAppear");
        Animate();
    }

    public void UpdateActiveBuff(TempBuff buff)
    {
        // This replaces what is left with the seconds remaining until the buff's refreshed end
        // time.
        currentDuration = Mathf.FloorToInt(buff.EndTime - Helpers.GetPhotonServerTime());
        // The active animation is restored only when more than 10 seconds remain; otherwise the
        // fade-out continues.
        if (currentDuration > 10)
        {
            animator.ResetTrigger("StartFadeOut");
            animator.SetTrigger("StartActive");
        }
        Animate();
    }

    public void DeactivateBuff()
    {
        StopAllCoroutines();
        gameObject.SetActive(false);
    }

    private void Animate()
    {
        // Stopping the old coroutine first keeps a single countdown running, so a refreshed buff
        // does not tick twice per second.
        if (UpdateBuffEnumerator != null)
        {
            StopCoroutine(UpdateBuffEnumerator);
        }

        UpdateBuffEnumerator = UpdateTimer();
        StartCoroutine(UpdateBuffEnumerator);
    }

    private IEnumerator UpdateTimer()
    {
        // The value is decremented before it is shown, so a start of 5 displays 4, 3, 2, 1, 0 and
        // then ends. A start of zero or less shows nothing and leaves the previous text in place.
        while (currentDuration > 0)
        {
            currentDuration--;
            textBuffDuration.text = currentDuration.ToString("D");

            // Once below 10, the fade-out trigger is set again on every tick.
            if (currentDuration < 10)
            {
                animator.SetTrigger("StartFadeOut");
            }
            yield return new WaitForSeconds(1);
        }
    }
}
