/*
 * Plays the configured sounds each time the component is enabled, using the same play-all or
 * play-one-at-random and delay rules as the animator-state version.
 */
using UnityEngine;

public class PlaySoundOnEnable : MonoBehaviour
{
	[SerializeField]
	private SoundProperty[] sounds;
	[SerializeField]
	private Audio.PlayMode playMode;
	private Audio audioSystem;

	// ---------------------- Methods -------------------------

	private void PlaySound()
	{
		if (sounds.Length == 0)
			return;

		audioSystem = AudioLocator.GetAudio();

		switch (playMode)
		{
			case Audio.PlayMode.PlayAll:
				foreach (SoundProperty sp in sounds)
					PlaySound(sp);
				break;
			case Audio.PlayMode.PlayRandom:
				// Only one randomly chosen sound plays in this mode.
				PlaySound(sounds[Random.Range(0, sounds.Length)]);
				break;
		}
	}

	private void PlaySound(SoundProperty sound)
	{
		// Sounds with a positive delay go through PlayDelayedSound; all others play immediately.
		if (sound.Delay <= 0f)
			audioSystem.PlaySound(sound.Id, sound.VolumeScaleOverride);
		else
			audioSystem.PlayDelayedSound(sound.Id, sound.Delay, sound.VolumeScaleOverride);
	}
	// -------------------- Unity-Methods ------------------------
	private void OnEnable()
	{
		audioSystem = AudioLocator.GetAudio();

		PlaySound();
	}
}
