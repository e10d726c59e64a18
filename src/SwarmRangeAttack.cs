/*
 * Computes a swarm's ranged attack radius, health damage and energy damage from its strength
 * level, reading every value from the Balancing singleton and scaling damage by hit intensity.
 */
using UnityEngine;

public class SwarmRangeAttack : MonoBehaviour {
    /// <summary>
    /// Radius grows linearly with strength, and both branches give the same value: strength 3
    /// yields BaseRadius + 3 × RadiusSteps.
    /// </summary>
    public float GetRangeAttackRadius(int swarmStrength) {
        if (swarmStrength == 10) {
            return Balancing.Instance.BaseRadius + Balancing.Instance.RadiusSteps * swarmStrength;
        } else {
            return Balancing.Instance.BaseRadius + Balancing.Instance.RadiusSteps * swarmStrength;
        }
    }

    /// <summary>
    /// Overload for regular hits, with an intensity factor of 1, that returns the rounded integer
    /// damage of the overload below as a float.
    /// </summary>
    public float GetRangeAttackDamage(int swarmStrength, ArmyUpgradeEffect armyUpgrade) {
        return GetRangeAttackDamage(swarmStrength, Balancing.HitIntensity.Regular, armyUpgrade);
    }

    public int GetRangeAttackDamage(int swarmStrength, Balancing.HitIntensity hitIntensity, ArmyUpgradeEffect armyUpgrade) {
        float hitIntensityFactor = 1.0f;
        if (hitIntensity == Balancing.HitIntensity.Weak) {
            hitIntensityFactor = Balancing.Instance.WeakHitFactor;
        } else if (hitIntensity == Balancing.HitIntensity.Critical) {
            hitIntensityFactor = Balancing.Instance.CriticalHitFactor;
        }
        // Strengths above 10 read table entry 9 and skip the intensity factor, while lower
        // strengths index the table directly, so the table needs an entry for each strength used.
        return Mathf.RoundToInt(
                swarmStrength > 10
                ?
                 Balancing.Instance.BaseDamageByLevel[9] * armyUpgrade.RangeAttackPower
                :
                 Balancing.Instance.BaseDamageByLevel[swarmStrength] * hitIntensityFactor * armyUpgrade.RangeAttackPower);
    }

    public float GetRangeAttackEnergyDamage(int swarmStrength, Balancing.HitIntensity hitIntensity) {
        float hitIntensityFactor = 1.0f;
        if (hitIntensity == Balancing.HitIntensity.Weak) {
            hitIntensityFactor = Balancing.Instance.WeakHitFactor;
        } else if (hitIntensity == Balancing.HitIntensity.Critical) {
            hitIntensityFactor = Balancing.Instance.CriticalHitFactor;
        }
        // Uses the same clamping as health damage, except that the intensity factor still applies
        // above strength 10.
        return (swarmStrength > 10 ? Balancing.Instance.EnergyDamageByLevel[9] : Balancing.Instance.EnergyDamageByLevel[swarmStrength]) * hitIntensityFactor;
    }
}
