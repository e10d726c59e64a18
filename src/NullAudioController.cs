/*
 * Audio implementation that does nothing: every play, music-switch, save and load call returns
 * without effect. Every getter for mixers, groups, clips and sound-group lists returns null. The
 * enabled flags are plain auto-properties, so values set on them are stored and read back but
 * change nothing.
 */
using UnityEngine;
using UnityEngine.Audio;

// Child-Class NullAudioController
public class NullAudioController : Audio
{
	public override void PlaySound(SoundId soundId, float overrideVolumeScale = -1)
	{
		// no one gets played
	}

	public override void PlayDelayedSound(SoundId soundId, float delay, float overrideVolumeScale = -1)
	{
		// no one gets played
	}

	public override void SwitchMusicClipAndPlay(SoundId soundId, AudioController.GameMusic battleTheme)
	{
		// no one gets played
	}

	// --------------- Getters/Setters -----------------

	public override AudioMixer GetAudioMixer()
	{
		// Callers that use the returned mixer or groups must handle null.
		return null;
	}

	public override AudioMixerGroup GetMusicAudioGroup()
	{
		return null;
	}

	public override AudioMixerGroup GetEffectAudioGroup()
	{
		return null;
	}

	public override AudioMixerGroup GetUiAudioGroup()
	{
		return null;
	}

	public override AudioClip GetAudioClip(SoundId soundId)
	{
		return null;
	}

	public override void SmoothlySwitchMusicAudioClipOnSource(SoundId soundId)
	{
	}

	public override void SetGameMusic(AudioController.GameMusic musicType)
	{
		
	}

	public override bool MusicEnabled { get; set; }

	public override bool EffectsEnabled { get; set; }

	public override bool UiEffectsEnabled { get; set; }

	public override void SaveValues()
	{
	}

	public override void LoadValues()
	{
	}

	public override System.Collections.Generic.List<SoundEffectGroup> GetSoundEffectGroupList()
	{
		return null;
	}
}
