/*
 * Turns game, UI and network events into one-shot sound effects and music changes through the
 * audio service. Many handlers play only when the event belongs to the local Photon player or when
 * its world position is inside the camera view. Two flags gate sounds: payment sounds wait until a
 * save game has loaded, and a close-to-victory latch switches the battle music once per round. The
 * latch is cleared when the battle screen opens and one second after a round finishes.
 * Subscriptions are made in OnEnable and removed in OnDisable.
 */
using UnityEngine;

/// <summary>
/// This class handels all events triggering SFX
/// </summary>
public class AudioEventHandler : MonoBehaviour
{
    /// <summary>
    /// Holds a non-null placeholder until Start replaces it, so events that arrive before Start
    /// still have an object to call.
    /// </summary>
    private Audio audioSystem = new NullAudioController();
    /// <summary>
    /// Latch that keeps the music switch to the second battle theme from running more than once per
    /// round.
    /// </summary>
    private bool aPlayerIsCloseToVictory;
    /// <summary>
    /// Set once a save has loaded and never reset here, so gold and ruby spending before the load
    /// makes no payment sound.
    /// </summary>
    private bool isSaveGameLoaded;

    private void Start()
    {
        audioSystem = AudioLocator.GetAudio();
    }

    private void OnEnable()
    {
        // All of these are static events; OnDisable removes each one, so a disabled handler stops
        // playing sounds.
        MissionController.OnMissionComplete += OnMissionComplete;
        GuiGameResult.OnGameResultKnown += OnGameResultKnown;
        GuiGameResult.OnGameResultRewardShown += OnGameResultRewardShown;
        LogoAnimationCanvas.OnMatchCountdownStarted += OnMatchCountdownStarted;
        LogoAnimationCanvas.OnMatchCountdownEnded += OnMatchCountdownEnded;
        Nation.OnPlayerGoldChanged += OnPlayerGoldChanged;
        Player.OnPlayerRubiesChanged += OnPlayerRubiesChanged;
        MainUIController.OnGameScreenChanged += OnGameScreenChanged;
        Treasure.OnTreasureEnabled += OnTreasureEnabled;
        LeaderboardController.OnLeaderboardChanged += OnLeaderboardChanged;
        LeaderboardController.OnRoundFinished += OnRoundFinished;

        SwarmGroupController.OnRangeAttackInitialized += OnRangeAttackInitialized;
        SwarmGroupController.OnRangeAttackAborted += OnRangeAttackAborted;
        SwarmGroupController.OnRangeAttackFired += OnRangeAttackFired;
        SwarmGroupController.OnHeroRangeAttackInitialized += OnHeroRangeAttackInitialized;
        SwarmGroupController.OnHeroRangeAttackFired += OnHeroRangeAttackFired;
        SwarmGroupController.OnHeroSkillUsed += OnHeroSkillUsed;
        SwarmGroupController.OnPlayerKilled += OnPlayerKilled;

        RangeAttackTargetZone.OnRangeAttackArrowsHitTargetArea += OnRangeAttackArrowsHitTargetArea;

        SwarmsController.OnEnemyArmyCollision += OnEnemyArmyCollision;
        SwarmsController.OnSwarmWinsFight += OnSwarmWinsFight;
        SwarmsController.OnSwarmLoosesFight += OnSwarmLoosesFight;
        SwarmController.OnSwarmBecameHiddenByTrees += OnSwarmBecameHiddenByTrees;
        SwarmController.OnSwarmSplit += OnSwarmSplit;
        SwarmController.OnSwarmPickedUpMercenaries += OnSwarmPickedUpMercenaries;
        SwarmController.OnSwarmStrengthChanged += OnSwarmStrengthChanged;

        ConquerObject.OnConquerAreaEntered += OnConquerAreaEntered;
        ConquerObject.OnObjectSuccessfulConquered += OnObjectSuccessfulConquered;

        Gold.OnPlayerPickedUpGold += OnPlayerPickedUpGold;

        GuiHeroMenu.OnHeroSelected += OnHeroSelected;
        GuiHeroMenu.OnHeroSwitched += OnHeroSwitched;

        GUIController.OnHeroLevelUpScreenShown += OnHeroLevelUpScreenShown;
        GUIController.OnNationLevelUpScreenShown += OnNationLevelUpScreenShown;

        SaveController.OnSaveGameLoaded += HandleOnSaveGameLoaded;
    }

