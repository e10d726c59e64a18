using UnityEngine;
using Xunit;

/// <summary>
/// The results screen's rewards by rank (GameController.CalcRankXp/CalcRankGold) and the bonus
/// that buffs add to gold collected in battle.
/// </summary>
[Collection("Engine")]
public class RulesRewardTests
{
    public static GameController NewGame()
    {
        return new GameObject("GameController", typeof(PhotonView), typeof(GameController)).GetComponent<GameController>();
    }

    [Fact]
    public void RankPaysTheTableValueWithTheWinBonusScaledOfflineAndByRewardLevel()
    {
        EngineFixture.Start();
        GameController game = NewGame();
        Nation nation = Player.Instance.CurrentNation;
        int gold = nation.Gold;

        // Without a network the match is offline: rewards are halved.
        Player.Instance.SetRewardLevel(RewardLevel.full);
        game.SetPlayerRank(1);
        Assert.Equal(45, game.CalcRankXp());
        Assert.Equal(28, game.CalcRankGold());
        Assert.Equal(gold + 28, nation.Gold);

        Player.Instance.SetRewardLevel(RewardLevel.half);
        game.SetPlayerRank(5);
        Assert.Equal(7, game.CalcRankXp());
        Assert.Equal(7, game.CalcRankGold());

        game.GameCanceled = true;
        Assert.Equal(0, game.CalcRankGold());
        Assert.Equal(gold + 35, nation.Gold);
    }
}
