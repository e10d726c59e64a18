/*
 * Fills the buff overview from the controller's list of active buffs, rebuilding it on enable and
 * one second after each buff-modifier change. InitBuffOverview first hides every slot through
 * Reset. It then shows the inactive panel for no buffs, one slot for one buff, two slots for two,
 * and two slots plus the expand marker for more.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SetBuffOverview : MonoBehaviour {

    [SerializeField]
    private GameObject BuffsInactive;
    [SerializeField]
    private SetActiveBuff BuffOne;
    [SerializeField]
    private SetActiveBuff BuffTwo;
    [SerializeField]
    private GameObject BuffExpand;

    private void OnEnable()
    {
        BuffController.OnBuffModifierChanged += HandleOnBuffModifierChanged;
        InitBuffOverview();
    }

    private void OnDisable()
    {
        BuffController.OnBuffModifierChanged -= HandleOnBuffModifierChanged;
    }

    void InitBuffOverview()
    {
        List<ActiveBuff> ActiveBuffList = BuffController.Instance.GetListOfActiveBuffs();

        Reset();

        if (ActiveBuffList.Count == 0)
        {
            BuffsInactive.SetActive(true);
        }
        else if (ActiveBuffList.Count == 1)
        {
            BuffOne.InitActiveBuff(ActiveBuffList[0]);
        }
        else
        {
            // Ascending BuffEnd puts the buff that ends soonest in BuffOne; with three or more
            // buffs, only the two that end first get a slot.
            List<ActiveBuff> orderedList = ActiveBuffList.OrderBy(o => o.BuffEnd).ToList();

            if (ActiveBuffList.Count == 2)
            {
                BuffOne.InitActiveBuff(orderedList[0]);
                BuffTwo.InitActiveBuff(orderedList[1]);
            }
            else
            {
                BuffOne.InitActiveBuff(orderedList[0]);
                BuffTwo.InitActiveBuff(orderedList[1]);
                BuffExpand.SetActive(true);
            }
        }
    }

    void HandleOnBuffModifierChanged(BuffEffect.BuffEffectType effect, float newValue)
    {
        // The rebuild is deferred by 1 s via Invoke, and several changes within that time each
        // schedule their own rebuild.
        Invoke("InitBuffOverview", 1f);
    }

    void Reset()
    {
        BuffsInactive.SetActive(false);
        BuffOne.gameObject.SetActive(false);
        BuffTwo.gameObject.SetActive(false);
        BuffExpand.SetActive(false);
    }
}