    private void OnDisable()
    {
        // Mirrors the OnEnable subscriptions one for one; an event added there without a removal
        // here would keep calling this object.
        MissionController.OnMissionComplete -= OnMissionComplete;
        GuiGameResult.OnGameResultKnown -= OnGameResultKnown;
        GuiGameResult.OnGameResultRewardShown -= OnGameResultRewardShown;
        LogoAnimationCanvas.OnMatchCountdownStarted -= OnMatchCountdownStarted;
        LogoAnimationCanvas.OnMatchCountdownEnded -= OnMatchCountdownEnded;
        Nation.OnPlayerGoldChanged -= OnPlayerGoldChanged;
        Player.OnPlayerRubiesChanged -= OnPlayerRubiesChanged;
        MainUIController.OnGameScreenChanged -= OnGameScreenChanged;
        Treasure.OnTreasureEnabled -= OnTreasureEnabled;
        LeaderboardController.OnLeaderboardChanged -= OnLeaderboardChanged;
        LeaderboardController.OnRoundFinished -= OnRoundFinished;

        SwarmGroupController.OnRangeAttackInitialized -= OnRangeAttackInitialized;
        SwarmGroupController.OnRangeAttackAborted -= OnRangeAttackAborted;
        SwarmGroupController.OnRangeAttackFired -= OnRangeAttackFired;
        SwarmGroupController.OnHeroRangeAttackInitialized -= OnHeroRangeAttackInitialized;
        SwarmGroupController.OnHeroRangeAttackFired -= OnHeroRangeAttackFired;
        SwarmGroupController.OnHeroSkillUsed -= OnHeroSkillUsed;
        SwarmGroupController.OnPlayerKilled -= OnPlayerKilled;

        RangeAttackTargetZone.OnRangeAttackArrowsHitTargetArea -= OnRangeAttackArrowsHitTargetArea;

        SwarmsController.OnEnemyArmyCollision -= OnEnemyArmyCollision;
        SwarmsController.OnSwarmWinsFight -= OnSwarmWinsFight;
        SwarmsController.OnSwarmLoosesFight -= OnSwarmLoosesFight;
        SwarmController.OnSwarmBecameHiddenByTrees -= OnSwarmBecameHiddenByTrees;
        SwarmController.OnSwarmSplit -= OnSwarmSplit;
        SwarmController.OnSwarmPickedUpMercenaries -= OnSwarmPickedUpMercenaries;
        SwarmController.OnSwarmStrengthChanged -= OnSwarmStrengthChanged;

        ConquerObject.OnConquerAreaEntered -= OnConquerAreaEntered;
        ConquerObject.OnObjectSuccessfulConquered -= OnObjectSuccessfulConquered;

        Gold.OnPlayerPickedUpGold -= OnPlayerPickedUpGold;

        GuiHeroMenu.OnHeroSelected -= OnHeroSelected;
        GuiHeroMenu.OnHeroSwitched -= OnHeroSwitched;

        GUIController.OnHeroLevelUpScreenShown -= OnHeroLevelUpScreenShown;
        GUIController.OnNationLevelUpScreenShown -= OnNationLevelUpScreenShown;

        SaveController.OnSaveGameLoaded -= HandleOnSaveGameLoaded;
    }

    private void HandleOnSaveGameLoaded()
    {
        isSaveGameLoaded = true;
    }

    /// <summary>
    /// Returns true, if the event is within the normalized camera view
    /// </summary>
    private bool EventOnScreen(Vector3 origin)
    {
        // Returns false when no indicator controller exists, which silences every sound gated on
        // screen position.
        return SwarmIndicatorController.Instance != null && SwarmIndicatorController.Instance.IsWithingCameraBounds(origin);
    }

