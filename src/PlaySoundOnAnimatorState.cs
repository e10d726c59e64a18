/*
 * Animator state behaviour that plays configured sounds when one chosen state-machine callback
 * fires. Each of the four overridden callbacks calls the base method and then plays only if its
 * event matches stateEvent. Playing fetches the audio service from AudioLocator at that moment. It
 * then plays either every sound or one picked at random, each immediately or after its delay.
 */
using UnityEngine;

public class PlaySoundOnAnimatorState : StateMachineBehaviour
{
	public enum StateEvent
	{
		OnStateEnter,
		OnStateExit,
		OnStateMachineEnter,
		OnStateMachineExit
	}

	[SerializeField]
	private SoundProperty[] sounds;
	[SerializeField]
	private Audio.PlayMode playMode;
	[SerializeField]
	private StateEvent stateEvent;
	private Audio audioSystem;

	// ---------------------- Methods -------------------------

	private void PlaySound()
	{
		if (sounds.Length == 0)
			return;

		// Fetched fresh on each play rather than cached when the behaviour is created.
		audioSystem = AudioLocator.GetAudio();

		switch (playMode)
		{
		case Audio.PlayMode.PlayAll:
			foreach (SoundProperty sp in sounds)
				PlaySound(sp);
			break;
		case Audio.PlayMode.PlayRandom:
			// Random.Range with int arguments excludes the upper bound, so any index from 0 to
			// Length - 1 can be picked.
			PlaySound(sounds[Random.Range(0, sounds.Length)]);
			break;
		}
	}

	private void PlaySound(SoundProperty sound)
	{
		// A zero or negative delay plays at once; the volume override is passed through unchanged
		// either way.
		if (sound.Delay <= 0f)
			audioSystem.PlaySound(sound.Id, sound.VolumeScaleOverride);
		else
			audioSystem.PlayDelayedSound(sound.Id, sound.Delay, sound.VolumeScaleOverride);
	}

	// -------------------- Unity-Methods ------------------------

	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		base.OnStateEnter(animator, stateInfo, layerIndex);

		if (stateEvent == StateEvent.OnStateEnter)
			PlaySound();
	}

	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		base.OnStateExit(animator, stateInfo, layerIndex);

		if (stateEvent == StateEvent.OnStateExit)
			PlaySound();
	}

	override public void OnStateMachineEnter(Animator animator, int stateMachinePathHash)
	{
		base.OnStateMachineEnter(animator, stateMachinePathHash);

		if (stateEvent == StateEvent.OnStateMachineEnter)
			PlaySound();
	}

	override public void OnStateMachineExit(Animator animator, int stateMachinePathHash)
	{
		base.OnStateMachineExit(animator, stateMachinePathHash);

		if (stateEvent == StateEvent.OnStateMachineExit)
			PlaySound();
	}
}
