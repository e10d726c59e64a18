using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The forge's army upgrades of the current nation. Every nation has its own copy of the upgrades
/// from the data file and its own saved states; only one upgrade runs at a time.
/// </summary>
public class UpgradeController : MonoBehaviour
{
    #region Public Properties
    public static UpgradeController Instance;

    /// <summary>
    /// The upgrades data; when no asset is assigned, "Upgrades" is loaded from Resources.
    /// </summary>
    [SerializeField]
    private TextAsset jsonUpgrades;

    /// <summary>
    /// Any finished step of this upgrade gives the army its range attack.
    /// </summary>
    public const int RangeAttackUpgradeID = 1100;
    #endregion

    #region Upgrade Events
    /// <summary>
    /// Raised about once per second while an upgrade runs.
    /// </summary>
    public delegate void OnUpgradeHandler(int nationID, int upgradeID, float progress, TimeSpan timeLeft);

    public static event OnUpgradeHandler OnUpgrade;

    public delegate void OnUpgradeStartedHandler(int nationID, int upgradeID);

    public static event OnUpgradeStartedHandler OnUpgradeStarted;

    public delegate void OnUpgradeFinishedHandler(int nationID, int upgradeID);

    public static event OnUpgradeFinishedHandler OnUpgradeFinished;
    #endregion

    #region Private Properties
    private JSONObject jsonUpgradeData;
    private bool parsedUpgrades;

    private Dictionary<int, UpgradeEffect> upgradeEffects = new Dictionary<int, UpgradeEffect>();
    private Dictionary<int, SubUpgrade> subUpgrades = new Dictionary<int, SubUpgrade>();

    // The current nation's upgrades, in the order of the data file
    private List<ArmyUpgrade> upgrades = new List<ArmyUpgrade>();
    private Enums.NationType currentNation = Enums.NationType.None;

    // Saved upgrade states of the nations that are not loaded right now
    private Dictionary<Enums.NationType, JSONObject> nationUpgradeData = new Dictionary<Enums.NationType, JSONObject>();

    private ArmyUpgrade currentUpgrade;
    private DateTime upgradeStartTime;
    private TimeSpan timeLeft;
    private float lastCheck;
    #endregion

    #region UnityFunctions
    private void Awake()
    {
        Instance = this;
    }

    private void OnEnable()
    {
        Nation.OnNationLevelUp += HandleOnNationLevelUp;
    }

    private void OnDisable()
    {
        Nation.OnNationLevelUp -= HandleOnNationLevelUp;
    }

    private void Update()
    {
        if (currentUpgrade == null)
            return;

        // Limits the progress event and the finish check to once per second of game time.
        if (Time.time < lastCheck + 1.0f)
            return;

        lastCheck = Time.time;

        DateTime finishedTime = upgradeStartTime.AddSeconds(currentUpgrade.GetUpgradeDuration());
        timeLeft = finishedTime.Subtract(DateTime.Now);
        if (timeLeft < TimeSpan.Zero)
            timeLeft = TimeSpan.Zero;

        if (OnUpgrade != null)
        {
            double duration = Math.Max(1.0, finishedTime.Subtract(upgradeStartTime).TotalSeconds);
            float progress = Mathf.Clamp01((float)(DateTime.Now.Subtract(upgradeStartTime).TotalSeconds / duration));
            OnUpgrade(GetNationID(), currentUpgrade.ID, progress, timeLeft);
        }

        // Checked after the progress event, so listeners get a last tick before the finished event.
        if (DateTime.Now >= finishedTime)
        {
            FinishCurrentUpgrade();
        }
    }
    #endregion

    #region UpgradeFunctions
    public bool IsUpgrading
    {
        get { return currentUpgrade != null; }
    }

    public ArmyUpgrade GetCurrentUpgrade()
    {
        return currentUpgrade;
    }

    /// <summary>
    /// Seconds left of the running upgrade, as of the last tick.
    /// </summary>
    public int GetTimeLeftForCurrentUpgrade()
    {
        return currentUpgrade == null ? 0 : (int)timeLeft.TotalSeconds;
    }

    /// <summary>
    /// Starts the current step of an open upgrade now. The caller pays for it.
    /// </summary>
    public bool StartUpgrade(Upgrade upgrade)
    {
        ArmyUpgrade armyUpgrade = upgrade as ArmyUpgrade;
        if (armyUpgrade == null || IsUpgrading || armyUpgrade.GetState() != UpgradeState.Open ||
            !AreAllPreviousUpgradesAtLastOnceDone(armyUpgrade.ID) || !armyUpgrade.CanUpgrade())
        {
            DebugController.LogWarning("Can't start upgrade " + (upgrade != null ? upgrade.ID.ToString() : "null"));
            return false;
        }

        StartUpgrade(armyUpgrade, DateTime.Now);
        return true;
    }