    private void OnMissionComplete(bool wasdailymission, Mission mission)
    {
    }

    private void OnMatchCountdownStarted()
    {
        audioSystem.PlaySound(SoundId.BattleCountdown);
    }

    private void OnMatchCountdownEnded()
    {
        audioSystem.PlaySound(SoundId.BattleStart);
    }

    private void OnPlayerGoldChanged(int gold, bool increase)
    {
        // Only spending makes a sound; gains are covered by the reward and pickup sounds.
        if (!increase && isSaveGameLoaded)
        {
            audioSystem.PlaySound(SoundId.PayCoins);
        }
    }

    private void OnPlayerRubiesChanged(int rubies, bool increase)
    {
        if (!increase && isSaveGameLoaded)
        {
            audioSystem.PlaySound(SoundId.PayRubies);
        }
    }

    private void OnGameScreenChanged(GameScreen gameScreen)
    {
        // Screens not listed here change neither sound nor music.
        switch (gameScreen)
        {
            case GameScreen.Hero:
                audioSystem.PlaySound(SoundId.UIHeroes);
                break;

            case GameScreen.Forge:
                audioSystem.PlaySound(SoundId.UIBlacksmith);
                break;

            case GameScreen.Shop:
            case GameScreen.ShopMenu:
                audioSystem.PlaySound(SoundId.UIShop);
                break;

            case GameScreen.Tavern:
                audioSystem.PlaySound(SoundId.UITavern);
                break;

            case GameScreen.Options:
                audioSystem.PlaySound(SoundId.UISettings);
                break;

            case GameScreen.MainScreen:
            case GameScreen.Lobby:
                audioSystem.SetGameMusic(AudioController.GameMusic.MainTheme);
                break;

            case GameScreen.Battle:
                // Switches the clip and sets the music state to battle, and clears the victory
                // latch so a new round can switch themes again.
                audioSystem.SwitchMusicClipAndPlay(SoundId.BattleTheme01, AudioController.GameMusic.BattleTheme);
                audioSystem.SetGameMusic(AudioController.GameMusic.BattleTheme);
                aPlayerIsCloseToVictory = false;
                break;
        }
    }

    private void OnGameResultKnown(int points, int pointsneededforwin, int rank)
    {
    }

    private void OnTreasureEnabled(bool isenabled)
    {
        // Only enabling a treasure sounds the horn; disabling it is silent.
        if (isenabled)
        {
            HandleOnGameEventStarted();
        }
    }

    private void HandleOnGameEventStarted()
    {
        audioSystem.PlaySound(SoundId.Horn3);
    }

    private void OnGameResultRewardShown(RewardType rewardtype)
    {
        // Only XP and gold rewards have a sound; other reward types are silent.
        switch (rewardtype)
        {
            case RewardType.XP:
                audioSystem.PlaySound(SoundId.XPReward);
                break;
            case RewardType.Gold:
                audioSystem.PlaySound(SoundId.CoinReward);
                break;
        }
    }

    private void OnLeaderboardChanged(System.Collections.Generic.Dictionary<PhotonPlayer, PlayerScore> leaderboard)
    {
        // Once the theme has switched, further leaderboard updates are ignored until the latch is
        // reset.
        if (aPlayerIsCloseToVictory)
        {
            return;
        }

        foreach (PlayerScore player in leaderboard.Values)
        {
            // Threshold example: if 100 points are needed to win, any player with 50 or more
            // switches the theme, while 49 does not.
            if (player.Score < Balancing.Instance.PointsNeededToWinRound * 0.5f)
            {
                continue;
            }

            aPlayerIsCloseToVictory = true;
            // Stops at the first qualifying player, so the clip switch happens once per update
            // even if several players qualify.
            audioSystem.SmoothlySwitchMusicAudioClipOnSource(SoundId.BattleTheme02);
            break;
        }
    }

    private void OnRoundFinished(PhotonPlayer playerWhoWon)
    {
        // delay reset a litle bit to prevent high frequency change of music on lower quality platforms
        Invoke("ResetPlayerCloseToVictory", 1.0f);
    }

