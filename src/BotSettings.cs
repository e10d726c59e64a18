/*
 * Serializable data types for bot configuration. A skill set holds tuning values for reaction
 * time, skill use, aiming and splitting. A difficulty pairs an AI strength with a skill set and
 * ranges for nation and hero upgrade levels, and each player level lists AI strengths with the
 * probability of each. The two clone methods return independent copies; BotDifficulty.Clone clones
 * its skill set instead of sharing it.
 */
using System;
using UnityEngine;

[Serializable]
public class AiSkillSet {
  [Tooltip("Reaction Time of Bot till he reacts to certain events")]
  public Vector2 ReactionTimeMinMax = new Vector2(0.25f, 0.75f);

  [Tooltip("Probability to use a Skill if all conditions for it are met")]
  public float SkillUsageProbability = 0.25f;

  [Tooltip("Error-Factor i.e 0.1 is [0...10] percent error when calculating the Range Attack target point [+/-5m Offset]")]
  public float RangeAttackDistErrorFactor = 0.1f;

  [Tooltip("Size of Spread im Meters within an Unit-Circle")]
  public float RangeAttackSpread = 10f;

  [Tooltip("Minimum time between two splits of the Ai")]
  public float SplitCooldown = 2.5f;

  [Tooltip("Only split up if any swarm is bigger than this SwarmStrength")]
  public int SplitSwarmStrengthThreshold = 4;

  [Tooltip("Ai will only split army if its weakest swarm is bigger than any enemy around")]
  public bool OnlySplitIfBiggestAround = true;

  [Tooltip("Minimum energy percentage left after a split, in order to perform it")]
  public float MinEnergyPercentLeftAfterSplit = 0.2f;
  

  /// <summary>
  /// Every field is a value type, so copying them member by member gives a copy that is fully
  /// independent of the original.
  /// </summary>
  public AiSkillSet Clone() {
    return new AiSkillSet {
      RangeAttackDistErrorFactor = RangeAttackDistErrorFactor,
      RangeAttackSpread = RangeAttackSpread,
      SkillUsageProbability = SkillUsageProbability,
      ReactionTimeMinMax = ReactionTimeMinMax,
      
      SplitCooldown = SplitCooldown,
      SplitSwarmStrengthThreshold = SplitSwarmStrengthThreshold,
      OnlySplitIfBiggestAround = OnlySplitIfBiggestAround,
      MinEnergyPercentLeftAfterSplit = MinEnergyPercentLeftAfterSplit
    };
  }
}


[Serializable]
public class BotDifficulty {

  public AiStrength Strength = AiStrength.Easy;
  public AiSkillSet SkillSet = new AiSkillSet();
  public Vector2 NationUpgradeMinMaxLevel = new Vector2(0, 0);
  public Vector2 HeroUpgradeMinMaxLevel = new Vector2(0, 0);

  /// <summary>
  /// SkillSet is cloned rather than assigned, so editing the copy's skill values leaves the source
  /// difficulty untouched.
  /// </summary>
  public BotDifficulty Clone() {
    return new BotDifficulty {
      Strength = Strength,
      SkillSet = SkillSet.Clone(),
      HeroUpgradeMinMaxLevel = HeroUpgradeMinMaxLevel,
      NationUpgradeMinMaxLevel = NationUpgradeMinMaxLevel
    };
  }
}

[Serializable]
public class BotAiLevelProbability {
  public float Probability;
  public AiStrength Level = AiStrength.Easy;
}


[Serializable]
public class PlayerLevel {
  public int Level;
  /// <summary>
  /// Example: probabilities 0.5, 0.3 and 0.2 across three strengths meet this rule; when built in
  /// code, the array starts with five null entries.
  /// </summary>
  [Tooltip("Sum of probabilities for each entry has to be 1")]
  public BotAiLevelProbability[] AvailableAis = new BotAiLevelProbability[5];
}
