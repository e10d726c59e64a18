/*
 * Maps hero identifiers to fixed sets of sound IDs for selection, equipping, move orders, skill
 * use and level-up. The int overload first checks the value against Hero.HeroIds and then defers
 * to the enum overload, whose switch covers three heroes. Any other value logs a warning and
 * returns null. Every call for the same hero returns the same static instance, so a change one
 * caller makes is seen by all later callers.
 */
using static Enums;

public class HeroSounds
{

    private static readonly HeroSoundSet BjoernSoundSet = new HeroSoundSet
    {
        Selected = SoundId.HeroBjornSelect,
        Equipt = SoundId.HeroBjornEquip,
        MoveOrders =
            new[]
            {
                SoundId.HeroBjornTap01,
                SoundId.HeroBjornTap02,
                SoundId.HeroBjornTap03,
                SoundId.HeroBjornTap04
            },
        Skill = SoundId.HeroBjornSkill,
        LevelUp = SoundId.HeroBjornLevelUp
    };


    private static readonly HeroSoundSet NurgrimSoundSet = new HeroSoundSet
    {
        Selected = SoundId.HeroNurgrimSelect,
        Equipt = SoundId.HeroNurgrimEquip,
        MoveOrders =
            new[]
            {
                SoundId.HeroNurgrimTap01,
                SoundId.HeroNurgrimTap02,
                SoundId.HeroNurgrimTap03,
                SoundId.HeroNurgrimTap04
            },
        Skill = SoundId.HeroNurgrimSkill,
        LevelUp = SoundId.HeroNurgrimLevelUp
    };

    private static readonly HeroSoundSet MjoelnarSoundSet = new HeroSoundSet
    {
        Selected = SoundId.HeroMjolnarSelect,
        Equipt = SoundId.HeroMjolnarEquip,
        MoveOrders =
            new[]
            {
                SoundId.HeroMjolnarLevelUp,
                SoundId.HeroMjolnarTap02,
                SoundId.HeroMjolnarTap03,
                SoundId.HeroMjolnarTap04
            },
        Skill = SoundId.HeroMjolnarSkill,
        LevelUp = SoundId.HeroMjolnarLevelUp
    };


    public class HeroSoundSet
    {
        public SoundId Selected;
        public SoundId Equipt;
        /// <summary>
        /// Each set defined here holds four clips.
        /// </summary>
        public SoundId[] MoveOrders;
        public SoundId Skill;
        public SoundId LevelUp;
    }

    /// <summary>
    /// Returns the HeroSoundSet for a given Hero Id
    /// </summary>
    /// <param name="id">Hero Id to get HeroSoundSet for</param>
    /// <returns>Prototyped HeroSoundSet</returns>
    public static HeroSoundSet GetHeroSoundSet(int id)
    {
        // Enum.IsDefined rejects integers that match no named HeroIds value, so undefined numbers
        // never reach the switch or its cast.
        if (!System.Enum.IsDefined(typeof(Hero.HeroIds), id))
        {
            DebugController.LogWarning("No HeroSoundSet defined for HeroID " + id);
            return null;

        }

        var heroId = (Hero.HeroIds)id;
        return GetHeroSoundSet(heroId);

    }

    /// <summary>
    /// Returns the HeroSoundSet for a given Hero Id
    /// </summary>
    /// <param name="heroId">Hero Id to get HeroSoundSet for</param>
    /// <returns>Prototyped HeroSoundSet</returns>
    public static HeroSoundSet GetHeroSoundSet(Hero.HeroIds heroId)
    {
        // A hero that exists in HeroIds but is not listed here falls to the default and gets null,
        // so callers must handle a null set.
        switch (heroId)
        {
            case Hero.HeroIds.Vikings_Nurgrim:
                return NurgrimSoundSet;
            case Hero.HeroIds.Vikings_Bjoern:
                return BjoernSoundSet;
            case Hero.HeroIds.Vikings_Mjolnar:
                return MjoelnarSoundSet;
            default:
                DebugController.LogWarning("No HeroSoundSet defined for Hero " + heroId);
                return null;

        }
    }
}
