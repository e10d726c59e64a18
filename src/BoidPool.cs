/*
 * Keeps seven pools of Boid instances, one per PoolType, each built from its own prefab. Start
 * creates them inactive under this object, using the prefabs and counts set in the inspector. A
 * request goes through a switch to a shared search, which drops destroyed entries and returns the
 * first free boid. If none is free and willGrow is set, the search instantiates a new one. Handing
 * a boid out sets IsActive, and FreePooledObject clears that flag, reparents the boid and
 * deactivates it. Instance is set in Awake, but the lists exist only after Start.
 */
using System.Collections.Generic;
using UnityEngine;

public class BoidPool : MonoBehaviour
{
    /// <summary>
    /// Each member selects one prefab and list pair in GetFreePooledObject. A value added here
    /// needs its own case there, or requests for it return null.
    /// </summary>
    public enum PoolType
    {
        Soldier1,
        Soldier2,
        Soldier3,
        Hero1,
        Hero2,
        Hero3,
        Catapult,
    }

    [SerializeField]
    private GameObject pooledSoldier1Object;
    [SerializeField]
    private GameObject pooledSoldier2Object;
    [SerializeField]
    private GameObject pooledSoldier3Object;
    [SerializeField]
    private GameObject pooledHero1Object;
    [SerializeField]
    private GameObject pooledHero2Object;
    [SerializeField]
    private GameObject pooledHero3Object;
    [SerializeField]
    private GameObject pooledCatapultObject;

    /// <summary>
    /// Start instantiates all of these at once, so with the defaults 1500 soldiers and 40 heroes
    /// and catapults exist before any request. Values set in the inspector override the defaults.
    /// </summary>
    [SerializeField]
    private int pooledSoldier1Amount = 500;
    [SerializeField]
    private int pooledSoldier2Amount = 500;
    [SerializeField]
    private int pooledSoldier3Amount = 500;
    [SerializeField]
    private int pooledHero1Amount = 10;
    [SerializeField]
    private int pooledHero2Amount = 10;
    [SerializeField]
    private int pooledHero3Amount = 10;
    [SerializeField]
    private int pooledCatapultAmount = 10;

    /// <summary>
    /// When false, a pool with no free boid makes GetPooledObject return null instead of
    /// instantiating another copy of the prefab.
    /// </summary>
    [SerializeField]
    private bool willGrow = true;


    private List<Boid> pooledSoldier1Objects;
    private List<Boid> pooledSoldier2Objects;
    private List<Boid> pooledSoldier3Objects;
    private List<Boid> pooledHero1Objects;
    private List<Boid> pooledHero2Objects;
    private List<Boid> pooledHero3Objects;
    private List<Boid> pooledCatapultObjects;

    public static BoidPool Instance;

    /// <summary>
    /// Setup Instance
    /// </summary>
    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        pooledSoldier1Objects = new List<Boid>();
        InitBoidPool(ref pooledSoldier1Objects, pooledSoldier1Amount, pooledSoldier1Object);

        pooledSoldier2Objects = new List<Boid>();
        InitBoidPool(ref pooledSoldier2Objects, pooledSoldier2Amount, pooledSoldier2Object);
        
        pooledSoldier3Objects = new List<Boid>();
        InitBoidPool(ref pooledSoldier3Objects, pooledSoldier3Amount, pooledSoldier3Object);
        
        pooledHero1Objects = new List<Boid>();
        InitBoidPool(ref pooledHero1Objects, pooledHero1Amount, pooledHero1Object);
        
        pooledHero2Objects = new List<Boid>();
        InitBoidPool(ref pooledHero2Objects, pooledHero2Amount, pooledHero2Object);
        
        pooledHero3Objects = new List<Boid>();
        InitBoidPool(ref pooledHero3Objects, pooledHero3Amount, pooledHero3Object);
        