    private void ResetPlayerCloseToVictory()
    {
        aPlayerIsCloseToVictory = false;
    }

    private void OnRangeAttackInitialized(int groupID, bool isMine, bool isPlayerGroup)
    {
        // Draw and cancel play for every group regardless of position; only firing and hits are
        // filtered.
        audioSystem.PlaySound(SoundId.ArrowDraw);
    }

    private void OnRangeAttackAborted(int groupID, bool isPlayerGroup, bool b)
    {
        audioSystem.PlaySound(SoundId.ArrowCancel);
    }

    private void OnRangeAttackFired(Vector3 origin, int grouID, bool isPlayerGroup, bool b)
    {
        if (EventOnScreen(origin))
        {
            audioSystem.PlaySound(SoundId.ArrowShot);
        }
    }

    private void OnRangeAttackArrowsHitTargetArea(int ownerId, Vector3 origin)
    {
        // The owner hears the hit even when the target area is off screen; other players hear it
        // only if it is visible.
        if (ownerId == PhotonNetwork.player.ID || EventOnScreen(origin))
        {
            audioSystem.PlaySound(SoundId.ArrowHit);
        }
    }

    private void OnHeroSkillUsed(Hero hero, Vector3 origin)
    {
        if (EventOnScreen(origin))
        {
            // The sound comes from the hero's own method, so each hero can have a different skill
            // sound.
            hero.PlayHeroSkillSound();
        }
    }

    private void OnHeroRangeAttackInitialized(Vector3 origin, bool isMine, bool isPlayerGroup)
    {
        if (EventOnScreen(origin))
        {
            audioSystem.PlaySound(SoundId.MjolnarActivated);
        }
    }

    private void OnHeroRangeAttackFired(Vector3 origin, int groupID, bool isPlayerGroup, bool b)
    {
        if (EventOnScreen(origin))
        {
            audioSystem.PlaySound(SoundId.MjolnarLightning);
        }
    }

    private void OnEnemyArmyCollision(SwarmController swarm1, SwarmController swarm2, Vector3 origin)
    {
        if (EventOnScreen(origin))
        {
            SoundId soundId;
            // The int overload of Random.Range excludes 4, so values 0 to 3 are equally likely and
            // the default branch handles 3.
            switch (Random.Range(0, 4))
            {
                case 0:
                    soundId = SoundId.HitSound1;
                    break;
                case 1:
                    soundId = SoundId.HitSound2;
                    break;
                case 2:
                    soundId = SoundId.HitSound3;
                    break;
                default:
                    soundId = SoundId.HitSound4;
                    break;
            }

            audioSystem.PlaySound(soundId);
        }
    }

    private void OnConquerAreaEntered(int conquererId, ConquerObject.Type objectType, Vector3 origin)
    {
        // Plays only for the local player, regardless of where the area is.
        if (conquererId == PhotonNetwork.player.ID)
        {
            audioSystem.PlaySound(SoundId.Horn1);
        }
    }

    private void OnObjectSuccessfulConquered(int conquererId, ConquerObject.Type objectType, Vector3 origin)
    {
        // Any visible conquest plays this sound, so a local on-screen conquest plays both it and
        // the type-specific sound below.
        if (EventOnScreen(origin))
        {
            audioSystem.PlaySound(SoundId.ObjectiveWon);
        }

        // only play sounds for local player
        if (conquererId == PhotonNetwork.player.ID)
        {
            SoundId soundId;
            switch (objectType)
            {
                case ConquerObject.Type.MercenaryCamp:
                    soundId = SoundId.MercenaryCamp;
                    break;
                case ConquerObject.Type.RuneStone:
                    soundId = SoundId.EnergyGain;
                    break;
                case ConquerObject.Type.Treasure:
                    soundId = SoundId.TreasureChest;
                    break;
                case ConquerObject.Type.PowerUp:
                    soundId = SoundId.TakePotion;
                    break;
                // Unknown types log a warning and return; ObjectiveWon above has already played by
                // then.
                default:
                    DebugController.LogWarning("Not defined ConquerObject-Type, unable to play local sound after conquering complete!");
                    return;
            }

            audioSystem.PlaySound(soundId);
        }
    }

