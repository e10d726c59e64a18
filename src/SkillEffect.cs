/*
 * Holds one skill effect's type, value and time, built from a JSON object by ParseSkillEffect.
 */
using System;

using Photon;

public class SkillEffect
{
	public Enums.EffectType EffectType;
	public int EffectValue;
	public int EffectTime;

	/// <summary>
	/// Parse the specified jsonEffect.
	/// </summary>
	/// <param name="jsonEffect">Json effect.</param>
	public static SkillEffect ParseSkillEffect (JSONObject jsonEffect)
	{
		// EffectValue and EffectTime fall back to 0 when their fields are missing.
		SkillEffect skillEffect = new SkillEffect ();
		
		//SkillEffectType
		string effectType = string.Empty;
		jsonEffect.GetField(out effectType, "EffectType", "None");
		// A missing EffectType falls back to the name None; a name that is not an enum member
		// makes Enum.Parse throw ArgumentException.
		skillEffect.EffectType = (Enums.EffectType)Enum.Parse(typeof(Enums.EffectType), effectType);
		
		//SkillEffectValue
		jsonEffect.GetField (out skillEffect.EffectValue, "EffectValue", 0);
		
		//SkillEffectTime
		jsonEffect.GetField (out skillEffect.EffectTime, "EffectTime", 0);

		return skillEffect;
	}
}