        pooledCatapultObjects = new List<Boid>();
        InitBoidPool(ref pooledCatapultObjects, pooledCatapultAmount, pooledCatapultObject);
    }

    public void FreePooledObject(Boid boid)
    {
        if (boid == null) return;

        // The boid is active while it is reparented and its flags are cleared, then deactivated at
        // the end. It leaves inactive with IsActive false, so the search can hand it out again as
        // long as its IsCurrentlyInBoidPool is also false.
        boid.gameObject.SetActive(true);
        boid.transform.parent = transform;

        boid.LastAnimationCommand.IsSet = false;
        boid.IsActive = false;
        boid.IsParented = false;
        boid.SetParentSwarm(null);
        boid.gameObject.SetActive(false);
    }

    public GameObject GetPooledObject(PoolType poolType = PoolType.Soldier1)
    {
        Boid pooledObject = GetFreePooledObject(poolType);
        if (pooledObject == null) return null;
        // Only the flag is set and the GameObject stays inactive, so the caller must activate it.
        // The flag alone already stops the search from returning this boid a second time.
        pooledObject.IsActive = true;

        return pooledObject.gameObject;
    }

    /// <summary>
    /// Each copy is deactivated and parented under the pool before its Boid component is stored.
    /// That component is null if the prefab lacks one, and such entries are pruned on the next
    /// search.
    /// </summary>
    private void InitBoidPool(ref List<Boid> objectPool, int amount, GameObject defaultPoolObject)
    {
        for (int i = 0; i < amount; i++)
        {
            GameObject go = Instantiate(defaultPoolObject) as GameObject;
            go.SetActive(false);
            go.transform.parent = gameObject.transform;
            objectPool.Add(go.GetComponent<Boid>());
        }
    }

    private Boid GetFreePooledObject(PoolType poolType = PoolType.Soldier1)
    {
        Boid returnPooledObject = null;
        switch (poolType)
        {
            case PoolType.Soldier1:
                returnPooledObject = GetPooledObject(ref pooledSoldier1Objects, pooledSoldier1Object);                
                break;
            case PoolType.Soldier2:
                returnPooledObject = GetPooledObject(ref pooledSoldier2Objects, pooledSoldier2Object);                
                break;
            case PoolType.Soldier3:
                returnPooledObject = GetPooledObject(ref pooledSoldier3Objects, pooledSoldier3Object);                
                break;
            case PoolType.Hero1:
                returnPooledObject = GetPooledObject(ref pooledHero1Objects, pooledHero1Object);                
                break;
            case PoolType.Hero2:                
                returnPooledObject = GetPooledObject(ref pooledHero2Objects, pooledHero2Object);                
                break;
            case PoolType.Hero3:
                returnPooledObject = GetPooledObject(ref pooledHero3Objects, pooledHero3Object);                
                break;
            case PoolType.Catapult:
                returnPooledObject = GetPooledObject(ref pooledCatapultObjects, pooledCatapultObject);                
                break;
        }

        return returnPooledObject;
    }

    private Boid GetPooledObject(ref List<Boid> objectPool, GameObject defaultPoolObject)
    {
        // kind of ugly construct, but better than to loop twice
        objectPool.RemoveAll(item => item == null);

        for (int i = 0; i < objectPool.Count; i++)
        {
            // All three conditions must hold. A boid that was handed out but not yet activated is
            // skipped because of IsActive.
            if (!objectPool[i].gameObject.activeInHierarchy && !objectPool[i].IsActive && !objectPool[i].IsCurrentlyInBoidPool)
            {
                return objectPool[i];
            }
        }

        // The grown instance is added and returned without the deactivate and reparent steps that
        // InitBoidPool uses. It keeps the prefab's active state and sits at the scene root.
        if (willGrow)
        {
            GameObject go = Instantiate(defaultPoolObject) as GameObject;
            objectPool.Add(go.GetComponent<Boid>());
            return go.GetComponent<Boid>();
        }

        return null;
    }
}