    private void OnPlayerPickedUpGold(int playerId, Vector3 origin)
    {
        if (playerId == PhotonNetwork.player.ID)
        {
            audioSystem.PlaySound(SoundId.PickupCoin1);
        }
    }

    private void OnSwarmBecameHiddenByTrees(int swarmOwnerId, Vector3 origin)
    {
        if (swarmOwnerId == PhotonNetwork.player.ID)
        {
            // Picks one of two hide lines with roughly equal chance; the same pattern is used for
            // the win and lose lines.
            audioSystem.PlaySound(Random.value > 0.5f ? SoundId.VikingHide01 : SoundId.VikingHide02);
        }
    }

    private void OnSwarmSplit(SwarmController swarm)
    {
        // Needs all three checks: owned by this client, the player's swarm, and visible.
        if (swarm.IsMine() && swarm.IsPlayerSwarm() && EventOnScreen(swarm.GetSwarmPosition()))
        {
            audioSystem.PlaySound(SoundId.VikingSplit);
        }
    }

    private void OnSwarmPickedUpMercenaries(int ownerId, Vector3 origin)
    {
        if (ownerId == PhotonNetwork.player.ID)
        {
            audioSystem.PlaySound(SoundId.PickupSoldier);
        }
    }

    private void OnSwarmWinsFight(int ownerId, Vector3 origin)
    {
        if (ownerId == PhotonNetwork.player.ID)
        {
            audioSystem.PlaySound(Random.value > 0.5f ? SoundId.VikingWin01 : SoundId.VikingWin02);
        }
    }

    private void OnSwarmLoosesFight(int ownerId, Vector3 origin)
    {
        if (ownerId == PhotonNetwork.player.ID)
        {
            audioSystem.PlaySound(Random.value > 0.5f ? SoundId.VikingLose01 : SoundId.VikingLose02);
        }
    }

    private void OnPlayerKilled(int victimid, int killerid, bool victimwasplayer)
    {
        // The victim check comes first, so if the local player is both victim and killer only the
        // death sound plays.
        if (victimid == PhotonNetwork.player.ID)
        {
            audioSystem.PlaySound(SoundId.VikingDeath);
        }
        else if (killerid == PhotonNetwork.player.ID)
        {
            audioSystem.PlaySound(SoundId.VikingKill);
        }
    }

    private void OnHeroSwitched(Hero hero)
    {
        // because this gets triggered on pressing the "change" button and not on getting equipped, we need to trigger the change sound manually
        hero.PlayHeroEquiptSound();
    }

    private void OnHeroSelected(Hero hero)
    {
        // Selection plays the hero's own selected sound; equipping is covered by OnHeroSwitched.
        hero.PlayHeroSelectedSound();
    }

    private void OnNationLevelUpScreenShown()
    {
        audioSystem.PlaySound(SoundId.Achievement);
    }

    private void OnHeroLevelUpScreenShown()
    {
        // Requires the local nation to have a current hero, because the result is used without a
        // null check.
        Hero localHero = Player.Instance.CurrentNation.GetCurrentHero();
        localHero.PlayHeroLevelUpSound();
    }

    private void OnSwarmStrengthChanged(int ownerId, bool increased, int newstrength)
    {
        // ignore if not player group
        if (ownerId != PhotonNetwork.player.ID)
        {
            return;
        }

        // Strength losses are silent; only increases of the local group play a sound.
        if (increased)
        {
            audioSystem.PlaySound(SoundId.VikingStrength);
        }
    }

    private void OnUpgradeFinished(int nationID, int upgradeID)
    {
        audioSystem.PlaySound(SoundId.UpgradeFinished);
    }

    private void OnUpgradeUnlocked()
    {
        audioSystem.PlaySound(SoundId.UpgradeUnlocked);
    }
}