    private void StartUpgrade(ArmyUpgrade upgrade, DateTime startTime)
    {
        if (upgrade.GetState() != UpgradeState.Upgrading)
        {
            upgrade.StartUpgrade();
        }
        currentUpgrade = upgrade;
        upgradeStartTime = startTime;
        timeLeft = TimeSpan.FromSeconds(upgrade.GetUpgradeDuration()) - DateTime.Now.Subtract(startTime);
        lastCheck = float.MinValue;

        if (OnUpgradeStarted != null)
            OnUpgradeStarted(GetNationID(), upgrade.ID);
    }

    /// <summary>
    /// Buys the current step of an open upgrade outright with rubies, or skips the rest of the
    /// running one. The price is the upgrade's instant price or the skip price of the time left.
    /// </summary>
    public void InstantUpgrade(Upgrade upgrade)
    {
        ArmyUpgrade armyUpgrade = upgrade as ArmyUpgrade;
        if (armyUpgrade == null)
            return;

        int price;
        if (armyUpgrade == currentUpgrade)
        {
            price = Balancing.Instance.CalcSkipPrice((float)timeLeft.TotalSeconds);
        }
        else if (!IsUpgrading && armyUpgrade.GetState() == UpgradeState.Open && AreAllPreviousUpgradesAtLastOnceDone(armyUpgrade.ID))
        {
            price = armyUpgrade.GetInstantUpgradeSkipPrice();
        }
        else
        {
            DebugController.LogWarning("Can't skip upgrade " + armyUpgrade.ID);
            return;
        }

        if (!Player.Instance.HasEnoughRubies(price))
        {
            UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.NotEnoughCurrency, new Reward(RewardType.Rubies, price));
            return;
        }

