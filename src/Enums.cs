/*
 * Holds the game's shared enumerations and one constant as nested types inside a MonoBehaviour
 * that has no members of its own.
 */
using UnityEngine;

public class Enums : MonoBehaviour 
{
	/// <summary>
	/// No explicit numbers, so declaration order sets each value and Walking is the default zero.
	/// </summary>
	public enum AIMoveState
	{
		Walking,
		Collecting,
		FindTarget,
		FollowTarget,
		Escape
	}

	public enum Platform
	{
		Android,
		Apple,
		Unknown
	}

	public enum UnlockType
	{
		Gold,
		Rubies,
		Level
	}

	/// <summary>
	/// Values are numbered explicitly and skip 4 and 10; reusing a number would make two categories
	/// compare equal.
	/// </summary>
	public enum IABCategory
	{
		Unknown = 0,
        Goldpack = 1,
        Rubypack = 2,
        Special = 3,

        FreeCoin = 5,
        FreeRubies = 6,

        Pack = 7,
        Legions = 8,
        LegionLimit = 9,

        
        Heroes = 11,
		BuffXp = 12,
		BuffGold = 13,
        BuffAttack = 14,
        BuffDefense = 15,
        BuffSpeed = 16,
        BuffEnergy = 17,
        
        InappBuff = 18
		
	}

    public enum IabItemTag
    {
        None = 0,
		BestPrice = 1,
		Popular = 2,
		Save = 3,
		Bonus = 4,
		Gifted = 5
    }

	public enum IabShopType
	{
		Currency = 0,
		Legions = 1,
		Buffs = 2,
		Packages = 3,
	}
	
    /// <summary>
    /// None comes first, so an unset field reads as None.
    /// </summary>
    public enum NationType
    {
        None,
        Vikings, 
        Romans
    }

	public enum SkillType
	{
		None,
		Active,
		Passive
	}

    /// <summary>
    /// 20 to 23 are the object kinds with Successful appended and 30 to 33 the same kinds without
    /// it, so each value is 10 less than its counterpart.
    /// </summary>
    public enum UIIngameFeedback
    {
        RangeAttack = 1,
        HeroRangeAttack = 2,
        HeroAbility = 3,

        Invulnerable = 4,
        LowEnergy = 5,
		Invisible = 6,
		SlowDown = 7,
		Split = 8,
        ConquerBuffSuccessful = 20,
        ConquerCampSuccessful = 21,
        ConquerRunestoneSuccessful = 22,
        ConquerTreasureSuccessful = 23,
        ConquerBuff = 30,
        ConquerCamp = 31,
        ConquerRunestone = 32,
        ConquerTreasure = 33,

		Idle = 99
    
    }

	/// <summary>
	/// Split also appears in UIIngameFeedback, but the two enums give it different values.
	/// </summary>
	public enum ArmyFormation
	{
		Circle,
		Wedge,
		Square,
		Split
	}
	

	public enum Quality
	{
		High,
		Medium,
		Low
	}

	public enum AppState
	{
		Live,
		Review,
		Debug
	}

    public enum TutorialCharacter
    {
        SoldierNeutral = 0,
        SoldierHappy = 1,
        SoldierWorried = 2,

        Hunir = 3,
        HunirBeaten = 4,

        Nurgrim = 5
    }

	public enum EffectType
	{
        None = 0,
		MovementBoost = 1,
		DefenseBoost = 2,
		AttackBoost = 3,
		ArcheryAttackBoost = 4,
		EnergyReduce = 5,
		WildStrike = 6,
		ProtectiveShield = 7,
		LightningStrike = 8,
        ZoomBoost = 9
	}

	/// <summary>
	/// TutorialController.CurrentTutorialStep once the tutorial is done.
	/// </summary>
	public static class TutorialPart
	{
		public const int None = 6;
	}

	public enum HintType
	{
		None = 0,
		Attack = 1,
		Energy = 2,
	}

    /// <summary>
    /// Its buff members use different numbers from the matching IABCategory members, for example
    /// BuffXp is 7 here and 12 there, so a plain cast between them maps to the wrong member.
    /// </summary>
    public enum InappShopFilter
	{
		All = 0,
        InappSpecials = 1,
		InappRubies = 2,
		InappGold = 3,
		InappHeroes = 4,
		InappBuffs = 5,
        InappLegions = 6,
		BuffXp = 7,
		BuffGold = 8,
		BuffAttack = 9,
		BuffDefense = 10,
		BuffSpeed = 11,
		BuffEnergy = 12,
		BuffCombo = 13,
	}
}
