/*
 * Plays a looping running sound for the swarm group on this object, and reacts to static game
 * events filtered by that group's id. Move orders and speed power-ups tween a local volume up and
 * then back down. A full stop fades the volume and stops the source, and group splits blend the
 * pitch. After creation, the source volume is the tweened volume times a distance factor, which is
 * recomputed from enemy group center updates. Local move orders also trigger a rate-limited hero
 * or tap voice line.
 */
using DG.Tweening;
using UnityEngine;

public class ArmyMovementAudio : MonoBehaviour
{
    private Audio audioSystem;
    private AudioSource audioSource;
    private SwarmGroupController mySwarmGroupController;
    private float armyDistance;
    /// <summary>
    /// Starts at 0, so the first response sound can play as soon as Time.time reaches the minimum
    /// gap.
    /// </summary>
    private float lastArmyMovementResponseTime;   // time of initializing the last attack to make sure players do not get spamed too much
    /// <summary>
    /// Stays at 1 for the player's own group, because only enemy center updates recompute it; 0
    /// silences the loop entirely.
    /// </summary>
    private float volumeDistanceScale = 1.0f;
    private float volume = 1.0f;   // this is the volume set by the fading animation
    private SoundId[] armyTapSounds = { SoundId.VikingTap01, SoundId.VikingTap02, SoundId.VikingTap03, SoundId.VikingTap04 };

    private void Start()
    {
        // The group controller is looked up here rather than passed in; every event handler
        // returns early while it is null.
        audioSystem = AudioLocator.GetAudio();
        CreateLocalAudioSource();
        mySwarmGroupController = GetComponent<SwarmGroupController>();
    }

    private void OnEnable()
    {
        // The events are static, so each subscription must be undone in OnDisable, or a disabled
        // component would keep receiving them.
        SwarmGroupController.OnNewSwarmGroupMoveOrder += OnSwarmGroupMoveOrder;
        SwarmGroupController.OnSwarmCenterUpdated += OnSwarmCenterUpdated;
        SwarmGroupController.OnGroupSplitStarted += OnGroupSplitStarted;
        SwarmGroupController.OnGroupSplitEnded += OnGroupSplitEnded;
        SwarmController.OnWholeSwarmGroupStopped += OnWholeSwarmGroupStopped;
        PowerUp.OnPowerUpCosumed += OnPowerUpConsumed;
    }

    private void OnDisable()
    {
        SwarmGroupController.OnNewSwarmGroupMoveOrder -= OnSwarmGroupMoveOrder;
        SwarmGroupController.OnSwarmCenterUpdated -= OnSwarmCenterUpdated;
        SwarmGroupController.OnGroupSplitStarted -= OnGroupSplitStarted;
        SwarmGroupController.OnGroupSplitEnded -= OnGroupSplitEnded;
        SwarmController.OnWholeSwarmGroupStopped -= OnWholeSwarmGroupStopped;
        PowerUp.OnPowerUpCosumed -= OnPowerUpConsumed;
    }

    private void CreateLocalAudioSource()
    {
        // The source is added at runtime and set to loop the running clip; it only starts playing
        // on the first move order or speed power-up.
        audioSource = gameObject.AddComponent<AudioSource>();
        audioSource.outputAudioMixerGroup = audioSystem.GetEffectAudioGroup();
        audioSource.clip = audioSystem.GetAudioClip(SoundId.Running);
        audioSource.loop = true;
        audioSource.volume = 1.0f;
    }

    /// <summary>
    /// Returns true, if the event is within the normalized camera view
    /// </summary>
    private bool EventOnScreen(Vector3 origin)
    {
        return SwarmIndicatorController.Instance != null && SwarmIndicatorController.Instance.IsWithingCameraBounds(origin);
    }

    private void OnPowerUpConsumed(int consumerId, BuffEffect.BuffEffectType buffType, Vector3 origin)
    {
        // Events are broadcast for all groups, so only the one matching this component's group id
        // is handled.
        if (mySwarmGroupController == null || consumerId != mySwarmGroupController.GetGroupId())
        {
            return;
        }

        // Only the speed buff changes the movement audio; other buff types are ignored here.
        if (buffType == BuffEffect.BuffEffectType.Speed)
        {
            PlaySpeedUpMovementAudioSequence();
        }
    }

    private void PlayLocalArmyMovementResponseSound()
    {
        // Rate limit example: with a minimum gap of 3 s, a response at 10 s plays, one at 11 s is
        // skipped, and one at 13 s plays again.
        if (Time.time >= lastArmyMovementResponseTime + Balancing.Instance.MinTimeBetweenArmyResponseSounds)
        {
            lastArmyMovementResponseTime = Time.time;
            // Roughly a coin flip between the hero's move-order line and a generic tap; if the
            // nation has no current hero, that branch plays nothing.
            if (Random.value > 0.5f)
            {
                Hero currentHero = Player.Instance.CurrentNation.GetCurrentHero();
                if (currentHero != null)
                {
                    currentHero.PlayHeroMoveOrderSound();
                }
            }
            else
            {
                // The int overload of Random.Range excludes the max, giving an index of 0 to 3
                // over the four tap sounds.
                audioSystem.PlaySound(armyTapSounds[Random.Range(0, armyTapSounds.Length)]);
            }
        }
    }