        Player.Instance.RemoveRubies(price);
        currentUpgrade = armyUpgrade;
        FinishCurrentUpgrade();
    }

    private void FinishCurrentUpgrade()
    {
        ArmyUpgrade finishedUpgrade = currentUpgrade;
        currentUpgrade = null;
        timeLeft = TimeSpan.Zero;
        finishedUpgrade.FinishUpgrade();

        DebugController.Log("Upgrade " + finishedUpgrade.ID + " finished");
        if (OnUpgradeFinished != null)
            OnUpgradeFinished(GetNationID(), finishedUpgrade.ID);
    }

    /// <summary>
    /// Locks every upgrade of the current nation again and unlocks those its level allows.
    /// </summary>
    public void ResetAllUpgrades()
    {
        currentUpgrade = null;
        foreach (ArmyUpgrade upgrade in Upgrades)
        {
            upgrade.Reset();
        }
    }

    private void HandleOnNationLevelUp(int level)
    {
        // The event comes from every nation, also while saves are loaded, so the current nation's
        // own level is used.
        if (currentNation == Enums.NationType.None || Player.Instance == null || Player.Instance.CurrentNation == null)
            return;

        UnlockUpgrades(Player.Instance.CurrentNation.Level);
    }

    private void UnlockUpgrades(int level)
    {
        foreach (ArmyUpgrade upgrade in upgrades)
        {
            upgrade.UpdateUnlockState(level);
        }
    }

    private int GetNationID()
    {
        return Player.Instance != null ? Player.Instance.NationId : (int)currentNation;
    }
    #endregion

    #region Queries
    public List<ArmyUpgrade> GetAllUpgrades()
    {
        return Upgrades;
    }

    public Upgrade GetUpgradeByID(int id)
    {
        foreach (ArmyUpgrade upgrade in Upgrades)
        {
            if (upgrade.ID == id)
                return upgrade;
        }
        return null;
    }

    /// <summary>
    /// The upgrade that the given nation level unlocks, or null.
    /// </summary>
    public Upgrade GetUpgradeByLevel(int level)
    {
        foreach (ArmyUpgrade upgrade in Upgrades)
        {
            if (upgrade.UnlockLevel == level)
                return upgrade;
        }
        return null;
    }

    /// <summary>
    /// Returns a copy, so every nation's upgrade keeps its own step states.
    /// </summary>
    public SubUpgrade GetSubUpgradeByID(int id)
    {
        ParseUpgrades();
        SubUpgrade subUpgrade;
        if (subUpgrades.TryGetValue(id, out subUpgrade))
            return subUpgrade.GetClone();

        DebugController.LogWarning("SubUpgrade " + id + " not found!");
        return null;
    }

    public UpgradeEffect GetUpgradeEffectByID(int id)
    {
        ParseUpgrades();
        UpgradeEffect effect;
        upgradeEffects.TryGetValue(id, out effect);
        return effect;
    }

    /// <summary>
    /// The running upgrade of that category, otherwise its first open one.
    /// </summary>
    public ArmyUpgrade GetNextAvailableUpgrade(ArmyUpgradeCategory category)
    {
        if (currentUpgrade != null && currentUpgrade.UpgradeCategory == category)
            return currentUpgrade;

        foreach (ArmyUpgrade upgrade in Upgrades)
        {
            if (upgrade.UpgradeCategory == category && upgrade.GetState() == UpgradeState.Open)
                return upgrade;
        }
        return null;
    }

    public bool CheckSpecificUpgradeForState(int upgradeID, UpgradeState state)
    {
        Upgrade upgrade = GetUpgradeByID(upgradeID);
        return upgrade != null && upgrade.GetState() == state;
    }

    /// <summary>
    /// True when every upgrade listed before this one in its category has at least one step done.
    /// </summary>
    public bool AreAllPreviousUpgradesAtLastOnceDone(int upgradeID)
    {
        ArmyUpgrade upgrade = GetUpgradeByID(upgradeID) as ArmyUpgrade;
        if (upgrade == null)
            return false;

        foreach (ArmyUpgrade previous in Upgrades)
        {
            if (previous == upgrade)
                return true;

            if (previous.UpgradeCategory == upgrade.UpgradeCategory && previous.GetSubUpgradesDoneCount() == 0)
                return false;
        }
        return true;
    }

    public bool IsRangAttackEnabled()
    {
        Upgrade rangeUpgrade = GetUpgradeByID(RangeAttackUpgradeID);
        return rangeUpgrade != null && rangeUpgrade.GetSubUpgradesDoneCount() > 0;
    }

    /// <summary>
    /// Factors for the local army: 1 plus the effects of every finished step.
    /// </summary>
    public ArmyUpgradeEffect GetActiveArmyUpgradEffects()
    {
        ArmyUpgradeEffect effects = new ArmyUpgradeEffect(true);
        foreach (ArmyUpgrade upgrade in Upgrades)
        {
            effects.Add(upgrade.GetActiveUpgradeEffects());
        }
        return effects;
    }

    /// <summary>
    /// Factors for a bot of the given army level: every upgrade that level unlocks counts as fully
    /// done.
    /// </summary>
    public ArmyUpgradeEffect GetArmyUpgradeEffectsMaxedToLevelForAi(int level)
    {
        ArmyUpgradeEffect effects = new ArmyUpgradeEffect(true);
        foreach (ArmyUpgrade upgrade in Upgrades)
        {
            if (upgrade.UnlockLevel > level)
                continue;

            foreach (SubUpgrade subUpgrade in upgrade.GetSubUpgradeList())
            {
                effects.Add(subUpgrade.GetUpgradeEffects());
            }
        }
        return effects;
    }
    #endregion

    #region NationsAndParsing
    /// <summary>
    /// Upgrades are built on first use for the player's current nation.
    /// </summary>
    private List<ArmyUpgrade> Upgrades
    {
        get
        {
            if (currentNation == Enums.NationType.None && Player.Instance != null && Player.Instance.CurrentNation != null)
            {
                LoadUpgradeForNation(Player.Instance.CurrentNation.GetNationType(), Enums.NationType.None);
            }
            return upgrades;
        }
    }

    /// <summary>
    /// Keeps the states of the last nation and loads those of the selected one.
    /// </summary>
    public void LoadUpgradeForNation(Enums.NationType selectedNation, Enums.NationType lastNation)
    {
        if (lastNation != Enums.NationType.None && lastNation == currentNation)
        {
            nationUpgradeData[lastNation] = SaveNationUpgrades();
        }

        JSONObject nationData;
        nationUpgradeData.TryGetValue(selectedNation, out nationData);
        BuildNationUpgrades(selectedNation, nationData);
    }

    private void BuildNationUpgrades(Enums.NationType nation, JSONObject nationData)
    {
        ParseUpgrades();
        currentNation = nation;
        currentUpgrade = null;
        upgrades = new List<ArmyUpgrade>();

        JSONObject jsonArmyUpgrades = jsonUpgradeData.GetField("Upgrades");
        if (jsonArmyUpgrades != null)
        {
            foreach (JSONObject jsonUpgrade in jsonArmyUpgrades.list)
            {
                upgrades.Add(ArmyUpgrade.ParseArmyUpgrade(jsonUpgrade));
            }
        }

        int runningUpgradeID = -1;
        int startTimestamp = -1;
        if (nationData != null)
        {
            JSONObject savedUpgrades = nationData.GetField("Upgrades");
            if (savedUpgrades != null)
            {
                foreach (JSONObject savedUpgrade in savedUpgrades.list)
                {
                    int id;
                    savedUpgrade.GetField(out id, "Id", -1);
                    Upgrade upgrade = GetUpgradeFromList(id);
                    if (upgrade != null)
                        upgrade.LoadUpgrade(savedUpgrade);
                }
            }
            nationData.GetField(out runningUpgradeID, "UpgradeId", -1);
            nationData.GetField(out startTimestamp, "StartTime", -1);
        }

        if (Player.Instance != null && Player.Instance.CurrentNation != null)
        {
            UnlockUpgrades(Player.Instance.CurrentNation.Level);
        }

        // A running upgrade goes on from its saved start; one that should have ended already
        // finishes on the next tick.
        ArmyUpgrade runningUpgrade = GetUpgradeFromList(runningUpgradeID);
        if (runningUpgrade != null && runningUpgrade.GetState() == UpgradeState.Upgrading)
        {
            StartUpgrade(runningUpgrade, startTimestamp > 0 ? Helpers.TimeFromUnixTimestamp(startTimestamp) : DateTime.Now);
        }
    }

    private ArmyUpgrade GetUpgradeFromList(int id)
    {
        foreach (ArmyUpgrade upgrade in upgrades)
        {
            if (upgrade.ID == id)
                return upgrade;
        }
        return null;
    }

    /// <summary>
    /// Reads effects, then steps, then upgrades: each refers to the ones before by ID.
    /// </summary>
    private void ParseUpgrades()
    {
        if (parsedUpgrades)
            return;
        parsedUpgrades = true;

        TextAsset asset = jsonUpgrades != null ? jsonUpgrades : Resources.Load<TextAsset>("Upgrades");
        jsonUpgradeData = new JSONObject(asset != null ? asset.text : "{}");

        JSONObject jsonEffects = jsonUpgradeData.GetField("UpgradeEffects");
        if (jsonEffects != null)
        {
            foreach (JSONObject jsonEffect in jsonEffects.list)
            {
                UpgradeEffect effect = UpgradeEffect.ParseUpgradeEffect(jsonEffect);
                upgradeEffects[effect.ID] = effect;
            }
        }

        JSONObject jsonSubUpgrades = jsonUpgradeData.GetField("SubUpgrades");
        if (jsonSubUpgrades != null)
        {
            foreach (JSONObject jsonSubUpgrade in jsonSubUpgrades.list)
            {
                SubUpgrade subUpgrade = SubUpgrade.ParseSubUpgrade(jsonSubUpgrade);
                subUpgrades[subUpgrade.ID] = subUpgrade;
            }
        }
    }
    #endregion

    #region SaveAndLoad
    private JSONObject SaveNationUpgrades()
    {
        JSONObject jsonNation = new JSONObject(JSONObject.Type.OBJECT);
        JSONObject jsonUpgradeList = new JSONObject(JSONObject.Type.ARRAY);
        foreach (ArmyUpgrade upgrade in upgrades)
        {
            jsonUpgradeList.Add(upgrade.SaveUpgrade());
        }
        jsonNation.AddField("Upgrades", jsonUpgradeList);
        jsonNation.AddField("UpgradeId", currentUpgrade != null ? currentUpgrade.ID : -1);
        jsonNation.AddField("StartTime", currentUpgrade != null ? Helpers.UnixTimestampFromDateTime(upgradeStartTime) : -1);
        return jsonNation;
    }

    /// <summary>
    /// The upgrade states of every nation, keyed by the nation's name.
    /// </summary>
    public JSONObject SaveValues()
    {
        if (currentNation != Enums.NationType.None)
        {
            nationUpgradeData[currentNation] = SaveNationUpgrades();
        }

        JSONObject jsonData = new JSONObject(JSONObject.Type.OBJECT);
        foreach (KeyValuePair<Enums.NationType, JSONObject> nationData in nationUpgradeData)
        {
            jsonData.AddField(nationData.Key.ToString(), nationData.Value);
        }
        PlayerPrefs.SetString("Upgrades", jsonData.ToString());
        return jsonData;
    }

    /// <summary>
    /// Reads what SaveValues wrote and loads the given nation's upgrades. Without JSON the data
    /// comes from PlayerPrefs; without either every upgrade starts from the data file.
    /// </summary>
    public void LoadValues(Enums.NationType nation, JSONObject jsonData)
    {
        if (jsonData == null && PlayerPrefs.HasKey("Upgrades"))
        {
            jsonData = new JSONObject(PlayerPrefs.GetString("Upgrades"));
        }
        nationUpgradeData.Clear();
        if (jsonData != null && jsonData.keys != null)
        {
            for (int i = 0; i < jsonData.keys.Count && i < jsonData.list.Count; i++)
            {
                Enums.NationType savedNation;
                if (Enum.TryParse(jsonData.keys[i], out savedNation))
                {
                    nationUpgradeData[savedNation] = jsonData.list[i];
                }
            }
        }

        JSONObject nationData;
        nationUpgradeData.TryGetValue(nation, out nationData);
        BuildNationUpgrades(nation, nationData);
    }
    #endregion
}
