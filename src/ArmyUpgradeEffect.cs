/*
 * Holds one set of fourteen float army upgrade values in five groups (combat, energy, range attack
 * and split) and provides the arithmetic and Photon transport for it. Add(ArmyUpgradeEffect) sums
 * another set into this one field by field. Add(List<ActiveBuff>) then scales eight of the values
 * by buff multipliers. SerializeToHashtable and DeserializeFromHashtable round-trip the values
 * through a Photon Hashtable using the property names as keys. The constructor chooses the
 * starting value: 0 for accumulating with Add, or 1 for scaling by buffs.
 */
#region

using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using UnityEngine;

#endregion

public class ArmyUpgradeEffect
{

    /// <summary>
    /// Each field backs the public property of the same name and starts at the float default 0
    /// unless the constructor fills the basic set.
    /// </summary>
    private float attack;
    private float defense;
    private float speed;
    private float gold;
    private float xp;

    private float energyMax;
    private float energyRegeneration;
    private float energyReduce;

    private float rangeAttackPower;
    private float rangeAttackSpeed;
    private float rangeAttackDelay;

    private float splitTime;
    private float splitCoolDown;
    private float splitSpeedUp;

    /// <summary>
    /// With basic true, all fourteen values become 1f, which buff multiplication leaves unchanged.
    /// With the default false, all stay 0, the identity for the additive Add.
    /// </summary>
    public ArmyUpgradeEffect(bool basic = false)
    {
        if (basic)
        {
            Attack = 1f;
            Defense = 1f;
            Speed = 1f;
            Gold = 1f;
            Xp = 1f;

            EnergyMax = 1f;
            EnergyRegeneration = 1f;
            EnergyReduce = 1f;

            RangeAttackPower = 1f;
            RangeAttackSpeed = 1f;
            RangeAttackDelay = 1f;

            SplitCoolDown = 1f;
            SplitTime = 1f;
            SplitSpeedUp = 1f;
        }
    }

    /// <summary>
    /// Builds a zero instance and then copies all fourteen properties through the initializer, so
    /// later Add calls on the clone leave this instance unchanged.
    /// </summary>
    public ArmyUpgradeEffect GetClone()
    {
        return new ArmyUpgradeEffect(false)
               {
                   Attack = Attack,
                   Defense = Defense,
                   Speed = Speed,
                   Gold = Gold,
                   Xp = Xp,

                   EnergyMax = EnergyMax,
                   EnergyRegeneration = EnergyRegeneration,
                   EnergyReduce = EnergyReduce,

                   RangeAttackPower = RangeAttackPower,
                   RangeAttackSpeed = RangeAttackSpeed,
                   RangeAttackDelay = RangeAttackDelay,

                   SplitCoolDown = SplitCoolDown,
                   SplitTime = SplitTime,
                   SplitSpeedUp = SplitSpeedUp,
               };
    }

    public float Attack
    {
        get
        {
            return attack;
        }
        set
        {
            attack = value;
        }
    }

    public float Defense
    {
        get
        {
            return defense;
        }
        set
        {
            defense = value;
        }
    }

    public float Speed
    {
        get
        {
            return speed;
        }
        set
        {
            speed = value;
        }
    }

    public float Gold
    {
        get
        {
            return gold;
        }
        set
        {
            gold = value;
        }
    }

    public float Xp
    {
        get
        {
            return xp;
        }
        set
        {
            xp = value;
        }
    }

    public float EnergyMax
    {
        get
        {
            return energyMax;
        }
        set
        {
            energyMax = value;
        }
    }

    public float EnergyRegeneration
    {
        get
        {
            return energyRegeneration;
        }
        set
        {
            energyRegeneration = value;
        }
    }

    public float EnergyReduce
    {
        get
        {
            return energyReduce;
        }
        set
        {
            energyReduce = value;
        }
    }

    public float RangeAttackPower
    {
        get
        {
            return rangeAttackPower;
        }
        set
        {
            rangeAttackPower = value;
        }
    }

    public float SplitCoolDown
    {
        get
        {
            return splitCoolDown;
        }
        set
        {
            splitCoolDown = value;
        }
    }

    public float SplitTime
    {
        get
        {
            return splitTime;
        }
        set
        {
            splitTime = value;
        }
    }

