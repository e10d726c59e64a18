/*
 * A named list of sound effects, serializable for the inspector.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class SoundEffectGroup
{
	public string GroupName;
	public List<SoundEffect> Sounds = new List<SoundEffect>();
}
