using UnityEngine;
using Xunit;

/// <summary>
/// SwarmEnergy: what each action costs, the no-energy state and the energy an army gets back.
/// </summary>
[Collection("Engine")]
public class RulesEnergyTests
{
    static SwarmEnergy NewEnergy(int max, float reduce, out SwarmGroupController group)
    {
        group = new GameObject("Group", typeof(PhotonView), typeof(SwarmGroupController)).GetComponent<SwarmGroupController>();
        group.CurrentSwarmEnergy = new SwarmEnergy(group, max, 1f, reduce);
        return group.CurrentSwarmEnergy;
    }

    [Fact]
    public void ActionsCostTheirScaledPriceAndAnEmptyArmyCanActOnlyPastTheThreshold()
    {
        EngineFixture.Start();
        SwarmEnergy energy = NewEnergy(200, 0.5f, out _);

        // Split 10, arrows 50 and a fight second 10, each halved by the reduce factor.
        Assert.True(energy.UseSplit());
        Assert.True(energy.UseShootArrows());
        energy.UseFight();
        Assert.Equal(200 - 5 - 25 - 5, energy.CurrentEnergy);

        energy.LoseEnergy(1000);
        Assert.Equal(0, energy.CurrentEnergy);
        Assert.True(energy.IsInNoEnergyState);
        Assert.False(energy.UseSplit());
        Assert.False(energy.UseShootArrows());

        // Leaving the state needs EnergyNeededToLeaveNoEnergyState (100), not just 10.
        energy.AddEnergy(99);
        Assert.True(energy.IsInNoEnergyState);
        Assert.False(energy.UseSplit());
        energy.AddEnergy(1);
        Assert.False(energy.IsInNoEnergyState);
        Assert.True(energy.UseSplit());

        energy.AddEnergy(1000);
        Assert.Equal(200, energy.CurrentEnergy);
    }

    [Fact]
    public void AnArmyWithoutEnergyRegainsOnePointEachRestoreInterval()
    {
        EngineFixture.Start();
        SwarmEnergy energy = NewEnergy(200, 1f, out _);
        energy.LoseEnergy(195);

        // The group's physics steps tick every EnergyRestoreIntervall (5 s).
        EngineLoop.Advance(5.1f);
        Assert.Equal(6, energy.CurrentEnergy);
        EngineLoop.Advance(5f);
        Assert.Equal(7, energy.CurrentEnergy);
        Assert.True(energy.IsInNoEnergyState);
    }
}
