using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps inactive copies of every battle effect, one list per PoolType, filled in Start from the
/// serialized entries. Callers position and activate what they get; looping effects are handed
/// back with FreePooledObject, one-shot effects (Lifetime above 0) come back by themselves.
/// </summary>
public class FXPool : MonoBehaviour
{
    public enum PoolType
    {
        ArmyGrowFx,
        ArmyShrinkFx,
        SplitFx,
        InvincibleFX,
        LowEnergyFX,
        LeafFX,
        ArrowFireFX_1,
        ArrowFireFX_2,
        ArrowHitFX_1,
        ArrowHitFX_2,
        HeroFX_LightningStrikeSpawn,
        HeroFX_LightningStrike_1,
        HeroFX_LightningStrike_2,
        HeroFX_ProtectiveShield_1,
        HeroFX_ProtectiveShield_2,
        HeroFX_WildStrike_1,
        HeroFX_WildStrike_2
    }

    [Serializable]
    public class PoolEntry
    {
        public PoolType Type;
        public GameObject Prefab;
        public int Amount = 5;
        /// <summary>
        /// Seconds after which a one-shot effect returns to the pool; 0 for effects the caller frees.
        /// </summary>
        public float Lifetime;
    }

    public static FXPool Instance;

    [SerializeField]
    private List<PoolEntry> pooledEffects = new List<PoolEntry>();

    [SerializeField]
    private bool willGrow = true;

    private Dictionary<PoolType, List<GameObject>> pools = new Dictionary<PoolType, List<GameObject>>();
    private Dictionary<PoolType, PoolEntry> entries = new Dictionary<PoolType, PoolEntry>();
    private Dictionary<GameObject, float> releaseTimes = new Dictionary<GameObject, float>();
    private List<GameObject> released = new List<GameObject>();

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        foreach (PoolEntry entry in pooledEffects)
        {
            if (entry == null || entry.Prefab == null)
                continue;

            entries[entry.Type] = entry;
            pools[entry.Type] = new List<GameObject>();
            for (int i = 0; i < entry.Amount; i++)
            {
                CreatePooledObject(entry);
            }
        }
    }

    void Update()
    {
        if (releaseTimes.Count == 0)
            return;

        released.Clear();
        foreach (KeyValuePair<GameObject, float> releaseTime in releaseTimes)
        {
            if (Time.time >= releaseTime.Value)
                released.Add(releaseTime.Key);
        }
        for (int i = 0; i < released.Count; i++)
        {
            FreePooledObject(released[i]);
        }
    }

    private GameObject CreatePooledObject(PoolEntry entry)
    {
        GameObject go = (GameObject)Instantiate(entry.Prefab);
        go.transform.SetParent(transform);
        go.SetActive(false);
        pools[entry.Type].Add(go);
        return go;
    }

    /// <summary>
    /// Returns an inactive effect, or null when the type has no prefab or every copy is in use and
    /// willGrow is off.
    /// </summary>
    public GameObject GetPooledObject(PoolType type)
    {
        List<GameObject> pool;
        if (!pools.TryGetValue(type, out pool))
            return null;

        GameObject pooledObject = null;
        for (int i = 0; i < pool.Count; i++)
        {
            if (pool[i] != null && !pool[i].activeSelf && !releaseTimes.ContainsKey(pool[i]))
            {
                pooledObject = pool[i];
                break;
            }
        }

        if (pooledObject == null)
        {
            if (!willGrow)
                return null;
            pooledObject = CreatePooledObject(entries[type]);
        }

        // Marked as in use until it is freed, even while the caller has not activated it yet.
        float lifetime = entries[type].Lifetime;
        releaseTimes[pooledObject] = lifetime > 0f ? Time.time + lifetime : float.PositiveInfinity;
        return pooledObject;
    }

    /// <summary>
    /// Deactivates the effect and puts it back under the pool; objects that are not from the pool
    /// are left alone.
    /// </summary>
    public void FreePooledObject(GameObject pooledObject)
    {
        if (ReferenceEquals(pooledObject, null) || !releaseTimes.Remove(pooledObject))
            return;

        // An effect destroyed together with the swarm it was parented to only leaves the pool.
        if (pooledObject == null)
        {
            foreach (List<GameObject> pool in pools.Values)
            {
                pool.Remove(pooledObject);
            }
            return;
        }

        pooledObject.SetActive(false);
        pooledObject.transform.SetParent(transform);
    }
}