    public float RangeAttackDelay
    {
        get
        {
            return rangeAttackDelay;
        }
        set
        {
            rangeAttackDelay = value;
        }
    }

    public float RangeAttackSpeed
    {
        get
        {
            return rangeAttackSpeed;
        }
        set
        {
            rangeAttackSpeed = value;
        }
    }

    public float SplitSpeedUp
    {
        get
        {
            return splitSpeedUp;
        }
        set
        {
            splitSpeedUp = value;
        }
    }

    /// <summary>
    /// Sums the two sets field by field. For example, Attack 1 plus Attack 0.1 gives 1.1, and
    /// adding two basic instances gives 2 for every value. A null argument throws on the first
    /// read.
    /// </summary>
    public void Add(ArmyUpgradeEffect effects)
    {
        Attack += effects.Attack;
        Defense += effects.Defense;
        Speed += effects.Speed;
        Gold += effects.Gold;
        Xp += effects.Xp;

        EnergyMax += effects.EnergyMax;
        EnergyRegeneration += effects.EnergyRegeneration;
        EnergyReduce += effects.EnergyReduce;

        RangeAttackPower += effects.RangeAttackPower;
        RangeAttackSpeed += effects.RangeAttackSpeed;
        RangeAttackDelay += effects.RangeAttackDelay;

        SplitCoolDown += effects.SplitCoolDown;
        SplitTime += effects.SplitTime;
        SplitSpeedUp += effects.SplitSpeedUp;
    }

    /// <summary>
    /// Multiplies matching values by each buff's factor in list order. Several buffs on one value
    /// therefore compound: two +25 Attack buffs give 1.25 × 1.25 = 1.5625 times the value.
    /// </summary>
    public void Add(List<ActiveBuff> activeBuffs)
    {
        foreach (ActiveBuff buff in activeBuffs)
        {
            // Buffs without an Effect are skipped silently rather than logged.
            if (buff.Effect == null)
            {
                continue;
            }
            // Converts the percent into a factor that never drops below 1. For example,
            // EffectValue 25 gives (100 + 25) / 100 = 1.25, while -30 would give 0.7 and is
            // clamped up to 1, so a buff can only raise a value.
            float val = Mathf.Clamp((100 + buff.Effect.EffectValue) / 100f, 1f, float.PositiveInfinity);
            DebugController.Log(buff.Effect.EffectType + " is x" + val);

            // Only eight buff types map to a value. EnergyReduce, RangeAttackSpeed,
            // RangeAttackDelay and the three split values are never scaled by buffs.
            switch (buff.Effect.EffectType)
            {
                case BuffEffect.BuffEffectType.XP:
                    Xp *= val;
                    break;
                case BuffEffect.BuffEffectType.Gold:
                    Gold *= val;
                    break;
                case BuffEffect.BuffEffectType.Attack:
                    Attack *= val;
                    break;
                case BuffEffect.BuffEffectType.Defense:
                    Defense *= val;
                    break;
                case BuffEffect.BuffEffectType.Speed:
                    Speed *= val;
                    break;
                case BuffEffect.BuffEffectType.Energy:
                    EnergyMax *= val;
                    break;
                case BuffEffect.BuffEffectType.EnergyRegen:
                    EnergyRegeneration *= val;
                    break;
                case BuffEffect.BuffEffectType.RangeAttack:
                    RangeAttackPower *= val;
                    break;
                // Any other buff type is logged as a warning and leaves every value unchanged.
                default:
                    DebugController.LogWarning("Unknown BuffEffectType." + buff.Effect.EffectType +
                                               "! Can not add it to ArmyUpgradeEffects");
                    break;
            }
        }
    }

    /// <summary>
    /// Writes each value boxed as a float under its property name into a new table, so Add never
    /// meets a duplicate key. The keys must match the ones DeserializeFromHashtable reads.
    /// </summary>
    public Hashtable SerializeToHashtable()
    {
        Hashtable ht = new Hashtable();
        ht.Add("Attack", Attack);
        ht.Add("Defense", Defense);
        ht.Add("Speed", Speed);
        ht.Add("Gold", Gold);
        ht.Add("Xp", Xp);

        ht.Add("EnergyMax", EnergyMax);
        ht.Add("EnergyRegeneration", EnergyRegeneration);
        ht.Add("EnergyReduce", EnergyReduce);

        ht.Add("RangeAttackPower", RangeAttackPower);
        ht.Add("RangeAttackSpeed", RangeAttackSpeed);
        ht.Add("RangeAttackDelay", RangeAttackDelay);

        ht.Add("SplitCoolDown", SplitCoolDown);
        ht.Add("SplitTime", SplitTime);
        ht.Add("SplitSpeedUp", SplitSpeedUp);
        return ht;
    }

