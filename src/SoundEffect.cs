/*
 * Serializable settings for one sound: its name and numeric ID, category, clip path, volume and
 * play probability, plus the last time it played. MinReplayTimePassed allows a replay when the
 * sound has never played or when at least the given number of seconds has passed since
 * LastPlayTime.
 */
using System;
using UnityEngine;

[Serializable]
public class SoundEffect
{
	public enum SoundType
	{
		Effect,
		Ui,
		MainMusic,
		BattleMusic
	}

	public string UniqueName;
	public uint UniqueSoundId;
	public SoundType Type;
	public bool PreCacheSound;
	public string Path;

	[Tooltip("Volume for effects (non-loop) has to be [0...n], n can be >1\nVolume of music has to be between [0...1]")]
	public float VolumeScale = 1;
	[Range(0,1)]
	public float PlayProbability = 1.0f;
	[HideInInspector]
	public float? LastPlayTime;

	public string GetDetails()
	{
		string details = "UniqueName: " + UniqueName + "\n";
		details += "UniqueSoundId: " + UniqueSoundId + "(" + (SoundId)UniqueSoundId + "\n";
		details += "SoundType: " + Type + "\n";
		return details;
	}

	public bool MinReplayTimePassed(float minTimeBetweenPlays)
	{
		// Example: last played at 10.0, now 10.3, minimum 0.5: 0.3 < 0.5, so the result is false.
		return (LastPlayTime == null || Time.time - LastPlayTime >= minTimeBetweenPlays);
	}
}
