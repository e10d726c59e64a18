/*
 * Central audio service: it registers itself with AudioLocator in Awake, then plays sound effects
 * and music through an AudioMixer and four AudioSources chosen by each SoundEffect's type. Sound
 * definitions come from the serialized soundEffectGroups, which Awake indexes into a SoundId
 * dictionary that PlaySound, the music switchers and the clip loader all read. Clips load from
 * Resources and can be held in a least-recently-played cache with a size limit. Music changes are
 * coroutines that ramp mixer parameters or crossfade two sources frame by frame, and the mute
 * toggles persist through PlayerPrefs as JSON. Further methods repair duplicate or zero sound ids
 * in the group data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Overrides of Audio; once Awake has run, this instance is what AudioLocator.GetAudio returns.
/// </summary>
public class AudioController : Audio
{
    #region Fields
    /// <summary>
    /// Values written to the exposed mixer parameters; -80 is the level used for off, and the
    /// others are the on levels per channel, with battle music at 0 rather than -3.
    /// </summary>
    private const float OffVolume = -80f;
    private const float MusicOnVolume = -3f;
    private const float BattleOnVolume = 0f;
    private const float EffectsOnVolume = -3f;
    private const float UiOnVolume = -3f;

    /// <summary>
    /// Must expose the float parameters VolumeEffects, VolumeMusic, VolumeUi, VolumeMainMusic and
    /// VolumeBattleMusic; Unity's SetFloat returns false and changes nothing for names that aren't
    /// exposed.
    /// </summary>
    [SerializeField]
    private AudioMixer mainMixer;
    [SerializeField]
    private AudioSource musicMainAudioSource;
    [SerializeField]
    private AudioSource musicBattleAudioSource;
    [SerializeField]
    private AudioSource soundEffectAudioSource;
    [SerializeField]
    private AudioSource uiEffectAudioSource;

    [SerializeField]
    private AudioMixerGroup musicAudioGroup;
    [SerializeField]
    private AudioMixerGroup effectAudioGroup;
    [SerializeField]
    private AudioMixerGroup uiAudioGroup;

    [SerializeField]
    private bool debugOutput;

    #region SerializeFields
    [Space(10)]
    [Header("Music blending")]
    [SerializeField]
    private float blendSpeed = 0.3f;

    /// <summary>
    /// Mirrors of the three toggles; they start true and only change through the property setters,
    /// which also write the mixer.
    /// </summary>
    private bool musicEnabledState = true;
    private bool effectsEnabledState = true;
    private bool uiEffectsEnabledState = true;
    #endregion

    #region Audio fading

    /// <summary>
    /// Multiplies blendSpeed for the channel or source being faded in, while offSpeedModifier does
    /// the same for the one faded out, so with the default 0.9 the fade-out takes about 3.7 seconds
    /// while the fade-in ends after 1.7.
    /// </summary>
    [SerializeField]
    [Range(0, 2)]
    private float inSpeedModifier = 2;
    [Range(0, 2)]
    [SerializeField]
    private float offSpeedModifier = 0.9f;
    #endregion

    #region AudioClips
    [Space(10)]
    [Header("AudioClip database")]
    [SerializeField]
    private List<SoundEffectGroup> soundEffectGroups = new List<SoundEffectGroup>();
    /// <summary>
    /// Filled once in Awake from soundEffectGroups, so later edits to the groups aren't reflected
    /// here; on duplicate ids the first SoundEffect in group order wins.
    /// </summary>
    private Dictionary<SoundId, SoundEffect> soundEffectDict = new Dictionary<SoundId, SoundEffect>();
    #endregion

    #region AudioClip Caching

    [Space(10f)]
    [Header("AudioClip Caching")]
    [SerializeField]
    private bool useAudioClipCache;
    [SerializeField]
    private int cacheSize = 30;
    [SerializeField]
    private float minTimeBetweenIdenticalSounds = 0.1f;
    [SerializeField]
    private bool doPreCacheAudioClips;

    /// <summary>
    /// Position of a SoundEffect as group index and index within that group's Sounds, plus its id;
    /// List.Contains compares these by value through the default struct equality.
    /// </summary>
    private struct SoundPos
    {
        public int GroupIndex;
        public int IndexInGroup;
        public uint SoundId;

        public SoundPos(int groupIndex, int indexInGroup, uint soundId)
        {
            GroupIndex = groupIndex;
            IndexInGroup = indexInGroup;
            SoundId = soundId;
        }
    }

    /// <summary>
    /// LastPlaytime is refreshed on each cache hit and decides which entry is evicted when the
    /// cache is full.
    /// </summary>
    private class CachedAudioClip
    {
        public SoundId Id;
        public float LastPlaytime;
        public AudioClip Clip;
    }

    private Dictionary<SoundId, CachedAudioClip> audioClipCache = new Dictionary<SoundId, CachedAudioClip>();
    #endregion

    /// <summary>
    /// Defaults to MainTheme, the enum's zero value, so SetGameMusic(MainTheme) before any other
    /// call returns without blending.
    /// </summary>
    private GameMusic currentMusic;
    /// <summary>
    /// Coroutine handles are kept so a new request can stop the previous one; the smoothSwitch
    /// fields describe the crossfade in progress so an interrupting call can finish it at once.
    /// </summary>
    private Coroutine blendMusicCoroutine;
    private Coroutine smoothSwitchAudioClipOnSourceCoroutine;
    private AudioSource smoothSwitchTempSource;
    private AudioSource smoothSwitchBlendInSource;
    private float smoothSwitchTargetVolume;

    #endregion Fields

    public enum GameMusic
    {
        MainTheme = 0,
        BattleTheme = 1
    }

    public float MinTimeBetweenIdenticalSounds
    {
        get { return minTimeBetweenIdenticalSounds; }
    }

    /// <summary>
    /// Setting any of the three toggles writes the matching mixer parameter immediately; SaveValues
    /// must be called separately to persist them.
    /// </summary>
    public override bool MusicEnabled
    {
        set
        {
            musicEnabledState = value;
            SetMusicMuteState(musicEnabledState);
        }
        get { return musicEnabledState; }
    }

    public override bool EffectsEnabled
    {
        set
        {
            effectsEnabledState = value;
            SetEffectMuteState(effectsEnabledState);
        }
        get { return effectsEnabledState; }
    }

    public override bool UiEffectsEnabled
    {
        set
        {
            uiEffectsEnabledState = value;
            SetUiSoundMuteState(uiEffectsEnabledState);
        }
        get { return uiEffectsEnabledState; }
    }

    #region MonoBehaviour Methods

    private void Awake()
    {
        // Keeps this object, and the temporary crossfade sources parented under it, across scene
        // loads.
        DontDestroyOnLoad(gameObject);
        Audio audio = this;
        // Registered first so AudioLocator.GetAudio returns this instance from here on.
        AudioLocator.Provide(audio);
        
        // Reads soundEffectGroups directly rather than the dictionary, so it doesn't depend on
        // FillSoundEffectDict having run.
        SetInitialMusicVolume(musicMainAudioSource, SoundEffect.SoundType.MainMusic);
        SetInitialMusicVolume(musicBattleAudioSource, SoundEffect.SoundType.BattleMusic);

        FillSoundEffectDict();
    }

    private void FillSoundEffectDict()
    {
        foreach (var group in soundEffectGroups)
        {
            foreach (var soundEffect in group.Sounds)
            {
                // UniqueSoundId is a uint cast to the SoundId enum, so enum values must match the
                // ids stored in the groups.
                var sound = (SoundId)soundEffect.UniqueSoundId;
                
                if (!soundEffectDict.ContainsKey(sound))
                {
                    soundEffectDict.Add(sound, soundEffect);
                }
                else
                {
                    // The duplicate is skipped; only a warning showing both entries is logged.
                    string msg = "Existing:\n" + soundEffectDict[sound].GetDetails() + "\nToAdd:\n" + soundEffect.GetDetails();
                    Debug.LogWarning("Unable to add duplicated Key to SoundEffectDict!\n" + msg);
                }
            }
        }
    }

    private void Start()
    {
        LoadValues();

        if (doPreCacheAudioClips)
            PreCacheAudioClips();
    }

    #endregion MonoBehaviour Methods

    #region Mute/Unmute Methods

    private void SetEffectMuteState(bool play)
    {
        mainMixer.SetFloat("VolumeEffects", play ? EffectsOnVolume : OffVolume);
    }

    /// <summary>
    /// When music is turned back on, both music sources restart from the beginning rather than
    /// resuming.
    /// </summary>
    private void SetMusicMuteState(bool play)
    {
        if (play)
        {
            if (musicMainAudioSource != null)
                musicMainAudioSource.time = 0;

            if (musicBattleAudioSource != null)
                musicBattleAudioSource.time = 0;
        }

        mainMixer.SetFloat("VolumeMusic", play ? MusicOnVolume : OffVolume);
    }

    private void SetUiSoundMuteState(bool play)
    {
        mainMixer.SetFloat("VolumeUi", play ? UiOnVolume : OffVolume);
    }

    #endregion

    #region Music

    /// <summary>
    /// Sets the source's start volume from the matching SoundEffect entry, clamped to 0..1; a
    /// missing source, clip or entry leaves the volume untouched.
    /// </summary>
    private void SetInitialMusicVolume(AudioSource audioSource, SoundEffect.SoundType type)
    {
        if (audioSource == null)
            return;

        if (audioSource.clip == null)
            return;

        var soundEffect = GetSoundEffectFromClipAndGroupInfo("Music", type, audioSource.clip);
        if (soundEffect == null)
            return;

        audioSource.volume = Mathf.Clamp(soundEffect.VolumeScale, 0f, 1f);
    }

    /// <summary>
    /// Linear search of groups named exactly groupName for an entry of soundType whose Path ends
    /// with the clip's name, e.g. Path 'Music/Theme' matches a clip named 'Theme'; returns the
    /// first hit or null.
    /// </summary>
    private SoundEffect GetSoundEffectFromClipAndGroupInfo(string groupName, SoundEffect.SoundType soundType, AudioClip clip)
    {
        foreach (SoundEffectGroup group in soundEffectGroups)
        {
            if (!group.GroupName.Equals(groupName))
                continue;

            foreach (SoundEffect effect in group.Sounds)
            {
                if (effect.Type != soundType)
                    continue;

                if (effect.Path.EndsWith(clip.name))
                    return effect;
            }
        }

        return null;
    }

    public override void SetGameMusic(GameMusic musicType)
    {
        // Already on this track, or a blend toward it is running, since BlendMusicVolume sets
        // currentMusic first.
        if (currentMusic == musicType)
            return;

        // Stopping the old blend midway works because the new one reads its start levels from the
        // mixer, so the fade continues from the current values.
        if (blendMusicCoroutine != null)
            StopCoroutine(blendMusicCoroutine);

        blendMusicCoroutine = StartCoroutine(BlendMusicVolume(musicType));
    }

    private IEnumerator BlendMusicVolume(GameMusic musicToEnable)
    {
        // Set before the first yield so an overlapping SetGameMusic call sees the target track
        // immediately.
        currentMusic = musicToEnable;

        float volumeMainMusic;
        mainMixer.GetFloat("VolumeMainMusic", out volumeMainMusic);
        float volumeMainMusicStart = volumeMainMusic;
        float volumeBattleMusic;
        mainMixer.GetFloat("VolumeBattleMusic", out volumeBattleMusic);
        float volumeBattleMusicStart = volumeBattleMusic;

        float volumeBattleMusicEnd;
        float volumeBattleMusicSpeedModifier;
        float volumeMainMusicEnd;
        float volumeMainMusicSpeedModifier;

        // The incoming track is rewound to its start; the outgoing one keeps playing while its
        // mixer level drops to OffVolume.
        if (musicToEnable == GameMusic.BattleTheme)
        {
            volumeBattleMusicEnd = BattleOnVolume;
            volumeBattleMusicSpeedModifier = inSpeedModifier;

            volumeMainMusicEnd = OffVolume;
            volumeMainMusicSpeedModifier = offSpeedModifier;

            musicBattleAudioSource.time = 0f;
        }
        else
        {
            volumeBattleMusicEnd = OffVolume;
            volumeBattleMusicSpeedModifier = offSpeedModifier;

            volumeMainMusicEnd = MusicOnVolume;
            volumeMainMusicSpeedModifier = inSpeedModifier;

            musicMainAudioSource.time = 0f;
        }

        float mainVolumeBlend = 0f;
        float battleVolumeBlend = 0f;

        // Each channel has its own progress because they move at different speeds; Mathf.Lerp
        // clamps t to 1, so the faster channel stays at its end level while the loop waits for the
        // slower one. With defaults, main fading out gains 0.27 per second and needs about 3.7
        // seconds, battle fading in gains 0.6 per second and arrives after about 1.7.
        while (mainVolumeBlend < 1 || battleVolumeBlend < 1)
        {
            mainVolumeBlend += Time.deltaTime * blendSpeed * volumeMainMusicSpeedModifier;
            battleVolumeBlend += Time.deltaTime * blendSpeed * volumeBattleMusicSpeedModifier;

            volumeMainMusic = Mathf.Lerp(volumeMainMusicStart, volumeMainMusicEnd, mainVolumeBlend);
            volumeBattleMusic = Mathf.Lerp(volumeBattleMusicStart, volumeBattleMusicEnd, battleVolumeBlend);

            mainMixer.SetFloat("VolumeMainMusic", volumeMainMusic);
            mainMixer.SetFloat("VolumeBattleMusic", volumeBattleMusic);
            yield return null;
        }
    }

    /// <summary>
    /// Hard switch without fading: the target source comes from the type argument, not the
    /// SoundEffect's own type, and the clip is loaded from Resources directly, bypassing the clip
    /// cache.
    /// </summary>
    public override void SwitchMusicClipAndPlay(SoundId soundId, GameMusic type)
    {
        SoundEffect sound = GetSoundEffectFromDict(soundId);

        if (sound == null)
        {
            Debug.LogWarning("Unable to play sound with SoundId '" + soundId + "', not found!");
            return;
        }
        
        AudioSource source = type == GameMusic.MainTheme ? musicMainAudioSource : musicBattleAudioSource;
        AudioClip clip = LoadAudioClipFromResources(sound.Path);

        if (clip == null)
        {
            Debug.LogWarning("Unable to play sound with id " + sound.UniqueSoundId + ", clip at path '" + sound.Path + "' not found!");
            return;
        }

        source.Stop();
        source.clip = clip;
        // VolumeScale is applied unclamped here, unlike in SetInitialMusicVolume.
        source.volume = sound.VolumeScale;
        source.Play();
    }

    /// <summary>
    /// Crossfades the source picked by the sound's type to the new clip: the current playback is
    /// copied onto a temporary AudioSource that fades out while the real source restarts with the
    /// new clip and fades in.
    /// </summary>
    public override void SmoothlySwitchMusicAudioClipOnSource(SoundId soundId)
    {
        SoundEffect sound = GetSoundEffectFromDict(soundId);

        if (sound == null)
        {
            Debug.LogWarning("Unable to switch to clip '" + soundId + "', SoundEffect is unknown!");
            return;
        }

        AudioSource source = GetAudioSource(sound.Type);

        if (source == null)
        {
            Debug.LogWarning("Unable to switch to clip '" + soundId + "', no AudioSource of type '" + sound.Type + "' found!");
            return;
        }

        AudioClip clip = LoadAudioClipFromResources(sound.Path);
        if (clip == null)
        {
            Debug.LogWarning("Unable to switch to clip '" + soundId + "', no AudioClip could be loaded at path '" + sound.Path + "'!");
            return;
        }

        // An unfinished earlier crossfade is cut short: its fade-in source jumps to the target
        // volume and its temporary source is destroyed. Once a finished crossfade has destroyed
        // its temp source, Unity's null comparison reports it as null, so this block is skipped
        // then.
        if (smoothSwitchAudioClipOnSourceCoroutine != null && smoothSwitchTempSource != null)
        {
            StopCoroutine(smoothSwitchAudioClipOnSourceCoroutine);
            smoothSwitchBlendInSource.volume = smoothSwitchTargetVolume;
            Destroy(smoothSwitchTempSource.gameObject);
        }

        // A silent source only gets the new clip; it isn't started.
        if (!source.isPlaying)
        {
            source.clip = clip;
            return;
        }

        // The copy takes clip, loop, time, volume, pitch and mixer group so the old sound
        // continues from the same position and routing.
        var tempSourceGo = new GameObject("SwitchAudioClipTempSource");
        var tempSource = tempSourceGo.AddComponent<AudioSource>();
        tempSource.clip = source.clip;
        tempSource.loop = source.loop;
        tempSource.time = source.time;
        tempSource.volume = source.volume;
        tempSource.pitch = source.pitch;
        tempSource.outputAudioMixerGroup = source.outputAudioMixerGroup;
        smoothSwitchTempSource = tempSource;
        smoothSwitchBlendInSource = source;
        // The fade-in ends at the old volume, not at the new sound's VolumeScale.
        smoothSwitchTargetVolume = tempSource.volume;

        // Parenting under this object keeps the temp source alive across scene loads along with
        // the controller.
        tempSourceGo.transform.SetParent(transform);

        tempSource.Play();
        source.Stop();
        source.clip = clip;
        source.volume = 0f;
        // The new clip plays at normal pitch even if the old one was pitched; the temp copy keeps
        // the old pitch.
        source.pitch = 1f;
        source.Play();

        smoothSwitchAudioClipOnSourceCoroutine = StartCoroutine(BlendAudioSourcesInOut(tempSource, source, true));
    }

    /// <summary>
    /// Moves sourceToBlendIn from its current volume up to the start volume of sourceToBlendOut,
    /// and sourceToBlendOut down to 0, each at its own rate; from a 0 start and an old volume of
    /// 0.8, after one second with defaults the new source is at 0.48 and the old at about 0.58.
    /// </summary>
    private IEnumerator BlendAudioSourcesInOut(AudioSource sourceToBlendOut, AudioSource sourceToBlendIn, bool destroyBlendOutSourceGo)
    {
        float volumeSourceToBlendInStart = sourceToBlendIn.volume;
        float volumeSourceToBlendOutStart = sourceToBlendOut.volume;

        float progressVolumeSourceToBlendIn = 0f;
        float progressVolumeSourceToBlendOut = 0f;

        while (progressVolumeSourceToBlendIn < 1 || progressVolumeSourceToBlendOut < 1)
        {
            progressVolumeSourceToBlendIn += Time.deltaTime * blendSpeed * inSpeedModifier;
            progressVolumeSourceToBlendOut += Time.deltaTime * blendSpeed * offSpeedModifier;

            sourceToBlendIn.volume = Mathf.Lerp(volumeSourceToBlendInStart, volumeSourceToBlendOutStart, progressVolumeSourceToBlendIn);
            sourceToBlendOut.volume = Mathf.Lerp(volumeSourceToBlendOutStart, 0f, progressVolumeSourceToBlendOut);

            yield return null;
        }

        // Unity defers Destroy until the end of the frame.
        if (destroyBlendOutSourceGo)
            Destroy(sourceToBlendOut.gameObject);

        yield return null;
    }

    #endregion Music

    #region Saving

    /// <summary>
    /// Reads the JSON written by SaveValues, with true passed as each flag's default; with no saved
    /// string nothing is applied and the mixer keeps its current levels.
    /// </summary>
    public override void LoadValues()
    {
        string serializedSoundSettingsData = PlayerPrefs.GetString("SoundSettings", string.Empty);

        if (!string.IsNullOrEmpty(serializedSoundSettingsData))
        {
            var sSettings = new JSONObject(serializedSoundSettingsData);
            bool data;

            sSettings.GetField(out data, "PlayMusic", true);
            // Assigned through the properties, not the fields, so each value also reaches the
            // mixer; enabling music this way also rewinds both music sources.
            MusicEnabled = data;

            sSettings.GetField(out data, "PlayEffects", true);
            EffectsEnabled = data;

            sSettings.GetField(out data, "PlayUiEffects", true);
            UiEffectsEnabled = data;
        }
    }

    /// <summary>
    /// Returns the serialized list itself, so caller edits change this controller's groups but not
    /// the dictionary built in Awake.
    /// </summary>
    public override List<SoundEffectGroup> GetSoundEffectGroupList()
    {
        return soundEffectGroups;
    }

    /// <summary>
    /// Stores the three toggles as one JSON string under the same PlayerPrefs key LoadValues reads.
    /// </summary>
    public override void SaveValues()
    {
        var toSave = new JSONObject();
        toSave.AddField("PlayMusic", MusicEnabled);
        toSave.AddField("PlayEffects", EffectsEnabled);
        toSave.AddField("PlayUiEffects", UiEffectsEnabled);

        PlayerPrefs.SetString("SoundSettings", toSave.ToString());
    }

    #endregion

    #region Sound effects

    public override void PlayDelayedSound(SoundId soundId, float delay, float overrideVolumeScale = -1)
    {
        // The delay coroutine runs on this component, so it ends without playing if the
        // controller's GameObject is deactivated or destroyed first.
        StartCoroutine(DelayedSoundPlay(soundId, delay, overrideVolumeScale));
    }

    private IEnumerator DelayedSoundPlay(SoundId soundId, float delay, float overrideVolumeScale = -1)
    {
        yield return new WaitForSeconds(delay);

        PlaySound(soundId, overrideVolumeScale);
    }

    public override void PlaySound(SoundId soundId, float overrideVolumeScale = -1)
    {
        // Extra debug log for the Achievement sound only.
        if (soundId == SoundId.Achievement)
            DebugController.Log(soundId + " played!");

        SoundEffect sound = GetSoundEffectFromDict(soundId);

        if (sound == null)
        {
            DebugController.LogWarning("Unable to play sound with SoundId '" + soundId + "', not found!");
            return;
        }

        // Entries with a PlayProbability of 1 or more always play; below that a random roll
        // decides.
        if (sound.PlayProbability < 1f)
        {
            if (!RollTwoFaceDiceWithChance(sound.PlayProbability))
                return;
        }

        PlaySoundEffect(sound, overrideVolumeScale);
    }

    private void PlaySoundEffect(SoundEffect soundEffect, float overrideVolumeScale)
    {
        // An override above -1 replaces the entry's scale, otherwise its absolute value is used;
        // any result of 0 or below becomes 1. No override with VolumeScale -0.5 gives 0.5,
        // VolumeScale 0 gives 1, and an override of 0 also gives 1.
        float volumeScale = overrideVolumeScale > -1f ? overrideVolumeScale : Mathf.Abs(soundEffect.VolumeScale);
        if (volumeScale <= 0)
            volumeScale = 1f;

        // Throttles repeats of the same entry; LastPlayTime lives on the shared SoundEffect object
        // and is stamped below only after a successful play.
        if (!soundEffect.MinReplayTimePassed(minTimeBetweenIdenticalSounds))
        {
            return;
        }

        //load audioclip
        AudioClip clip = GetAudioClip((SoundId)soundEffect.UniqueSoundId);

        if (clip == null)
        {
            DebugController.LogWarning("Unable to play sound at path '" + soundEffect.Path + "', file not found!");
            return;
        }

        // Each type has its own source, and PlayOneShot lets several effects overlap on it; a type
        // without a source plays nothing and doesn't stamp LastPlayTime.
        AudioSource source = GetAudioSource(soundEffect.Type);
        if (source)
        {
            source.PlayOneShot(clip, volumeScale);

            soundEffect.LastPlayTime = Time.time;
        }
    }

    /// <summary>
    /// Maps a sound type to its serialized source; any other type yields null.
    /// </summary>
    private AudioSource GetAudioSource(SoundEffect.SoundType type)
    {
        switch (type)
        {
            case SoundEffect.SoundType.Effect:
                return soundEffectAudioSource;
            case SoundEffect.SoundType.Ui:
                return uiEffectAudioSource;
            case SoundEffect.SoundType.BattleMusic:
                return musicBattleAudioSource;
            case SoundEffect.SoundType.MainMusic:
                return musicMainAudioSource;
        }

        return null;
    }

    /// <summary>
    /// Warns and returns null for unknown ids; callers handle the null.
    /// </summary>
    private SoundEffect GetSoundEffectFromDict(SoundId soundId)
    {
        if (soundEffectDict.ContainsKey(soundId))
            return soundEffectDict[soundId];

        DebugController.LogWarning("SoundEffectDict does not contain the requested SoundId '" + soundId + "'!");
        return null;
    }

    public override AudioClip GetAudioClip(SoundId soundId)
    {
        return LoadAudioClip(soundId);
    }

    /// <summary>
    /// Builds a window of width chanceForSideA around a first random value, slides it back inside
    /// 0..1 if it sticks out, then succeeds when a second random value falls inside. The window
    /// keeps that width within 0..1, so success matches the chance. Chance 0.4 with first roll 0.9
    /// gives 0.7..1.1, moved to 0.6..1.0; first roll 0.1 gives -0.1..0.3, moved to 0..0.4.
    /// </summary>
    private bool RollTwoFaceDiceWithChance(float chanceForSideA)
    {
        var diceRoll = UnityEngine.Random.Range(0f, 1f);

        float high = diceRoll + chanceForSideA / 2;
        float low = diceRoll - chanceForSideA / 2;

        if (high > 1f)
        {
            high = 1f;
            low = high - chanceForSideA;
        }
        if (low < 0f)
        {
            high = chanceForSideA;
            low = 0f;
        }

        var diceRollPlusAdd = UnityEngine.Random.Range(0f, 1f);
        return low <= diceRollPlusAdd && diceRollPlusAdd <= high;
    }

    #endregion

    #region Manual Methods (Inspector)
    /// <summary>
    /// Always one above the current maximum over all groups, so an empty database yields 1; the
    /// maximum is recomputed on every call, so consecutive assignments keep counting up.
    /// </summary>
    private uint GetNextSoundId()
    {
        return GetMaxUsedSoundId() + 1;
    }

    private uint GetMaxUsedSoundId()
    {
        uint max = 0;
        foreach (var group in soundEffectGroups)
        {
            foreach (var soundEffect in group.Sounds)
            {
                if (soundEffect.UniqueSoundId > max)
                    max = soundEffect.UniqueSoundId;
            }
        }

        return max;
    }

    /// <summary>
    /// Treats id 0 as unassigned and gives it a fresh id, then renumbers duplicates; returns true
    /// if any id changed.
    /// </summary>
    public bool ValideUniqueSoundIds()
    {
        bool invalidIdFound = false;

        foreach (var group in soundEffectGroups)
        {
            foreach (var soundEffect in group.Sounds)
            {
                if (soundEffect.UniqueSoundId == 0)
                {
                    soundEffect.UniqueSoundId = GetNextSoundId();
                    invalidIdFound = true;
                }
            }
        }

        var duplicates = GetIdDuplicates(soundEffectGroups);
        if (duplicates.Count == 0)
            return invalidIdFound; 

        FixDuplicatedSoundIds(ref duplicates);
        return true;
    }

    /// <summary>
    /// Compares every sound with every other across all groups and collects, per shared id, the
    /// positions using it. Each pair is found twice and AddDuplicate drops repeats. Because the
    /// loops run in group order, each list starts with the earliest occurrence of its id. Positions
    /// index into the list passed in, while FixDuplicatedSoundIds applies them to
    /// soundEffectGroups, so both must be the same list.
    /// </summary>
    List<List<SoundPos>> GetIdDuplicates(List<SoundEffectGroup> listOfSoundEffectGroups)
    {
        var duplicates = new List<List<SoundPos>>(); 

        for (int i = 0; i < listOfSoundEffectGroups.Count; i++)
        {
            for (int j = 0; j < listOfSoundEffectGroups[i].Sounds.Count; j++)
            {
                for (int k = 0; k < listOfSoundEffectGroups.Count; k++)
                {
                    for (int l = 0; l < listOfSoundEffectGroups[k].Sounds.Count; l++)
                    {
                        if (i == k && j == l) //compared with itself, skip
                            continue;
                            
                        if (listOfSoundEffectGroups[i].Sounds[j].UniqueSoundId != listOfSoundEffectGroups[k].Sounds[l].UniqueSoundId)
                            continue;

                        AddDuplicate(ref duplicates, listOfSoundEffectGroups[i].Sounds[j].UniqueSoundId, i, j);
                        AddDuplicate(ref duplicates, listOfSoundEffectGroups[k].Sounds[l].UniqueSoundId, k, l);
                    }
                }
            }
        }

        return duplicates;
    }
    
    private void AddDuplicate(ref List<List<SoundPos>> duplicates, uint soundId, int groupIndex, int indexInGroup)
    {
        var list = GetOrCreateListForDuplicatesBySoundId(ref duplicates, soundId);

        var newPos = new SoundPos(groupIndex, indexInGroup, soundId);
        if (!list.Contains(newPos))
        {
            list.Add(newPos);
        }
    }

    /// <summary>
    /// Finds the list already holding this id by scanning every entry, or appends an empty one.
    /// </summary>
    private List<SoundPos> GetOrCreateListForDuplicatesBySoundId(ref List<List<SoundPos>> duplicates, uint soundId)
    {
        foreach (var listDuplicate in duplicates)
        {
            foreach (var soundPos in listDuplicate)
            {
                if (soundId == soundPos.SoundId)
                    return listDuplicate;
            }
        }

        var newList = new List<SoundPos>();
        duplicates.Add(newList);
        return newList;
    }
    
    /// <summary>
    /// Keeps the first, earliest position of each id and gives every later one GetNextSoundId,
    /// which rises after each assignment. With TestIdValidation's data (maximum 11), the id 1 copy
    /// at {2;3} becomes 12, the id 2 copies at {0;2} and {1;0} become 13 and 14, the id 7 copy 15
    /// and the id 5 copy 16.
    /// </summary>
    private void FixDuplicatedSoundIds(ref List<List<SoundPos>> duplicateGroups)
    {
        foreach (var duplicateGroup in duplicateGroups)
        {
            //ignore first occurrance, only generate new ids for other elements
            for (int i = 1; i < duplicateGroup.Count; i++)
            {
                var soundPos = duplicateGroup[i];
                soundEffectGroups[soundPos.GroupIndex].Sounds[soundPos.IndexInGroup].UniqueSoundId = GetNextSoundId();
            }
        }
    }

    /// <summary>
    /// Replaces soundEffectGroups with three hand-built groups, prints the duplicate positions per
    /// id, renumbers them and prints the new ids; this instance's real group data is gone
    /// afterwards.
    /// </summary>
    private void TestIdValidation()
    {
        List<SoundEffectGroup> groups = new List<SoundEffectGroup>();

        var group01 = new SoundEffectGroup();
        group01.GroupName = "Ui";
        group01.Sounds =
        new List<SoundEffect>()
        {
            new SoundEffect()
            {
                UniqueSoundId = 1
            },
            new SoundEffect()
            {
                UniqueSoundId = 2
            },
            new SoundEffect()
            {
                UniqueSoundId = 2
            },
            new SoundEffect()
            {
                UniqueSoundId = 4
            },
            new SoundEffect()
            {
                UniqueSoundId = 7
            },
            new SoundEffect()
            {
                UniqueSoundId = 9
            }
        };
        groups.Add(group01);

        var group02 = new SoundEffectGroup();
        group02.GroupName = "Hero";
        group02.Sounds =
        new List<SoundEffect>()
        {
            new SoundEffect()
            {
                UniqueSoundId = 2
            },
            new SoundEffect()
            {
                UniqueSoundId = 3
            },
            new SoundEffect()
            {
                UniqueSoundId = 5
            },
            new SoundEffect()
            {
                UniqueSoundId = 7
            },
            new SoundEffect()
            {
                UniqueSoundId = 10
            }
        };
        groups.Add(group02);

        var group03 = new SoundEffectGroup();
        group03.GroupName = "Effect";
        group03.Sounds =
        new List<SoundEffect>()
        {
            new SoundEffect()
            {
                UniqueSoundId = 5
            },
            new SoundEffect()
            {
                UniqueSoundId = 8
            },
            new SoundEffect()
            {
                UniqueSoundId = 11
            },
            new SoundEffect()
            {
                UniqueSoundId = 1
            },
        };
        groups.Add(group03);

        this.soundEffectGroups = groups;

        var duplicates = GetIdDuplicates(this.soundEffectGroups);
        foreach (var duplicateList in duplicates)
        {
            SoundPos test = duplicateList[0];
            print(soundEffectGroups[test.GroupIndex].
                Sounds[test.IndexInGroup].UniqueSoundId + " = {" + PrintList(duplicateList) + "}");
        }

        FixDuplicatedSoundIds(ref duplicates);

        foreach (var duplicateList in duplicates)
        {
            // SoundPos.SoundId still holds the old id, so each line pairs the old id with the new
            // values read from the groups.
            print(duplicateList[0].SoundId + " = {" + PrintNewIdDetails(duplicateList) + "}");
        }
    }

    string PrintNewIdDetails(List<SoundPos> groupsWithPrevouslySameId)
    {
        string result = string.Empty;
        for (int i = 0; i < groupsWithPrevouslySameId.Count; i++)
        {
            var currentPos = groupsWithPrevouslySameId[i];
            result += "{" + currentPos.GroupIndex + ";" + currentPos.IndexInGroup + "} = [" + soundEffectGroups[currentPos.GroupIndex].
                Sounds[currentPos.IndexInGroup].UniqueSoundId + "]";

            if (i + 1 < groupsWithPrevouslySameId.Count)
                result += "; ";
        }

        return result;
    }

    string PrintList(List<SoundPos> list)
    {
        string result = string.Empty;
        for (int i = 0; i < list.Count; i++)
        {
            result += "{" + list[i].GroupIndex + ";" + list[i].IndexInGroup + "}";

            if (i + 1 < list.Count)
                result += "; ";
        }

        return result;
    }

    public override AudioMixer GetAudioMixer()
    {
        return mainMixer;
    }

    public override AudioMixerGroup GetMusicAudioGroup()
    {
        return musicAudioGroup;
    }

    public override AudioMixerGroup GetEffectAudioGroup()
    {
        return effectAudioGroup;
    }

    public override AudioMixerGroup GetUiAudioGroup()
    {
        return uiAudioGroup;
    }
    #endregion

    #region Caching

    /// <summary>
    /// Loads every entry flagged PreCacheSound into the cache, whether or not useAudioClipCache is
    /// set; missing files are only logged.
    /// </summary>
    private void PreCacheAudioClips()
    {
        foreach (var group in soundEffectGroups)
        {
            foreach (var soundEffect in group.Sounds)
            {
                if (!soundEffect.PreCacheSound)
                    continue;

                var sound = (SoundId)soundEffect.UniqueSoundId;
                AudioClip clip = LoadAudioClipFromResources(soundEffect.Path);
                if (clip != null)
                    AddAudioClipToCache(sound, clip);
                else
                    Debug.LogWarning("Unable to Cache Sound '" + soundEffect.UniqueName + "' with id " + soundEffect.UniqueSoundId
                        + ", nothing found on defined path!");
            }
        }

        if (debugOutput)
            Debug.Log(audioClipCache.Count + " AudioClips have been Pre-Cached!");

        //set the max cachesize to value higher than pre-cached clips if needed
        if (audioClipCache.Count >= cacheSize)
        {
            if (debugOutput)
                Debug.LogWarning("Pre-Caching AudioClips exceeded set max CacheSize of " + cacheSize
                    + " with a total of " + audioClipCache.Count + " entries. Size increased by 20% for now!");
            // Example: 30 pre-cached clips with cacheSize 30 give a new cacheSize of 36, leaving
            // room for clips loaded on demand.
            cacheSize = Mathf.RoundToInt(audioClipCache.Count * 1.2f);
        }
    }

    /// <summary>
    /// Releases each cached clip's audio data before emptying the dictionary.
    /// </summary>
    private void ClearWholeAudioClipCache()
    {
        foreach (CachedAudioClip c in audioClipCache.Values)
        {
            c.Clip.UnloadAudioData();
        }
        audioClipCache.Clear();
    }

    /// <summary>
    /// A cache hit refreshes the entry's LastPlaytime, which makes eviction least-recently-used; on
    /// a miss the clip is loaded from Resources and, with caching on, added after making room.
    /// </summary>
    private AudioClip LoadAudioClip(SoundId soundId)
    {
        if (useAudioClipCache && audioClipCache.ContainsKey(soundId))
        {
            audioClipCache[soundId].LastPlaytime = Time.time;
            return audioClipCache[soundId].Clip;
        }

        SoundEffect sound = GetSoundEffectFromDict(soundId);

        if (sound == null)
        {
            Debug.LogWarning("Unable to play sound with SoundId '" + soundId + "', not found!");
            return null;
        }

        AudioClip clip = LoadAudioClipFromResources(sound.Path);

        if (clip == null)
        {
            Debug.LogWarning("Unable to play sound at path '" + sound.Path + "', file not found!");
            return null;
        }

        if (!useAudioClipCache)
            return clip;

        // Evicts before adding so Count never exceeds cacheSize: with cacheSize 30 and 30 entries,
        // one is removed and the new clip becomes the 30th.
        if (audioClipCache.Count + 1 > cacheSize)
        {
            SoundId longestNotUsedClip = GetLongestNotPlayedSoundId();
            // MainTheme is GetLongestNotPlayedSoundId's not-found value; then the clip is returned
            // without being cached.
            if (longestNotUsedClip == SoundId.MainTheme)
            {
                Debug.LogWarning("Error determining longest not played AudioClip, to add new Clip to cache!");
                return clip;
            }

            RemoveAudioClipFromCache(longestNotUsedClip);
        }

        AddAudioClipToCache(soundId, clip);

        return clip;
    }

    private void AddAudioClipToCache(SoundId soundId, AudioClip audioClip)
    {
        if (!audioClipCache.ContainsKey(soundId))
        {
            audioClipCache.Add(soundId, new CachedAudioClip()
            {
                Id = soundId,
                Clip = audioClip,
                LastPlaytime = Time.time
            });

            if (debugOutput)
                Debug.Log("New AudioClip '" + soundId + "' cached, new Cache-Size: (" + audioClipCache.Count + "/" + cacheSize + ")");
        }
        else
            Debug.LogWarning("Unable to Add Sound '" + soundId + "' to Sound-Cache, it's already cached!");
    }

    /// <summary>
    /// Only drops the dictionary entry; unlike ClearWholeAudioClipCache it doesn't call
    /// UnloadAudioData.
    /// </summary>
    private void RemoveAudioClipFromCache(SoundId soundId)
    {
        if (debugOutput)
            Debug.Log("Sound-Cache full, removing longest time not used AudioClip " + soundId);

        if (audioClipCache.ContainsKey(soundId))
            audioClipCache.Remove(soundId);
        else
            Debug.LogWarning("Unable to Remove Sound '" + soundId + "' from Sound-Cache, it's not cached!");
    }

    /// <summary>
    /// Scans all entries for the smallest LastPlaytime; on ties the first in dictionary enumeration
    /// wins, and an empty cache yields the MainTheme default.
    /// </summary>
    private SoundId GetLongestNotPlayedSoundId()
    {
        SoundId soundId = SoundId.MainTheme;
        float min = float.PositiveInfinity;

        foreach (var clip in audioClipCache.Values)
        {
            if (clip.LastPlaytime < min)
            {
                soundId = clip.Id;
                min = clip.LastPlaytime;
            }
        }

        return soundId;
    }

    private AudioClip LoadAudioClipFromResources(string path)
    {
        // Path is relative to a Resources folder, without file extension; null comes back when no
        // AudioClip is found there.
        return Resources.Load<AudioClip>(path);
    }
    #endregion
}
