using Xunit;

/// <summary>
/// Forge upgrades and buffs combined into the army values a player sends when joining a room,
/// and the buff bonus on gold.
/// </summary>
[Collection("Engine")]
public class RulesEffectTests
{
    [Fact]
    public void UpgradesAddAndBuffsMultiplyIntoTheArmyValues()
    {
        EngineFixture.Start();
        Player.Instance.AddRubies(1000);
        // Upgrade 1000's first step: Attack +5 %.
        UpgradeController.Instance.InstantUpgrade(UpgradeController.Instance.GetUpgradeByID(1000));
        // Attack +20 % (a second purchase only extends it), gold +50 %.
        BuffController.Instance.StartOrUpdateBuff(3);
        BuffController.Instance.StartOrUpdateBuff(3);
        BuffController.Instance.StartOrUpdateBuff(2);

        // As NetworkController sets the player's properties and SwarmGroupController reads them.
        ArmyUpgradeEffect army = UpgradeController.Instance.GetActiveArmyUpgradEffects();
        army.Add(BuffController.Instance.GetListOfActiveBuffs());
        ArmyUpgradeEffect sent = ArmyUpgradeEffect.DeserializeFromHashtable(army.SerializeToHashtable());
        Assert.Equal(1.26f, sent.Attack, 3);
        Assert.Equal(1.5f, sent.Gold, 3);
        Assert.Equal(1f, sent.Defense, 3);

        Assert.Equal(5, RulesRewardTests.NewGame().CalcAndGiveBonusGold(10));

        BuffController.Instance.ResetAllActiveBuffs();
        Assert.Empty(BuffController.Instance.GetListOfActiveBuffs());
        Assert.Equal(1f, BuffController.Instance.GoldModifier);
        Assert.Equal(1f, BuffController.Instance.AttackModifier);
    }
}
