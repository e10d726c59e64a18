/*
 * Holds the game's tuning values on one scene object that survives scene loads and is reached
 * through a static reference set in Awake. It also turns some of them into gold, time and rubies
 * conversions. When enabled it asks the server communication controller to fetch balancing data.
 * ParseJSON overwrites every public instance field from a deserialized JSON object, so inspector
 * defaults only last until that runs. Two curves drive the conversions: a gold price into waiting
 * seconds, and seconds into a rubies price for skipping. Several lists hold ten entries, one per
 * level index from 0 to 9.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FullSerializer;
using UnityEngine;

public class Balancing : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so when several instances wake the last one wins. Being static,
    /// ParseJSON's instance-field copy leaves it untouched.
    /// </summary>
    public static Balancing Instance;

    public string BalancingVersion;


    [Header("Camera Zoom")]
    [Space(10)]
    public float[] DefaultZoom;
    public float[] MaxZoom;
    public float[] RangedZoom;
    public float[] StandingZoomOut;

    [Header("Battle Contact Damage")]
    [Space(10)]
    [Tooltip("Damage for each army")]
    public float[] SwarmDamage0;

    [Space(10)]
    [Header("Swarm Speed")]
    [Tooltip("Swarm speed in percent for each army strength")]
    public int[] SwarmSpeedDependingOnSwarmStrength;

    [Space(10)]
    [Header("Split Speed Up")]
    public AnimationCurve SplitSpeedUpBehaviour;
    public int EnergyCostFormationChangeCircle;
    public int RelictExpBuffDuration;

    public bool XpForKillActive;

    [Header("Calculation Price Time Skip")]
    [Space(10)]
    public AnimationCurve GoldToTimeCurve;

    public AnimationCurve TimeToSkipCurve;

    public enum HitIntensity
    {
        Weak,
        Regular,
        Critical
    }

    #region Battle

    public byte MaxPlayersPerRoomCount = 8;
    public ushort PlayerBoidsAtStart = 5;

    public List<ushort> PlayerLegionToBoidSize = new List<ushort>()
    {
            5,
            25,
            50
    };

    public int MaxBoidAmount = 400;
    public int MaxVisualBoidAmount = 100;
    public int TimeInInvincibleStateAtRespawn = 10;
    public int AllowedIdleTime = 30;

    [Space(10)]
    [Header("Reward Requirements")]
    public int TimeForHalfReward = 60;
    public int TimeForFullReward = 180;
    public int MinPointsForReward = 100;
    public int TargetNationLevelForLovooUser = 5;

    [Header("Army Indicator")]
    [Space(10)]
    public float MaxIndiciatorDisplayDistance = 75f;
    public bool HideIndicatorOfSmallerPlayers = true;
    public float IndicatorMinScale = 0.35f;
    public float IndicatorMaxScale = 1.5f;

    [Header("Army Audio")]
    [Space(10)]
    public float ArmySoundCutoffDistance = 80f;
    public float SplitWalkSoundPitch = 1.5f;

    [Tooltip(
        "Linear scale for detection range increase depending on enemy army size. So factor of 1.5 increases detection range by 50% if army is full sized")]
    public float IndicatorArmySizeRelativDetectionScale = 2.5f;

    [Header("Battle PowerUps")]
    [Space(10)]
    public int PowerUpCaptureRewardXp = 100;
    public int PowerUpSawnFrequence = 30;
    public int PowerUpAttackDuration = 10;
    public int PowerUpDefenseDuration = 10;
    public int PowerUpSpeedDuration = 10;

    [Header("Sound")]
    [Space(10)]
    public float MinTimeBetweenArmyResponseSounds = 2f;

    public float LookForwardToSwarmDirection = 30f;

    public float CameraInterpolationSpeed = 0.005f;

    [Range(0, 400f)]
    public List<float> MaxDistanceFromCenter = new List<float>()
    {
        20f, 25f, 30f, 35f, 40f, 45f, 50f, 55f, 60f, 65f
    };

    public float TimeSwarmsStaysInvincibleIfHit = 3f;

    public float SlowDownFactorOnAttack = 5f;
    public float SlowDownTimeOnAttack = 2f;

    [Range(0, 1f)]
    public float CollisionSpeedDecrease = 0.5f;

    public List<int> TreeCountForSpeedDecreaseSwarmStrength = new List<int>()
    {
        1, 1, 1, 1, 2, 2, 2, 3, 3, 3
    };

    [Range(0, 1f)]
    public List<float> ForestSpeedDecrease = new List<float>()
    {
        1f, 1f, 1f, 1f, 0.95f, 0.9f, 0.85f, 0.80f, 0.75f, 0.7f
    };

    [Header("Swarm Strength")]
    [Space(10)]
    public int MaxSwarmStrengthToHideInForest = 7;

    public List<float> SwarmRadius = new List<float>()
    {
        1,
        2,
        4,
        7,
        11,
        15,
        20,
        24,
        28,
        30
    };

    [Header("Max Collectable Boids")]
    [Space(10)]
    public List<int> MaxCollectableBoids = new List<int>()
    {
            10,
            20,
            40,
            80,
            120,
            200,
            300,
            400,
            500,
            700
    };

    [Space(10)]
    [Header("Visible Start Boids")]
    public List<int> VisibleStartBoids = new List<int>()
    {
            1,
            10,
            30,
            50,
            65,
            80,
            95,
            110,
            125,
            140
    };

    [Header("Max Additional Visible Boids")]
    [Space(10)]
    public List<int> MaxAdditionalVisibleBoids = new List<int>()
    {
            9,
            19,
            15,
            10,
            10,
            10,
            10,
            10,
            10,
            0
    };

    [Header("Special Boids")]
    [Space(10)]
    public List<int> SpecialBoids = new List<int>()
    {
            1,
            1,
            1,
            1,
            2,
            3,
            4,
            5,
            6,
            7
    };

    [Header("Cooldown Times")]
    [Space(10)]
    public int FormationChangeCooldown = 5;

    public float GlobalActionFreezeCoolDown = 2f;

    [Space(10)]
    [Header("Energy Management")]
    public int DefaultStartEnergy = 10;

    public int EnergyCostSplit = 10;
    public int EnergyCostArrowShot = 50;
    public int EnergyCostPerSecondInFight = 10;
    public int EnergyRestoreInNoEnergyMode = 1;
    public float EnergyRestoreIntervall = 5f;
    public int EnergyNeededToLeaveNoEnergyState = 100;
    public int EnergyLowState = 250;

    /// <summary>
    /// Only the capacity is 10; the list starts with Count 0. Its entries must come from the
    /// inspector or from ParseJSON before anything indexes it.
    /// </summary>
    public List<float> SplitSpeedUp = new List<float>(10);
    public List<float> SplitTime = new List<float>(10);

    [Header("Swarm Rotation Speed (depends on boid count)")]
    [Space(10)]
    public float RotationSpeedTill20 = 6f;

    public float RotationSpeedTill40 = 5f;
    public float RotationSpeedTill80 = 4f;
    public float RotationSpeedTill120 = 3f;
    public float RotationSpeedTill200 = 2.5f;
    public float RotationSpeedTill300 = 2f;
    public float RotationSpeedTill400 = 1.5f;
    public float RotationSpeedTill500 = 1f;
    public float RotationSpeedOver500 = 0.5f;

    [Space(10)]
    [Header("Swarm Fight Surprise/Battle State")]
    public float SurpriseStateCooldown = 2f;

    public float BattleStateCooldown = 2f;

    #endregion Battle
    #region Boids

    [Header("Boids")]
    [Space(10)]
    public float DeathAnimationTimeToWait = 1.5f;
    #endregion Boids

    #region Formation

    [Header("Formation")]
    [Space(10)]
    [Header("Circle Formation")]
    public int FormationBonusAttackCircle = 100;

    public int FormationBonusDefenseCircle = 100;
    public int FormationBonusSpeedCircle = 100;
    public int EnergyRestoreInCircleFormation = 1;
    public int EnergyCostInFightInCircleFormation = 100;
    public int DamageFromArrowInCircleFormation = 100;

    [Header("Range Attack Value Management")]
    [Space(10)]
    public float BaseRadius = 1f;

    public float RadiusSteps = 0.5f;
    /// <summary>
    /// Like SplitSpeedUp, this and the next list start empty despite the capacity of 10.
    /// </summary>
    public List<float> BaseDamageByLevel = new List<float>(10);
    public List<int> EnergyDamageByLevel = new List<int>(10);
    public float RangeAttackCoolDown = 10f;
    public float WeakHitFactor = 0.5f;
    public float CriticalHitFactor = 2f;

    public float RangeAttackDelay = 3f;
    public float RangeAttackSlowDown = 2f;
    public float SlowDownFactorOnRangeAttackHit = 5f;
    public float SlowDownTimeOnRangeAttackHit = 2f;

    [Header("Merge'n'Split Values")]
    [Tooltip("Defines how many soldiers are required to split a single swarm.")]
    [Space(10)]
    public int MinSizeForSplit = 10;
    public int MaxSplitAmount = 4;
    public float SplittCoolDown = 2f;

    /// <summary>
    /// Also starts empty until filled from the inspector or ParseJSON.
    /// </summary>
    public List<float> MergeSpeed = new List<float>();

    [Range(0, 2.5f)]
    public float FactorForMerge = 0.8f;

    #endregion Formation

    #region Objectives

    [Space(4)]
    [Header("Objectives")]
    [Header("Relicts")]
    [Space(10)]
    public int RelictExpBuffValue = 50;
    [Range(0, 2f)]
    public float RelictAttackBuffValue = 0.2f;
    public float RelictAttackBuffDuration = 1f;
    [Range(0, 2f)]
    public float RelictDefenseBuffValue = 0.2f;
    public float RelictDefenseBuffDuration = 1f;
    [Range(0, 2f)]
    public float RelictSpeedBuffValue = 0.15f;
    public float RelictSpeedBuffDuration = 0.5f;
    public int RelictEnergyBuffValue = 9999;
    public float RelictEnergyBuffDuration = 0.5f;

    [Header("Offset for Spawn")]
    public int RelictSpawnMinOffset = 10;
    public int RelictSpawnMaxOffset = 20;

    #endregion Objectives

    #region Game Round

    [Space(10)]
    [Header("Game Round")]
    public int PointsNeededToWinRound = 2000;
    /// <summary>
    /// Ascending thresholds whose last value equals PointsNeededToWinRound.
    /// </summary>
    public int[] PointsAnnouncement = new[]
    {
        500,
        1000,
        1300,
        2000
    };
    public int PointsPerKill = 100;

    public int RoundTimeInSeconds = 600;

    #endregion Game Round

    #region Reward savings

    [Header("Time to wait for Death An")]
    [Space(10)]
    [Header("XP Rewards")]
    [Space(10)]
    public int XpCollectBoids = 5;

    public int CollectBoidsForXp = 100;
    public int XpKillPlayer = 5;
    public int XpMatchWon = 50;
    /// <summary>
    /// Holds as many entries as MaxPlayersPerRoomCount allows, eight, and BonusGoldForRank below
    /// has the same layout.
    /// </summary>
    public List<int> XpMatchRanking = new List<int>(8)
    {
            40, 40, 40, 40,
            30, 30 ,30, 30
    };

    [Header("Gold Rewards")]
    [Space(10)]
    public Vector2 InGameLevelGoldValue = new Vector2(1, 5f);

    public int BonusGoldForWin = 15;
    public List<int> BonusGoldForRank = new List<int>(8)
    {
            40, 40, 40, 40,
            30, 30 ,30, 30
    };

    [Space(10)]
    [Header("Offline Mode Reward Factor")]
    public float GoldOfflineCollectFactor = 0.5f;

    public float GoldOfflineMatchFactor = 0.5f;
    public float XpOfflineCollectFactor = 0.5f;
    public float XpOfflineMatchFactor = 0.5f;

    public int GoldToRubiesFactor = 50;

    #endregion Reward savings

    #region WaitingScreen

    [Space(10)]
    [Header("WaitingScreen")]
    public int WaitingScreenTimeToWait = 3;

    #endregion WaitingScreen
    #region Ai

    [Header("Ai Settings")]
    [Space(10)]
    public BotDifficulty[] BotDifficulties = new BotDifficulty[5];

    public PlayerLevel[] PlayerLevels = new PlayerLevel[5];

    #endregion Ai

    #region Hero Settings

    [Header("Hero Range Attack")]
    [Space(10)]
    public float HeroAttackRadius = 3f;

    public List<int> HeroRangeAttackDamage = new List<int>()
    {
            5,
            10,
            20,
            40,
            60,
            100,
            150,
            200,
            250,
            300
    };

    public List<int> HeroRangeEnergyDamage = new List<int>()
    {
            100,
            100,
            100,
            100,
            100,
            100,
            100,
            100,
            100,
            100
    };

    #endregion Hero Settings

    /// <summary>
    /// Integer division drops the fraction before rounding, so with a factor of 50 both 120 and 149
    /// gold give 2. A factor of 0 throws DivideByZeroException.
    /// </summary>
    public int ConvertGoldToRubies(int goldValue)
    {
        return Mathf.RoundToInt((goldValue / GoldToRubiesFactor));
    }

    /// <summary>
    /// Turns a gold price into waiting seconds. The price is clamped to the last curve key's time.
    /// The curve value at that price is multiplied by the price and rounded to whole minutes, then
    /// returned as seconds. For example, a price of 10 where the curve gives 0.5 yields 5 minutes,
    /// returned as 300. The curve needs at least one key, since Last throws on an empty key array.
    /// </summary>
    public int CalcTimeOnPrice(float goldPrice)
    {
        if (GoldToTimeCurve.keys.Last().time < goldPrice)
        {
            // The clamp rounds the last key's time, so a last key at 99.6 clamps the price to 100.
            // That sits slightly past the curve's end, where Evaluate follows the curve's
            // post-wrap mode.
            goldPrice = Mathf.RoundToInt(GoldToTimeCurve.keys.Last().time);
        }
        var evaluate = GoldToTimeCurve.Evaluate(goldPrice);
        var time = Mathf.RoundToInt(evaluate * goldPrice);
        // A one-minute floor: any rounded result of 0 or less returns 60 seconds.
        if (time < 1)
        {
            return 60;
        }

        return time * 60;
    }

    /// <summary>
    /// Turns seconds into a rubies price. Seconds become minutes, clamped to the last key's time
    /// without rounding, and the curve value times the minutes is rounded. For example, 600 seconds
    /// is 10 minutes, and if the curve gives 2 there the price is 20. The curve needs at least one
    /// key.
    /// </summary>
    public int CalcSkipPrice(float seconds)
    {
        var minutes = seconds / 60f;

        if (TimeToSkipCurve.keys.Last().time < minutes)
        {
            minutes = TimeToSkipCurve.keys.Last().time;
        }
        var evaluate = TimeToSkipCurve.Evaluate(minutes);
        var rubiesPrice = Mathf.RoundToInt(evaluate * minutes);
        // A minimum price of 5, which also covers zero or negative seconds.
        if (rubiesPrice < 5)
        {
            return 5;
        }

        return rubiesPrice;
    }

    /// <summary>
    /// Returns silently when the server controller does not exist yet. Nothing retries, so the
    /// fields keep their current values.
    /// </summary>
    public void LoadBalancingData()
    {
        if (ServerCommunicationController.Instance == null)
        {
            return;
        }
        ServerCommunicationController.Instance.GetBalancingData();
    }

    /// <summary>
    /// Same guard as the parameterless overload, handing customUrl to the controller.
    /// </summary>
    public void LoadBalancingData(string customUrl)
    {
        if (ServerCommunicationController.Instance == null)
        {
            return;
        }
        ServerCommunicationController.Instance.GetBalancingData(customUrl);
    }

    /// <summary>
    /// Replaces the whole tuning set with values deserialized from the given JSON object.
    /// </summary>
    public void ParseJSON(JSONObject json)
    {
        var serializer = new fsSerializer();
        // The compact print loses every double quote, including the ones around keys and strings.
        // The source must therefore carry single quotes inside its strings, which the next line
        // turns into double quotes. For example, a key printed as "'MinSizeForSplit'" becomes
        // 'MinSizeForSplit' and then "MinSizeForSplit". A plain "MinSizeForSplit" would end up
        // with no quotes at all.
        var serializedString = json.Print(false).Replace("\"", string.Empty);
        serializedString = serializedString.Replace("'", "\"");
        var deserializedData = fsJsonParser.Parse(serializedString);

        object deserializeObject = null;

        // AssertSuccess stops the method on a failed deserialization, before any field is copied.
        serializer.TryDeserialize(deserializedData, typeof(Balancing), ref deserializeObject).AssertSuccess();
        // Every public instance field is overwritten, including ones absent from the JSON, which
        // take the deserialized object's value instead of keeping the current one. Private and
        // static members, Instance among them, are not copied.
        var fieldsSave = deserializeObject.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance);
        foreach (var fieldSave in fieldsSave)
        {
            fieldSave.SetValue(this, fieldSave.GetValue(deserializeObject));
        }

        DebugController.Log("Balancing loaded");
    }

    private void Awake()
    {
        // Set here because Awake runs before this object's OnEnable, which starts the data
        // request.
        Instance = this;
        // Keeps the tuning object alive across scene loads so Instance stays valid.
        DontDestroyOnLoad(gameObject);
    }

    private void OnEnable()
    {
        // Runs on every enable, so disabling and re-enabling the object requests the data again.
        LoadBalancingData();
    }

    /// <summary>
    /// Indexes directly: swarmStrength must lie between 0 and SwarmDamage0.Length - 1, or an
    /// IndexOutOfRangeException is thrown.
    /// </summary>
    public float GetSwarmDamage(int swarmStrength)
    {
        return SwarmDamage0[swarmStrength];
    }
}
