/*
 * Holds the persistent player profile: rubies, name, the nations parsed from the jsonNation text
 * asset, and which nation is current. Awake publishes the object as the static Instance and keeps
 * it across scene loads; nations are parsed once, in Start or on the first SwitchNation, whichever
 * comes first. LoadValues restores state from PlayerPrefs or a JSON object, while SaveValues
 * writes the same fields to both PlayerPrefs and a returned JSON object, storing each nation under
 * its enum name. Changes to rubies, name, nation, gold and XP are announced through static events.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using I2.Loc;

public class Player : MonoBehaviour
{
    public static Player Instance;

	public TextAsset jsonNation;

	[SerializeField]
    private Nation currentNation;
    private RewardLevel rewardLevel;

	private float rewardFactor = 0.0f;

    public Nation CurrentNation
    {
        get
        {
            return currentNation;            
        }
        // Setting the nation raises OnNationChanged with the new nation's type when anyone
        // subscribes.
        private set
        {
            currentNation = value;
            if (OnNationChanged != null)
                OnNationChanged(currentNation.GetNationType());
        }
    }

    /// <summary>
    /// Reads the backing field, so it yields 0 before any nation is chosen.
    /// </summary>
    public int NationId
    {
        get
        {
            if (currentNation == null)
                return 0;

            return currentNation.NationID;
        }
    }

    public void SetRewardLevel(RewardLevel value)
    {
        rewardLevel = value;
    }

    public RewardLevel GetRewardLevel()
    {
        return this.rewardLevel;
    }

    private Dictionary<Enums.NationType, Nation> nations = new Dictionary<Enums.NationType, Nation>();

	/// <summary>
	/// half maps to 0.5, full maps to 1.0, and any other level maps to 0.
	/// </summary>
	public float GetRewardFactor()
	{
		var value = 0.0f;
		switch (rewardLevel)
		{
			case RewardLevel.half:
				value = 0.5f;
				break;
			case RewardLevel.full:
				value = 1.0f;
				break;
			default:
				break;
		}
		return value;
	}

	[ContextMenu("Test add 50xp to Nation")]
	private void TestAddNationXp()
	{
		currentNation.AddNationXp(50);
	}

	[ContextMenu("Test LevelUp Nation")]
	public void TestLevelUpNation()
	{
		currentNation.AddNationXp(currentNation.GetXpAmountForLevelUp());
	}

	[ContextMenu("Test LevelDown Nation")]
	public void TestLevelDownNation()
	{
		CurrentNation.TestLevelDownNation ();
	}

	[ContextMenu("Test add 50xp to Hero")]
	private void TestAddHeroXp()
	{
		Hero hero = currentNation.GetCurrentHero();
		if (hero != null)
		{
			hero.AddXp(50);
		}
	}

	[ContextMenu("Test Levelup Hero")]
	public void TestLevelUpHero()
	{
		Hero hero = currentNation.GetCurrentHero();
		if (hero != null)
		{
			hero.AddXp(hero.GetXpAmountForLevelUp());
		}
	}

	[ContextMenu("Test LevelDown Hero")]
	public void TestLevelDownHero()
	{
		Hero hero = currentNation.GetCurrentHero();
		if (hero != null)
		{
            hero.TestLevelDownHero ();
		}
	}

	[ContextMenu("Test Switch Nation")]
	void TestSwitchNation()
	{
		switch (currentNation.GetNationType())
		{
			case Enums.NationType.Vikings:
				SwitchNation(Enums.NationType.Romans);
				break;
			case Enums.NationType.Romans:
				SwitchNation(Enums.NationType.Vikings);
				break;
		}
	}


    public int Rubies
    {
        get
        {
            return rubies;
        }
        private set
        {
            // increase compares against the old value: going from 30 to 25 reports false, going
            // from 25 to 30 reports true, and an unchanged value reports false.
            bool increase = value > rubies;
            rubies = value;
            if (OnPlayerRubiesChanged != null)
                OnPlayerRubiesChanged(value, increase);
        }
    }

    public bool HasEnoughRubies(int amount)
    {
        return rubies >= amount;
    }

    /// <summary>
    /// Only negative amounts are rejected; the balance is not compared here, since that is what
    /// HasEnoughRubies checks.
    /// </summary>
    public void AddRubies(int amount)
    {
        if (amount < 0)
            return;

        Rubies += amount;
    }

    public void RemoveRubies(int amount)
    {
        if (amount < 0)
            return;

        Rubies -= amount;
    }

    /// <summary>
    /// Gets the match making tier according to the players level
    /// </summary>
    /// <returns></returns>
    public int GetMatchMakingTier()
    {
        // Level 10 or lower gives tier 1, levels 11 to 20 give tier 2, and level 21 upward gives
        // tier 3.
        if (currentNation.Level <= 10)
            return 1;
        else if (currentNation.Level <= 20)
            return 2;
        else
            return 3;
    }

    /// <summary>
    /// Dispatches by reward type. Gold goes to the current nation, and XP goes to both the nation
    /// and its current hero when one exists. Unhandled types only log a warning.
    /// </summary>
    public void AddReward(Reward reward)
    {
        switch (reward.GetRewardType())
        {
            case RewardType.Gold:
                CurrentNation.AddGold(reward.GetRewardValue());
                if (OnPlayerCollectGold != null)
                    OnPlayerCollectGold(reward.GetRewardValue());
                break;

            case RewardType.Rubies:
                AddRubies(reward.GetRewardValue());
                break;

            case RewardType.XP:
                currentNation.AddNationXp(reward.GetRewardValue());
                if (currentNation.GetCurrentHero() != null)
                {
                    currentNation.GetCurrentHero().AddXp(reward.GetRewardValue());
                }
                if (OnPlayerCollectXp != null)
                    OnPlayerCollectXp(reward.GetRewardValue());
                break;

            case RewardType.Legion:
                LegionController.Instance.AddLegion(reward.GetRewardValue());
                break;
            case RewardType.Potion:
                BuffController.Instance.StartOrUpdateBuff(reward.RewardValue);
                break;
            default:
                Debug.LogWarning("Implement '" + reward.GetRewardType() + "' Reward for Player!");
                break;
        }
    }

    public string PlayerName
    {
        get { return playerName; }
        // Every assignment also renames the Photon player and persists the name to PlayerPrefs
        // before notifying listeners.
        set
        {
            playerName = value;
            PhotonNetwork.player.name = playerName;
            PlayerPrefs.SetString("PlayerName", playerName);

            // invoke PlayerName Changed hander
            if (OnPlayerNameChanged != null)
                OnPlayerNameChanged(playerName);
        }
    }

    private string playerName;
    /// <summary>
    /// The default of 30 doubles as the fallback when no saved value exists, in both load paths.
    /// </summary>
    private int rubies = 30;

    /// <summary>
    /// Guards ParseNations, since SwitchNation can run before Start and Dictionary.Add would throw
    /// if the nations were added twice.
    /// </summary>
    private bool parsedNations = false;

    private void Awake()
    {
        Instance = this;
        DontDestroyOnLoad(this.gameObject);
    }

    private void Start()
    {
        if (!parsedNations)
        {
            ParseNations();
        }
    }

    public Hero GetNationHeroByID(int currentHeroID)
    {
        // The nation is the hero ID divided by 100 in integer arithmetic: hero ID 205 looks up
        // nation value 2.
        int nationId = currentHeroID / 100;
        if (nations.ContainsKey((Enums.NationType)nationId))
        {
            Nation nation = nations[(Enums.NationType)nationId];

            return nation.GetHeroByID(currentHeroID);
        }
        return null;
    }


    public delegate void OnPlayerCollectGoldHandler(int amount);
    public static event OnPlayerCollectGoldHandler OnPlayerCollectGold;

    public delegate void OnPlayerCollectXpHandler(int amount);
    public static event OnPlayerCollectXpHandler OnPlayerCollectXp;

    public delegate void OnPlayerRubyCountChangedHandler(int rubies, bool increase);
    public static event OnPlayerRubyCountChangedHandler OnPlayerRubiesChanged;

    public delegate void OnPlayerNameChangedHandler(string name);
    public static event OnPlayerNameChangedHandler OnPlayerNameChanged;

    public delegate void OnNationChangedHandler(Enums.NationType nationType);
    public static event OnNationChangedHandler OnNationChanged;

    public void LoadValues(JSONObject jsonPlayer = null)
    {
        // Without JSON, state comes from PlayerPrefs. A saved nation id of 0 is treated as
        // Vikings, and a missing one defaults to 1.
        if (jsonPlayer == null)
        {
            Rubies = PlayerPrefs.GetInt("Rubies", this.rubies);
            PlayerName = PlayerPrefs.GetString("PlayerName", ScriptLocalization.Get("Player.Name"));

            int savedId = PlayerPrefs.GetInt("CurrentNation", 1);

            if (savedId == 0)
            {
                SwitchNation(Enums.NationType.Vikings);
            }
            else
            {
                SwitchNation(((Enums.NationType)savedId));
            }

            return;
        }

		int rubies;
		jsonPlayer.GetField(out rubies, "Rubies", this.rubies);
        Rubies = rubies;
        string playerName;
        // The current PlayerName is the fallback, so a missing field keeps the present name.
        jsonPlayer.GetField(out playerName, "PlayerName", this.PlayerName);
        PlayerName = playerName;
        int currentNationId;
        jsonPlayer.GetField(out currentNationId, "CurrentNation", 1);

        JSONObject obj = jsonPlayer.GetField("Nations");
        if (obj != null)
        {
            List<string> keys = obj.keys;
            for (int i = 0; i < obj.Count; ++i)
            {
                JSONObject data = obj.list[i];
                // Keys are nation enum names as SaveValues writes them. Enum.Parse throws on a
                // name that is not a NationType member, and names with no parsed nation are
                // skipped.
                Enums.NationType type = (Enums.NationType)Enum.Parse(typeof(Enums.NationType), keys[i]);

                if (nations.ContainsKey(type))
                {
                    nations[type].LoadNation(data);
                }
            }
        }

        // currentNationId must be a parsed nation; the dictionary indexer throws otherwise.
        CurrentNation = nations[(Enums.NationType)currentNationId];
        // Saves once the current nation is set, so the CurrentNation written out is the loaded one.
        SaveValues();

        // Reads back the string SaveValues just stored for this nation, so the current nation is
        // reloaded from its freshly saved state.
        string tmpNationJson = PlayerPrefs.GetString(CurrentNation.GetNationType().ToString(), string.Empty);
        currentNation.LoadNation(new JSONObject(tmpNationJson));
    }

    /// <summary>
    /// Each field is written twice, to PlayerPrefs and to the returned object, so both stores hold
    /// the same snapshot.
    /// </summary>
    public JSONObject SaveValues()
    {
        JSONObject obj = new JSONObject();

        PlayerPrefs.SetInt("Rubies", Rubies);
        obj.AddField("Rubies", Rubies);

        PlayerPrefs.SetString("PlayerName", PlayerName);
        obj.AddField("PlayerName", PlayerName);

        PlayerPrefs.SetInt("CurrentNation", (int)currentNation.GetNationType());
        obj.AddField("CurrentNation", (int)currentNation.GetNationType());

        JSONObject nationObject = new JSONObject(JSONObject.Type.ARRAY);

        foreach (KeyValuePair<Enums.NationType, Nation> keyValuePair in nations)
        {
            // The nation whose enum value is 0 is skipped in both stores.
            if ((int)keyValuePair.Key == 0)
                continue;

            PlayerPrefs.SetString(keyValuePair.Key.ToString(), keyValuePair.Value.SaveNation().ToString());
            nationObject.AddField(keyValuePair.Key.ToString(), keyValuePair.Value.SaveNation());
        }
        obj.AddField("Nations", nationObject);

        return obj;
    }

    /// <summary>
    /// Lists every parsed nation key in dictionary order; before parsing, the list is empty.
    /// </summary>
    public List<Enums.NationType> GetPlayableNations()
    {
        List<Enums.NationType> ret = new List<Enums.NationType>();
        foreach (KeyValuePair<Enums.NationType, Nation> keyValuePair in nations)
        {
            ret.Add(keyValuePair.Key);
        }
        return ret;
    }

    public void SwitchNation(Enums.NationType selectedNation)
    {
        if (!parsedNations)
            ParseNations();

        if (nations.ContainsKey(selectedNation))
        {
            // The previous nation, or None on the first selection, is passed to
            // LoadUpgradeForNation together with the new one.
            Enums.NationType lastNation = (CurrentNation == null ? Enums.NationType.None : CurrentNation.GetNationType());

            // CurrentNation is assigned, raising OnNationChanged, before the nation's saved string
            // is loaded into it.
            CurrentNation = nations[selectedNation];
            string tmpNationJson = PlayerPrefs.GetString(selectedNation.ToString(), string.Empty);
            currentNation.LoadNation(new JSONObject(tmpNationJson));

            UpgradeController.Instance.LoadUpgradeForNation(selectedNation, lastNation);
        }
        else
        {
            // An unknown nation leaves the current selection and upgrades untouched.
            Debug.Log("Selected nation '" + selectedNation + "' not found!");
        }
    }

    /// <summary>
    /// Entries that ParseNation returns as null are dropped, and two entries of the same nation
    /// type would make Add throw.
    /// </summary>
    private void ParseNations()
    {
        var jsonObj = new JSONObject(jsonNation.text);

        var nationsJsonObj = jsonObj.GetField("Nations");
        if (nationsJsonObj != null)
        {
            for (int i = 0; i < nationsJsonObj.list.Count; i++)
            {
                var tmpNation = Nation.ParseNation(nationsJsonObj.list[i]);
                if (tmpNation != null)
                    nations.Add(tmpNation.GetNationType(), tmpNation);
            }
        }

        parsedNations = true;
    }
}
