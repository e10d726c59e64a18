/*
 * Holds one purchasable step of an upgrade: its price, duration, skip prices, state and the
 * effects it grants. ParseSubUpgrade builds one from JSON, looking up effect IDs through
 * UpgradeController and deriving time and skip prices through Balancing, so both singletons must
 * exist before parsing. GetUpgradeEffects folds the effect list into one ArmyUpgradeEffect, and
 * GetListOfUpgradeEffectTypes reports which kinds of effect it touches.
 */
using System;
using System.Collections.Generic;

public class SubUpgrade
{
    private int id;

    public int ID
    {
        get { return id; }
        private set { id = value; }
    }

    private int price;

    public int Price
    {
        get { return price; }
        private set { price = value; }
    }

    private int skipPrice;

    public int SkipPrice
    {
        get { return skipPrice; }
        private set { skipPrice = value; }
    }

    private int instantSkipPrice;

    public int InstantSkipPrice
    {
        get { return instantSkipPrice; }
        private set { instantSkipPrice = value; }
    }

    private int upgradeTime;

    public int UpgradeTime
    {
        get { return upgradeTime; }
        private set { upgradeTime = value; }
    }

    /// <summary>
    /// Unlike the other values, which are fixed once parsed or cloned, the state can be set
    /// publicly.
    /// </summary>
    private UpgradeState upgradeState;

    public UpgradeState UpgradeState
    {
        get { return upgradeState; }
        set { upgradeState = value; }
    }


    public List<UpgradeEffect> UpgradeEffects = new List<UpgradeEffect>();

    /// <summary>
    /// Copies the scalar values into a new object, but the clone and the source share one
    /// UpgradeEffects list instance, so adding an effect to either list changes both.
    /// </summary>
    public SubUpgrade GetClone()
    {
        SubUpgrade clone = new SubUpgrade();
        clone.ID = this.ID;
        clone.Price = this.Price;
        clone.SkipPrice = this.SkipPrice;
        clone.UpgradeTime = this.UpgradeTime;
        clone.UpgradeState = this.UpgradeState;
        clone.UpgradeEffects = this.UpgradeEffects;
        clone.InstantSkipPrice = this.InstantSkipPrice;
        return clone;
    }

    public static SubUpgrade ParseSubUpgrade(JSONObject jsonSubUpgrade)
    {
        SubUpgrade subUpgrade = new SubUpgrade();
        // Missing numeric fields default to 0.
        jsonSubUpgrade.GetField(out subUpgrade.id, "ID", 0);
        jsonSubUpgrade.GetField(out subUpgrade.price, "Price", 0);
        jsonSubUpgrade.GetField(out subUpgrade.skipPrice, "SkipPrice", 0);
        jsonSubUpgrade.GetField(out subUpgrade.upgradeTime, "UpgradeTime", 0);

        string state;
        // A missing State defaults to "Open". Enum.Parse is case-sensitive and throws
        // ArgumentException for any name that is not an UpgradeState member.
        jsonSubUpgrade.GetField(out state, "State", "Open");
        subUpgrade.upgradeState = (UpgradeState)Enum.Parse(typeof(UpgradeState), state);

        // UpgradeEffects is read as an array of numeric effect IDs. IDs the controller does not
        // resolve are skipped, and a missing array leaves the list empty.
        JSONObject jsonEffects = jsonSubUpgrade.GetField("UpgradeEffects");
        if (jsonEffects != null)
        {
            for (int i = 0; i < jsonEffects.list.Count; i++)
            {
                // JSON numbers arrive as float, and the cast truncates them toward zero.
                int effectId = (int)jsonEffects.list[i].n;
                UpgradeEffect effekt = UpgradeController.Instance.GetUpgradeEffectByID(effectId);
                if (effekt != null)
                {
                    subUpgrade.UpgradeEffects.Add(effekt);
                }
            }
        }

        // The UpgradeTime and SkipPrice read from JSON are overwritten here. Time is derived from
        // Price and skip price from that time, so this order matters and Price alone drives both
        // values.
        subUpgrade.UpgradeTime = Balancing.Instance.CalcTimeOnPrice(subUpgrade.Price);
        subUpgrade.SkipPrice = Balancing.Instance.CalcSkipPrice(subUpgrade.UpgradeTime);
        // The instant skip price adds the gold price, converted to rubies, to the time-based skip
        // price; for example, SkipPrice 10 plus a converted price of 4 gives 14.
        subUpgrade.InstantSkipPrice = subUpgrade.SkipPrice + Balancing.Instance.ConvertGoldToRubies(subUpgrade.Price);
        return subUpgrade;
    }


