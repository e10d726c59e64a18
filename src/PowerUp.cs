/*
 * Capturable pickup that, after a random cooldown, shows one buff from the buffs array and gives
 * it as a temporary buff to the owner's swarm group when conquered. Both the cooldown length and
 * the buff choice seed Unity's shared random generator with the view id plus a spawn counter, so
 * clients that have gone through the same number of cycles get the same values without sending
 * them. The collider goes on and off together with the model, and turning it off hides the model
 * two seconds later.
 */
using UnityEngine;
using System;

public class PowerUp : ConquerObject 
{
    public delegate void OnPowerUpCosumedHandler(int consumerId, BuffEffect.BuffEffectType buffType, Vector3 origin);
    public static event OnPowerUpCosumedHandler OnPowerUpCosumed;

    [Serializable]
    private struct PowerUpData
    {
        public BuffEffect.BuffEffectType BuffType;
        public int buffValue;
        public float buffDuration;
        public Sprite BuffSprite;
        public Color BuffEffectColor;
    }

    [SerializeField]
    private GameObject goPowerUp;
    [SerializeField]
    private GameObject goPowerUpGui;
    [SerializeField]
    private SphereCollider collider;
    [SerializeField]
    private SpriteRenderer spriteRenderer;

    [SerializeField]
    private PowerUpData[] buffs;

    [SerializeField]
    private PowerUpData currentPowerUpBuff;

    [SerializeField]
    private ParticleSystem[] particleSystems;

    private bool isActive;

    private int spawnCycle;

    [SerializeField]
    private float maxCoolDown = 60f;

    [SerializeField]
    private float minCoolDown = 30f;

    /// <summary>
    /// The setter changes the sprite and particle colors only when the buff type changes; the data
    /// is stored either way.
    /// </summary>
    private PowerUpData CurrentPowerUpBuff
    {
        get
        {
            return currentPowerUpBuff;
        }
        set
        {
            if (currentPowerUpBuff.BuffType != value.BuffType)
            {
                spriteRenderer.sprite = value.BuffSprite;
                foreach (var ps in particleSystems)
                {
                    ps.startColor = value.BuffEffectColor;
                }
            }
            currentPowerUpBuff = value;
        }
    }

    void Awake()
    {
        ObjectType = Type.PowerUp;
    }

    /// <summary>
    /// The spawn point index that PowerUpController sends parents this under its point, which
    /// then counts as taken.
    /// </summary>
    void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        PowerUpController.Instance.SetupNewPowerUp((int)photonView.instantiationData[0], gameObject);
    }

    void OnEnable()
    {
        // Starts hidden and without collisions, then enters the first cooldown after two seconds.
        collider.enabled = false;
        goPowerUp.SetActive(false);
        goPowerUpGui.SetActive(false);
        Invoke("StartCoolDown", 2f);
    }

    protected override void UseObjectEffect()
    {
        base.UseObjectEffect();
        var swarmGroup = SwarmsController.Instance.GetSwarmGroupByID(CurrentOwner);
        if (swarmGroup != null)
        {
            // Only the owner's client gains XP, while every client adds the buff and raises the
            // event.
            if (CurrentOwner == PhotonNetwork.player.ID)
            {
                GameController.Instance.RegisterAndGiveXpGain(Balancing.Instance.PowerUpCaptureRewardXp);
            }
            swarmGroup.AddTempBuff(CurrentPowerUpBuff.BuffType, CurrentPowerUpBuff.buffValue);

            if (OnPowerUpCosumed != null)
            {
                OnPowerUpCosumed(CurrentOwner, CurrentPowerUpBuff.BuffType, transform.position);
            }
        }
    }

    /// <summary>
    /// Seeding with the view id and spawn cycle gives every client the same cooldown length. For example, it always
    /// falls between 30 and 60 seconds for a given view. This also resets the global Unity random
    /// state.
    /// </summary>
    protected override void StartCoolDown()
    {
        UnityEngine.Random.seed = photonView.viewID + spawnCycle;
        TimeCoolDown = UnityEngine.Random.Range(minCoolDown, maxCoolDown);
        base.StartCoolDown();
        // Empties the swarm list so no swarm from before the cooldown counts when the power-up
        // returns.
        CurrentSwarms.Clear();
        EnablePowerUp(false);
    }

    protected override void EndCoolDown()
    {
        base.EndCoolDown();
        SetRandomBuff();
    }

    private void EnablePowerUp(bool active)
    {
        // A repeated call with the same value returns early, so the delayed deactivation is not
        // queued twice.
        if (isActive == active)
        {
            return;
        }
        if (!active)
        {
            // The collider turns off at once, but the model hides two seconds later.
            Invoke("DelayedDeactivation", 2f);
        }
        else
        {
            goPowerUp.SetActive(active);
        }
        collider.enabled = active;
        isActive = active;
    }

    private void DelayedDeactivation()
    {
        goPowerUp.SetActive(false);
    }

    private void SetRandomBuff()
    {
        // Uses the same seed as this cycle's cooldown: view 1001 in cycle 0 seeds both draws with
        // 1001, and the increment makes the next cooldown use 1002.
        UnityEngine.Random.seed = photonView.viewID + spawnCycle;
        spawnCycle++;
        // Integer bounds exclude the maximum, so the index runs from 0 to buffs.Length minus 1.
        int random = UnityEngine.Random.Range(0, buffs.Length);
        CurrentPowerUpBuff = buffs[random];
        EnablePowerUp(true);
    }

    /// <summary>
    /// Returns the first entry of that type, or the first entry of buffs when none matches.
    /// </summary>
    private PowerUpData GetPowerUpBuffByType(BuffEffect.BuffEffectType type)
    {
        foreach (var buffData in buffs)
        {
            if (buffData.BuffType == type)
            {
                return buffData;
            }
        }
        return buffs[0];
    }
}
