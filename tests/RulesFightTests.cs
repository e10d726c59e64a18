using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// A fight's outcome (SwarmGroupController.RequestFightSwarms) between the player's army and a
/// bot's in a match opened from the lobby: the winner's damage by strength comes off the loser
/// and goes to the winner; a loser brought to nothing is taken off the field.
/// </summary>
[Collection("Engine")]
public class RulesFightTests
{
    [Fact]
    public void TheWinnerTakesItsDamageFromTheLoserWhichDiesAtZero()
    {
        EngineFixture.Start();
        Script.Run("click GuiMainscreen.ActionOpenLobby Room");
        EngineLoop.Advance(2f);
        Script.Run("click GuiLobbyMenu.ActionJoinGame");
        EngineLoop.Advance(20f);
        SwarmGroupController group = SwarmGroupController.Instance;
        SwarmController player = group.GetSwarms()[0];
        SwarmGroupController botGroup = SwarmsController.Instance.GetAllSwarmGroups().First(g => g != group && g.GetSwarms().Count > 0);
        SwarmController bot = botGroup.GetSwarms()[0];

        foreach (SwarmGroupController g in SwarmsController.Instance.GetAllSwarmGroups()) foreach (SwarmController s in g.GetSwarms()) System.Console.WriteLine("DBG group " + g.GetGroupId() + " swarm " + s.GetSwarmId() + " view " + s.photonView.viewID + " go " + s.gameObject.GetInstanceID() + " " + s.gameObject.name);
        player.BoidCount = 50;
        bot.BoidCount = 40;
        int damage = Mathf.CeilToInt(Balancing.Instance.GetSwarmDamage(player.GetSwarmStrength(50)));
        group.RequestFightSwarms(group.GetGroupId(), player.GetSwarmId(), bot.GetSwarmId(), false);
        Assert.Equal(40 - damage, bot.GetCurrentBoidCount());
        Assert.Equal(50 + damage, player.GetCurrentBoidCount());

        // The damage is capped at what the loser has left.
        bot.BoidCount = 1;
        group.RequestFightSwarms(group.GetGroupId(), player.GetSwarmId(), bot.GetSwarmId(), false);
        Assert.Equal(0, bot.GetCurrentBoidCount());
        Assert.Equal(51 + damage, player.GetCurrentBoidCount());
        Assert.DoesNotContain(bot, botGroup.GetSwarms());
    }
}