    /// <summary>
    /// Returns the distinct effect types in first-seen order; the Contains check keeps duplicates
    /// out.
    /// </summary>
    public List<UpgradeEffectType> GetListOfUpgradeEffectTypes()
    {
        List<UpgradeEffectType> returnValue = new List<UpgradeEffectType>();

        foreach (UpgradeEffect effect in this.UpgradeEffects)
        {
            if (returnValue.Contains(effect.UpgradeEffectType) == false)
            {
                returnValue.Add(effect.UpgradeEffectType);
            }
        }

        return returnValue;
    }


    /// <summary>
    /// Starts from ArmyUpgradeEffect(false) and sets one field per effect type, turning
    /// whole-number percentages into fractions; for example, an EffectValue of 15 gives 0.15.
    /// Fields are assigned rather than added, so when two effects share a type the later one wins.
    /// None is ignored, and unmapped types only log a warning.
    /// </summary>
    public ArmyUpgradeEffect GetUpgradeEffects()
    {
        var effect = new ArmyUpgradeEffect(false);
        foreach (var upgradeEffect in this.UpgradeEffects)
        {
            switch (upgradeEffect.UpgradeEffectType)
            {
                case UpgradeEffectType.None:
                    break;
                case UpgradeEffectType.AttackPower:
                    effect.Attack = upgradeEffect.EffectValue / 100f;
                    break;
                case UpgradeEffectType.Defense:
                    effect.Defense = upgradeEffect.EffectValue / 100f;
                    break;
                case UpgradeEffectType.Speed:
                    effect.Speed = upgradeEffect.EffectValue / 100f;
                    break;
                case UpgradeEffectType.GoldRate:
                    effect.Gold = upgradeEffect.EffectValue / 100f;
                    break;
                case UpgradeEffectType.XpRate:
                    effect.Xp = upgradeEffect.EffectValue / 100f;
                    break;
                case UpgradeEffectType.EnergyMax:
                    effect.EnergyMax = upgradeEffect.EffectValue / 100f;
                    break;
                case UpgradeEffectType.EnergyRegeneration:
                    effect.EnergyRegeneration = upgradeEffect.EffectValue / 100f;
                    break;
                case UpgradeEffectType.RangeAttackPower:
                    effect.RangeAttackPower = upgradeEffect.EffectValue / 100f;
                    break;
                case UpgradeEffectType.RangeAttackDelay:
                    effect.RangeAttackDelay = upgradeEffect.EffectValue / 100f;
                    break;
                case UpgradeEffectType.RangeAttackSpeed:
                    effect.RangeAttackSpeed = upgradeEffect.EffectValue / 100f;
                    break;
                case UpgradeEffectType.SplitCoolDown:
                    effect.SplitCoolDown = upgradeEffect.EffectValue / 100f;
                    break;
                case UpgradeEffectType.SplitTime:
                    effect.SplitTime = upgradeEffect.EffectValue / 100f;
                    break;
                case UpgradeEffectType.SplitSpeedUp:
                    effect.SplitSpeedUp = upgradeEffect.EffectValue / 100f;
                    break;
                default:
                    DebugController.LogWarning("Unable to assign UpgradeEffectType ' " + upgradeEffect.UpgradeEffectType + "' to ArmyUpgradeEffect-class");
                    break;
            }
           
        }

        return effect; 
    }
}