    /// <summary>
    /// Reads each of the fourteen keys when present. Absent keys keep the basic value 1, so a
    /// partial or empty table still yields a usable multiplier set.
    /// </summary>
    public static ArmyUpgradeEffect DeserializeFromHashtable(Hashtable ht)
    {
        ArmyUpgradeEffect result = new ArmyUpgradeEffect(true);
        object value = null;
        bool success = GetCustomProperty(ht, "Attack", out value);
        if (success)
        {
            // The unboxing cast needs a boxed float under the key. A value stored as a double or
            // an int throws InvalidCastException here.
            result.Attack = (float)value;
        }
        success = GetCustomProperty(ht, "Defense", out value);
        if (success)
        {
            result.Defense = (float)value;
        }
        success = GetCustomProperty(ht, "Speed", out value);
        if (success)
        {
            result.Speed = (float)value;
        }
        success = GetCustomProperty(ht, "Gold", out value);
        if (success)
        {
            result.Gold = (float)value;
        }
        success = GetCustomProperty(ht, "Xp", out value);
        if (success)
        {
            result.Xp = (float)value;
        }

        success = GetCustomProperty(ht, "EnergyMax", out value);
        if (success)
        {
            result.EnergyMax = (float)value;
        }
        success = GetCustomProperty(ht, "EnergyRegeneration", out value);
        if (success)
        {
            result.EnergyRegeneration = (float)value;
        }
        success = GetCustomProperty(ht, "EnergyReduce", out value);
        if (success)
        {
            result.EnergyReduce = (float)value;
        }
        success = GetCustomProperty(ht, "RangeAttackPower", out value);
        if (success)
        {
            result.RangeAttackPower = (float)value;
        }
        success = GetCustomProperty(ht, "RangeAttackSpeed", out value);
        if (success)
        {
            result.RangeAttackSpeed = (float)value;
        }
        success = GetCustomProperty(ht, "RangeAttackDelay", out value);
        if (success)
        {
            result.RangeAttackDelay = (float)value;
        }
        success = GetCustomProperty(ht, "SplitCoolDown", out value);
        if (success)
        {
            result.splitCoolDown = (float)value;
        }
        success = GetCustomProperty(ht, "SplitTime", out value);
        if (success)
        {
            result.SplitTime = (float)value;
        }
        success = GetCustomProperty(ht, "SplitSpeedUp", out value);
        if (success)
        {
            result.SplitSpeedUp = (float)value;
        }
        return result;
    }

    /// <summary>
    /// Thin wrapper over TryGetValue. On a missing key it returns false and value is null, so
    /// callers must check the result before casting.
    /// </summary>
    static bool GetCustomProperty(Hashtable ht, string name, out object value)
    {
        return ht.TryGetValue(name, out value);
    }

    /// <summary>
    /// Produces one "Name: value" line per field in declaration-group order, each ending in a
    /// newline, using the current culture's float formatting.
    /// </summary>
    public override string ToString()
    {
        String s = string.Empty;

        s += "Attack: " + Attack + "\n";
        s += "Defense: " + Defense + "\n";
        s += "Speed: " + Speed + "\n";
        s += "Gold: " + Gold + "\n";
        s += "Xp: " + Xp + "\n";

        s += "EnergyMax: " + EnergyMax + "\n";
        s += "EnergyRegeneration: " + EnergyRegeneration + "\n";
        s += "EnergyReduce: " + EnergyReduce + "\n";

        s += "RangeAttackPower: " + RangeAttackPower + "\n";
        s += "RangeAttackSpeed:" + RangeAttackSpeed + "\n";
        s += "RangeAttackDelay:" + RangeAttackDelay + "\n";

        s += "SplitCoolDown:" + SplitCoolDown + "\n";
        s += "SplitTime:" + SplitTime + "\n";
        s += "SplitSpeedUp:" + SplitSpeedUp + "\n";

        return s;
    }
}