    private void PlayRandomHeroResponseSound(SoundId[] tapSounds)
    {
        int randomTapNumber = Random.Range(0, tapSounds.Length);
        audioSystem.PlaySound(tapSounds[randomTapNumber]);
    }

    private void OnSwarmCenterUpdated(int ownerId, Vector3 enemySwarmCenterPosition)
    {
        // ignore if not my swarm group or its the player's group
        if (mySwarmGroupController == null 
            || SwarmGroupController.Instance == null
            || ownerId != mySwarmGroupController.GetGroupId() 
            || ownerId == SwarmGroupController.Instance.GetGroupId())
        {
            return;
        }

        // The distance is measured from the local player's group center, so
        // SwarmGroupController.Instance must exist.
        CalculateVolumeDistanceScale(SwarmGroupController.Instance.GetGroupCenter(), enemySwarmCenterPosition);
    }

    private void CalculateVolumeDistanceScale(Vector3 playerPosition, Vector3 enemyPosition)
    {
        armyDistance = Vector3.Distance(playerPosition, enemyPosition);

        // Beyond the cutoff the scale is forced to 0 instead of being passed to the helper.
        if (armyDistance > Balancing.Instance.ArmySoundCutoffDistance)
        {
            volumeDistanceScale = 0;
        }
        else
        {
            // Passes the distance with input range 0 to cutoff and output range 1 to 0.
            volumeDistanceScale = Helpers.FXLinear(armyDistance, 0.0f, Balancing.Instance.ArmySoundCutoffDistance, 1.0f, 0.0f);
        }

        // Reapplies the volume immediately, so the distance change is heard even when no volume
        // tween is running.
        UpdateVolume();
    }

    private void OnSwarmGroupMoveOrder(int ownerId, Vector3 targetPoint)
    {
        // ignore if not my swarm group
        if (mySwarmGroupController == null || ownerId != mySwarmGroupController.GetGroupId())
        {
            return;
        }

        // play medium pitch, medium volume extra army movement sound
        PlaySpeedUpMovementAudioSequence();

        // play hero/tap response only if local player is the owner of the group
        if (ownerId == PhotonNetwork.player.ID)
        {
            PlayLocalArmyMovementResponseSound();
        }
    }

    private void PlaySpeedUpMovementAudioSequence()
    {
        // Restarts the loop after VolumeArmyStopDone has stopped it.
        if (!audioSource.isPlaying)
        {
            audioSource.Play();
        }

        // sound growl louder and longer after moveorder
        DOTween.Kill(this);
        // Rises from 0.5 to 1 over 2 s, then VolumeRiseTweenDone falls back to 0.5 over 2 s, and
        // the loop keeps playing at that level.
        DOTween.To(SetVolume, 0.5f, 1.0f, 2.0f)
            .OnComplete(VolumeRiseTweenDone)
            .SetId(this);
    }

    private void VolumeRiseTweenDone()
    {
        DOTween.Kill(this);
        DOTween.To(SetVolume, 1.0f, 0.5f, 2.0f)
            .SetId(this);
    }

    private void OnWholeSwarmGroupStopped(int ownerId)
    {
        // ignore if not my swarm group
        if (mySwarmGroupController == null || ownerId != mySwarmGroupController.GetGroupId())
        {
            return;
        }

        // Starts from the source's current, already distance-scaled volume, and stops the source
        // after 0.5 s.
        DOTween.To(SetVolume, audioSource.volume, 0.5f, 0.5f)
            .OnComplete(VolumeArmyStopDone)
            .SetId(this);
    }

    private void VolumeArmyStopDone()
    {
        DOTween.Kill(this);
        // Stops playback; the volume tween ids are cleared first, so no running tween keeps
        // writing volume after the stop.
        audioSource.Stop();
    }

    private void SetVolume(float newVolume)
    {
        volume = newVolume;
        UpdateVolume();
    }

    private void UpdateVolume()
    {
        // Final volume example: a tweened volume of 0.5 with a distance scale of 0.4 gives 0.2.
        audioSource.volume = volume * volumeDistanceScale;
    }

    private void OnGroupSplitStarted(int groupId)
    {
        // ignore if not my swarm group
        if (mySwarmGroupController == null || groupId != mySwarmGroupController.GetGroupId())
        {
            return;
        }

        BlendPitchTo(Balancing.Instance.SplitWalkSoundPitch, 0.5f);
    }

    private void OnGroupSplitEnded(int groupId)
    {
        // ignore if not my swarm group
        if (mySwarmGroupController == null || groupId != mySwarmGroupController.GetGroupId())
        {
            return;
        }

        BlendPitchTo(1.0f, 0.5f);
    }

    private void BlendPitchTo(float newPitch, float time)
    {
        // Pitch tweens are keyed by the audio source, so they are independent of the volume tweens
        // keyed by this component.
        DOTween.Kill(audioSource);
        // Blends from the current pitch, so a split ending mid-blend reverses smoothly back to 1.
        DOTween.To(SetPitch, audioSource.pitch, newPitch, time).SetId(audioSource);
    }

    private void SetPitch(float pitch)
    {
        audioSource.pitch = pitch;
    }
}
