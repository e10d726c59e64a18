/*
 * Shows the buff bar, drawing slots from a fixed pool of UIActiveBuff objects with at most one
 * slot per buff type. On enable it subscribes to the swarm's power-up events and fills the bar
 * from the buffs already active. An added buff either refreshes its existing slot or claims the
 * first inactive pool slot. A removed buff frees its slot, and on disable every slot is freed and
 * the map is emptied.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIBuffFeedback : MonoBehaviour
{
    [SerializeField]
    private UIActiveBuff[] buffPool;

    /// <summary>
    /// Maps each buff type to the pool slot showing it; its size can never exceed the pool length.
    /// </summary>
    private Dictionary<BuffEffect.BuffEffectType, UIActiveBuff> activeBuffs = new Dictionary<BuffEffect.BuffEffectType, UIActiveBuff>();

    private void OnEnable()
    {
        SwarmGroupController.OnPowerUpAdded += HandleOnPowerUpAdded;
        SwarmGroupController.OnPowerUpRemoved += HandleOnPowerUpRemoved;
        SetBuffAtOnEnable();
    }

    private void OnDisable()
    {
        SwarmGroupController.OnPowerUpAdded -= HandleOnPowerUpAdded;
        SwarmGroupController.OnPowerUpRemoved -= HandleOnPowerUpRemoved;

        ClearBuffs();
    }

    private void SetBuffAtOnEnable()
    {
        // Without a swarm controller the bar starts empty, but the event subscriptions made in
        // OnEnable still stand.
        if (SwarmGroupController.Instance == null)
        {
            return;
        }

        List<TempBuff> buffs = SwarmGroupController.Instance.GetActiveBuffs();
        foreach (TempBuff buff in buffs)
        {
            HandleOnPowerUpAdded(buff);
        }
    }

    private void ClearBuffs()
    {
        // Each slot is deactivated, not just forgotten, so CreateNewBuff sees it as free next
        // time.
        foreach (KeyValuePair<BuffEffect.BuffEffectType, UIActiveBuff> pair in activeBuffs)
        {
            pair.Value.DeactivateBuff();
        }
        activeBuffs.Clear();
    }

    private void HandleOnPowerUpRemoved(BuffEffect.BuffEffectType buffEffect)
    {
        // Removing a type that has no slot, for example one that did not fit in the pool, is
        // ignored.
        if (activeBuffs.ContainsKey(buffEffect))
        {
            activeBuffs[buffEffect].DeactivateBuff();
            activeBuffs.Remove(buffEffect);
        }
    }

    private void HandleOnPowerUpAdded(TempBuff buff)
    {
        // buff is already active. update it
        if (activeBuffs.ContainsKey(buff.Type))
        {
            activeBuffs[buff.Type].UpdateActiveBuff(buff);
        }
        // buff is not active
        else
        {
            UIActiveBuff newBuff = CreateNewBuff(buff);
            // When the pool is exhausted the buff is neither shown nor recorded, so a later add
            // for the same type tries again for a slot.
            if (newBuff != null)
            {
                activeBuffs.Add(buff.Type, newBuff);
            }
        }
    }

    private UIActiveBuff CreateNewBuff(TempBuff buff)
    {
        for (int i = 0; i < buffPool.Length; i++)
        {
            if (!buffPool[i].gameObject.activeInHierarchy)
            {
                // The slot is activated before InitActiveBuff, because that starts a coroutine and
                // Unity cannot start one on an inactive object.
                buffPool[i].gameObject.SetActive(true);
                buffPool[i].InitActiveBuff(buff);
                return buffPool[i];
            }
        }

        return null;
    }
}
