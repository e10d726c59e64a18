/*
 * Shows one active buff: its icon, loaded from Resources by effect type, and a countdown that a
 * coroutine refreshes once per second. InitActiveBuff stops any running countdown before starting
 * a fresh one, and OnDisable stops it too.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SetActiveBuff : MonoBehaviour {

    [SerializeField]
    private Text textBuffDuration;
    [SerializeField]
    private Image imageBuff;

    private TimeSpan currentDuration;
    private IEnumerator UpdateBuffEnumerator;
    private ActiveBuff activeBuff;

    public void InitActiveBuff(ActiveBuff buff)
    {
        activeBuff = buff;
        currentDuration = activeBuff.GetTimeLeft();
        imageBuff.sprite = Resources.Load<Sprite>("BuffIcons/Potion_02_" + activeBuff.Effect.EffectType);

        if (UpdateBuffEnumerator != null)
        {
            StopCoroutine(UpdateBuffEnumerator);
        }

        UpdateBuffEnumerator = UpdateTimer();
        // The object is activated before StartCoroutine, which needs an active GameObject.
        gameObject.SetActive(true);

        StartCoroutine(UpdateBuffEnumerator);
    }

	void OnDisable () {
        if (UpdateBuffEnumerator != null)
        {
            StopCoroutine(UpdateBuffEnumerator);
        }
    }

    IEnumerator UpdateTimer()
    {
        // The loop rereads the time left and then waits, so it ends one second after a tick that
        // showed zero or less.
        while (currentDuration.TotalSeconds > 0)
        {
            currentDuration = activeBuff.GetTimeLeft();
            textBuffDuration.text = Helpers.GetShortTimeStringFromSeconds((int)currentDuration.TotalSeconds, true);
            yield return new WaitForSeconds(1f);
        }
    }
}
