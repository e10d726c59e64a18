using System;

/// <summary>
/// One stat change of a forge upgrade step. EffectValue is a percentage: 25 raises the stat by 25%.
/// </summary>
public class UpgradeEffect
{
    public int ID;
    public UpgradeEffectType UpgradeEffectType;
    public int EffectValue;

    public static UpgradeEffect ParseUpgradeEffect(JSONObject jsonEffect)
    {
        UpgradeEffect upgradeEffect = new UpgradeEffect();
        jsonEffect.GetField(out upgradeEffect.ID, "ID", 0);

        string effectType;
        // A missing Type gives None; unknown names make Enum.Parse throw.
        jsonEffect.GetField(out effectType, "Type", "None");
        upgradeEffect.UpgradeEffectType = (UpgradeEffectType)Enum.Parse(typeof(UpgradeEffectType), effectType);

        jsonEffect.GetField(out upgradeEffect.EffectValue, "Value", 0);
        return upgradeEffect;
    }
}
