/*
 * Per-use settings for playing one sound: which ID, a volume override, and a delay in seconds.
 */
using System;
using UnityEngine;

[Serializable]
public class SoundProperty
{
	[Tooltip("Identifier for Sound to play")]
	public SoundId Id;

	[Tooltip("Value will override volume defined for AudioClip of this SoundId")]
	public float VolumeScaleOverride;

	[Tooltip("Seconds to wait, till sound will played")]
	public float Delay;
}
