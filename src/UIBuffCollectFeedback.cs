/*
 * Shows a short popup each time the swarm picks up a power-up. The popup has the buff's icon, its
 * localized type name and its value as a percentage. The animator is enabled for the popup,
 * triggered once it has initialized, and switched off again 2 seconds later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIBuffCollectFeedback : MonoBehaviour
{
    [SerializeField]
    private Animator animator;
    [SerializeField]
    private GameObject goBuffPopupRig;
    [SerializeField]
    private Image imageBuff;
    [SerializeField]
    private Text textBuffValue;
    [SerializeField]
    private Text textBuffType;

    private Coroutine collectRoutine;

    private void OnEnable()
    {
        SwarmGroupController.OnPowerUpAdded += HandleOnPowerUpAdded;
        // The popup starts hidden with its animator off each time this object is enabled.
        animator.enabled = false;
        goBuffPopupRig.SetActive(false);
    }

    private void OnDisable()
    {
        SwarmGroupController.OnPowerUpAdded -= HandleOnPowerUpAdded;
    }

    private void HandleOnPowerUpAdded(TempBuff buff)
    {
        imageBuff.sprite = Resources.Load<Sprite>("BuffIcons/Potion_" + buff.Type);
        textBuffType.text = I2.Loc.ScriptLocalization.Get("Buff." + buff.Type);
        // The value is scaled by 100, so a fractional BuffValue such as 0.25 reads "+25%".
        textBuffValue.text = "+" + buff.BuffValue * 100 + "%";

        goBuffPopupRig.SetActive(true);
        animator.enabled = true;
        // A new pickup restarts the routine, so the earlier pickup's 2-second timer cannot switch
        // the animator off in the middle of the new popup.
        if (collectRoutine != null)
        {
            StopCoroutine(collectRoutine);
        }
        collectRoutine = StartCoroutine(SetAnimatorTrigger("StartCollect"));
    }

    private IEnumerator SetAnimatorTrigger(string trigger)
    {
        // this is to prevent animation bugs
        while (!animator.isInitialized)
        {
            yield return new WaitForEndOfFrame();
        }
        animator.SetTrigger(trigger);

        // Switching the animator off freezes the popup until the next pickup enables it again.
        yield return new WaitForSeconds(2);
        animator.enabled = false;
    }
}
