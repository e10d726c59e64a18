using UnityEngine;
using Xunit;

/// <summary>
/// The results screen's rewards by rank (GameController.CalcRankXp/CalcRankGold), the XP paid at
/// round end (LeaderboardController.TimeIsUp) and the bonus that buffs add to gold collected in
/// battle.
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

    [Fact]
    public void RoundEndPaysTheWinBonusOnlyToTheWinner()
    {
        EngineFixture.Start();
        GameController game = NewGame();
        LeaderboardController leaderboard = new GameObject("LeaderboardController", typeof(PhotonView), typeof(LeaderboardController)).GetComponent<LeaderboardController>();

        // Scores travel by RPC, which reaches this client only in a room.
        PhotonNetwork.CreateRoom(null, null, null);
        // A bot leads: the player (not on the board, so rank 2) gets the rank's 40 XP, halved
        // offline, and no win bonus.
        leaderboard.AddScoreToBot(2, "Bot", 100, Color.red);
        leaderboard.TimeIsUp();
        int lost = game.XpGetSession;
        // The player leads: rank 1 and the win bonus of 50, both halved.
        leaderboard.AddScoreToPlayer(1, PhotonNetwork.player.ID, 200);
        leaderboard.TimeIsUp();
        PhotonNetwork.LeaveRoom();

        Assert.Equal(20, lost);
        Assert.Equal(20 + 20 + 25, game.XpGetSession);
    }
}
