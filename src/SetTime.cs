/*
 * Shows the battle timer: the full round length when enabled, then the time left from
 * TimeController on every frame. Once fewer than 30 seconds remain, it enables the animator, sets
 * the StartEnd trigger 0.1 s later and asks the network controller to make the room private.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// set time string on gui
/// </summary>
public class SetTime : MonoBehaviour
{
    [SerializeField] private Animator animator;

    [SerializeField] private Text timerText;
    private int leftTimeInSeconds;
    private bool triggerEnabled;

    private void OnEnable()
    {
        // Only the minutes and seconds components are shown, so 150 s reads 02:30.
        TimeSpan timeSpan = new TimeSpan(0, 0, Balancing.Instance.RoundTimeInSeconds);
        timerText.text = timeSpan.Minutes.ToString("D2") + ":" + timeSpan.Seconds.ToString("D2");

        animator.enabled = false;
    }

	// Update is called once per frame
    private void Update()
    {
        if (TimeController.Instance == null)
        {
            return;
        }

        this.leftTimeInSeconds = TimeController.Instance.LeftTimeInSeconds;

        // when round ends in less than 30 seconds set connection to private room 
        if (triggerEnabled == false && leftTimeInSeconds < 30)
        {
            TriggerLastSeconds();
            NetworkController.Instance.SetRoomToPrivate();
        }

        timerText.text =  Helpers.GetBattleTimeStringFromSeconds(leftTimeInSeconds);
    }

    private void TriggerLastSeconds()
    {
        if (animator == null)
        {
            return;
        }

        animator.enabled = true;
        this.Invoke("DoStartEnd", 0.1f);
        this.triggerEnabled = true;
    }

    private void DoStartEnd()
    {
        animator.SetTrigger("StartEnd");
    }
}
