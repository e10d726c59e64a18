/*
 * Defines a shop buff read from the catalog JSON, plus the effect it grants. Buff.ParseBuff fills
 * in the title, description, id, icon sprite, duration, price and currency. BuffEffect pairs an
 * effect type with an integer value and converts to and from JSON by enum name. BuffController
 * copies these effects into new BuffEffect objects for running buffs.
 */
using System;
using UnityEngine;

[Serializable]
public class Buff
{

    public string Title;
    public string Description;
    public int Id;
    public Sprite Icon;
    public BuffEffect Effect;
    public float ActiveTimeInMinutes;

    public Enums.UnlockType Currency;
    public int Price;

    private DateTime EndTime;

    public bool IsBuffExpired()
    {
        return DateTime.Now >= EndTime;
    }

    public TimeSpan GetTimeLeft()
    {
        return EndTime - DateTime.Now;
    }

    public static Buff ParseBuff(JSONObject jsonBuff)
    {
        Buff buff = new Buff();
        jsonBuff.GetField(out buff.Id, "ID");
        jsonBuff.GetField(out buff.Title, "Title", string.Empty);
        jsonBuff.GetField(out buff.Description, "Description", string.Empty);

        string iconName;
        jsonBuff.GetField(out iconName, "Icon", "buff");
        // The icon is loaded from a Resources folder by name, defaulting to "buff". Resources.Load
        // returns null when no sprite matches, which leaves Icon null.
        buff.Icon = Resources.Load<Sprite>("BuffIcons/" + iconName);

        JSONObject jsonEffect = jsonBuff.GetField("Effect");
        // Effect stays null when the field is absent, but BuffController code that reads
        // buff.Effect expects it to be set.
        if (jsonEffect != null)
        {
            buff.Effect = BuffEffect.ParseBuffEffect(jsonEffect);
        }

        jsonBuff.GetField(out buff.ActiveTimeInMinutes, "ActiveTimeInMinutes");

        string currencyString;
        jsonBuff.GetField(out currencyString, "Currency", "Rubies");
        // Enum.Parse is case-sensitive and throws ArgumentException for a name that is not in
        // Enums.UnlockType. That exception propagates out of ParseBuff.
        buff.Currency = (Enums.UnlockType)Enum.Parse(typeof(Enums.UnlockType), currencyString);
        jsonBuff.GetField(out buff.Price, "Price");

        return buff;
    }

    public string GetTimeLeftFormated()
    {
        TimeSpan ts = GetTimeLeft();
        string timeString = ts.Days + "d " + ts.Hours + "h " + ts.Minutes + "m " + ts.Seconds + "s";
        return timeString;
    }
}

[Serializable]
public class BuffEffect
{
    /// <summary>
    /// None, EnergyRegen and RangeAttack have no case in BuffController's apply and remove
    /// switches, which only log a warning for them.
    /// </summary>
    public enum BuffEffectType
    {
        None,
        XP,
        Gold,
        Attack,
        Defense,
        Speed,
        Energy,
        EnergyRegen,
        RangeAttack
    }

    public BuffEffectType EffectType;
    public int EffectValue;

    public static BuffEffect ParseBuffEffect(JSONObject jsonEffect)
    {
        BuffEffect effect = new BuffEffect();

        string enumTypeString;
        jsonEffect.GetField(out enumTypeString, "BuffEffectType", "None");
        // A missing type defaults to "None", while an unknown name makes Enum.Parse throw.
        effect.EffectType = (BuffEffectType)Enum.Parse(typeof(BuffEffectType), enumTypeString);
        jsonEffect.GetField(out effect.EffectValue, "EffectValue");

        return effect;
    }

    public JSONObject Serialize()
    {
        JSONObject json = new JSONObject();
        // Writing the name rather than the number lets Deserialize read saved data correctly even
        // if enum members are reordered.
        json.AddField("BuffEffectType", EffectType.ToString());
        json.AddField("EffectValue", EffectValue);

        return json;
    }

    public static BuffEffect Deserialize(JSONObject json)
    {
        BuffEffect effect = new BuffEffect();

        string effectTypeStr;
        // Unlike ParseBuffEffect, an empty or missing type skips parsing and leaves EffectType at
        // its default, None, the first member.
        json.GetField(out effectTypeStr, "BuffEffectType", string.Empty);
        if (!string.IsNullOrEmpty(effectTypeStr))
        {
            effect.EffectType = (BuffEffectType) Enum.Parse(typeof (BuffEffectType), effectTypeStr);
        }
        json.GetField(out effect.EffectValue, "EffectValue");

        return effect;
    }

    /// <summary>
    /// BuffController.DisableBuff uses this copy so the effect can still be subtracted after the
    /// active buff has left its list.
    /// </summary>
    public BuffEffect Clone()
    {
        BuffEffect clone = new BuffEffect()
        {
            EffectType = this.EffectType,
            EffectValue = this.EffectValue
        };

        return clone;
    }
}
