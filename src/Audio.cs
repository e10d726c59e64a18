/*
 * An abstract Unity component declaring the audio operations callers use: playing effects by id
 * now or after a delay, choosing and switching music, toggling music, effect and UI sound, saving
 * and loading those settings, and reaching the mixer, its groups and clips. Subclasses supply all
 * behaviour; this type holds no state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public abstract class Audio : MonoBehaviour
{
    public enum PlayMode { PlayRandom, PlayAll }

    /// <summary>
    /// When callers omit overrideVolumeScale it arrives as -1; each subclass decides how to read
    /// that value.
    /// </summary>
    public abstract void PlaySound(SoundId soundId, float overrideVolumeScale = -1);
    public abstract void PlayDelayedSound(SoundId soundId, float delay, float overrideVolumeScale = -1);
    public abstract void SetGameMusic(AudioController.GameMusic musicType);

    public abstract bool MusicEnabled { get; set; }
    public abstract bool EffectsEnabled { get; set; }
    public abstract bool UiEffectsEnabled { get; set; }

    public abstract void SaveValues();
    public abstract void LoadValues();

    public abstract List<SoundEffectGroup> GetSoundEffectGroupList();
    public abstract void SwitchMusicClipAndPlay(SoundId soundId, AudioController.GameMusic battleTheme);
    public abstract AudioMixer GetAudioMixer();
    public abstract AudioMixerGroup GetMusicAudioGroup();
    public abstract AudioMixerGroup GetEffectAudioGroup();
    public abstract AudioMixerGroup GetUiAudioGroup();
    public abstract AudioClip GetAudioClip(SoundId soundId);
    public abstract void SmoothlySwitchMusicAudioClipOnSource(SoundId soundId);
}
