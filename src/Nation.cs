/*
 * Holds one nation's progression: gold, level and XP, the heroes it owns and which hero is
 * current. ParseNation builds the fixed parts (the per-level XP table, max level, rewards and
 * heroes) from a definition object. LoadNation then lays saved gold, level, XP and hero state over
 * that, and SaveNation writes the same keys back. AddNationXp adds XP against the table, levels
 * up, unlocks heroes and reports progress. Level, gold, progress and current-hero changes go out
 * through static events, so subscribers hear from every Nation instance.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class Nation {

    public delegate void OnNationLevelUpHandler(int level);

    /// <summary>
    /// Raised by the Level setter, so it fires for LevelUp and TestLevelDownNation but not for
    /// LoadNation, which writes the field directly.
    /// </summary>
    public static event OnNationLevelUpHandler OnNationLevelUp;

    public delegate void OnNationProgressChangedHandler(float progress);

    public static event OnNationProgressChangedHandler OnNationProgressChanged;

    public int Level
    {
        get
        {
            return level;
        }
        private set
        {
            level = value;
            if (OnNationLevelUp != null)
            {
                OnNationLevelUp(level);
            }
        }
    }
    [SerializeField]
    private int level;
    [SerializeField]
    private int currentXp;
    /// <summary>
    /// Cached XP target for the current level; GetRequiredXpForLevel overwrites it on every call,
    /// whatever level it is asked about.
    /// </summary>
    private int requiredXp;
    private int nationID;

    public delegate void OnPlayerGoldCountChangedHandler(int gold, bool increase);

    public static event OnPlayerGoldCountChangedHandler OnPlayerGoldChanged;

    public int NationID
    {
        get
        {
            return nationID;
        }
        private set
        {
            nationID = value;
        }
    }

    public string NationName
    {
        get
        {
            return nationName;
        }
        private set
        {
            nationName = value;
        }
    }

    private string nationName;
    private Enums.NationType nationType;
    /// <summary>
    /// Indexed by level: entry n is the XP needed to advance from level n.
    /// </summary>
    private List<int> requiredLevelXp = new List<int>();
    private int maxLevel;

    public int MaxLevel
    {
        get
        {
            return maxLevel;
        }
        private set
        {
            maxLevel = value;
        }
    }

    public Enums.NationType GetNationType()
    {
        return nationType;
    }

    private List<Reward> levelUpRewards = new List<Reward>();
    /// <summary>
    /// Starting gold for a new instance; LoadNation replaces it with the saved value, or 0 if none
    /// was saved.
    /// </summary>
    private int gold = 2000;

    public int Gold
    {
        get
        {
            return gold;
        }
        private set
        {
            // Compared before assignment so subscribers learn the direction; setting the same
            // value reports false.
            bool increase = value > gold;
            gold = value;
            if (OnPlayerGoldChanged != null)
            {
                OnPlayerGoldChanged(value, increase);
            }
        }
    }

    /// <summary>
    /// Set to true by LevelUp; nothing in this class sets it back to false.
    /// </summary>
    public bool HasLeveledUp
    {
        get;
        set;
    }

    public bool HasEnoughGold(int amount)
    {
        return gold >= amount;
    }

    public void AddGold(int amount)
    {
        // Negative amounts are ignored rather than treated as the opposite operation.
        if (amount < 0)
        {
            return;
        }
        Gold += amount;
    }

    public void RemoveGold(int amount)
    {
        if (amount < 0)
        {
            return;
        }
        Gold -= amount;
    }

    /// <summary>
    /// XP still missing for the next level; for example, 200 required and 150 current gives 50.
    /// </summary>
    public int GetXpAmountForLevelUp()
    {
        return GetRequiredXp() - currentXp;
    }

    public int GetRequiredXp()
    {
        return GetRequiredXpForLevel(level);
    }

    public int GetCurrentXp()
    {
        return currentXp;
    }

    public Dictionary<int, Hero> Heroes = new Dictionary<int, Hero>();

    private Hero currentHero;

    public void AddNationXp(int amount)
    {
        if (HasMaxLevel())
        {
            return;
        }

        currentXp += amount;


        // Besides returning the target, this call stores it in requiredXp, which the comparison
        // below reads.
        int requ = GetRequiredXpForLevel(level);

        // At most one level is gained per call, and surplus XP carries over. Example: table [0,
        // 100, 200], level 1, XP 90, add 30: 120 >= 100, so XP becomes 20, the level becomes 2,
        // and the reported progress is 20/200 = 0.1.
        if (currentXp >= requiredXp)
        {
            currentXp -= requiredXp;
            LevelUp();
        }
        // Fires on every call below max level, whether or not a level-up happened.
        SetLevelProgress();
    }

    public bool HasMaxLevel()
    {
        return (level >= MaxLevel);
    }

    public bool HasAnyHeroUnlockedSkill(int skillID)
    {
        foreach (Hero hero in Heroes.Values)
        {
            HeroSkill skill = hero.GetHeroSkillByID(skillID);
            if (skill != null)
            {
                if (skill.SkillState == SkillState.Done)
                {
                    return true;
                }
            }
        }
        return false;
    }

    private void SetLevelProgress()
    {
        if (OnNationProgressChanged != null)
        {
            OnNationProgressChanged(GetLevelProgress());
        }
    }

    public float GetLevelProgress()
    {
        int required = GetRequiredXp();
        // A zero or missing table entry, such as for a level past the end of the table, counts as
        // fully progressed.
        if (required <= 0)
        {
            return 1f;
        }
        return Mathf.Clamp(((float)currentXp / (float)required), 0f, 1f);
    }

    public Reward GetLevelUpReward()
    {
        // Rewards are indexed by the current level; past the end of the list a None reward of 0 is
        // returned.
        if (level < levelUpRewards.Count)
        {
            return levelUpRewards[level];
        }
        else
        {
            return new Reward(RewardType.None, 0);
        }
    }

    private void LevelUp()
    {
        // Goes through the property so OnNationLevelUp fires with the new level before any heroes
        // are unlocked.
        Level++;
        requiredXp = GetRequiredXpForLevel(Level);
        HasLeveledUp = true;
        StartUnlock(level);
    }

    public int GetRequiredXpForLevel(int lv)
    {
        requiredXp = 0;
        // Levels outside the table yield 0.
        if (lv >= 0 && lv < requiredLevelXp.Count)
        {
            requiredXp = requiredLevelXp[lv];
        }
        return requiredXp;
    }

    private void StartUnlock(int lv)
    {
        foreach (Hero hero in Heroes.Values)
        {
            // Every hero whose unlock level is at or below the level is unlocked, not only those
            // that match it exactly.
            if (hero.UnlockLevel <= lv)
            {
                hero.UnlockHero();
            }
        }
    }

    public delegate void OnCurrentHeroChangedHandler(Hero hero);

    public static event OnCurrentHeroChangedHandler OnCurrentHeroChanged;

    public Hero GetCurrentHero()
    {
        return currentHero;
    }

    public void SetCurrentHero(Hero hero)
    {
        currentHero = hero;
        if (OnCurrentHeroChanged != null)
        {
            OnCurrentHeroChanged(hero);
        }
    }

    public Hero GetHeroByID(int id)
    {
        if (Heroes.ContainsKey(id))
        {
            return Heroes[id];
        }
        else
        {
            return null;
        }
    }

    public void LoadNation(JSONObject jsonNation)
    {
        int loadedGold;
        // Defaults when keys are absent: gold 0, level 1, XP 0, current hero ID 0.
        jsonNation.GetField(out loadedGold, "Gold", 0);

        int loadedLevel;
        jsonNation.GetField(out loadedLevel, "Level", 1);

        int loadedXp;
        jsonNation.GetField(out loadedXp, "XP", 0);

        int currentHeroID;
        jsonNation.GetField(out currentHeroID, "CurrentHero", 0);

        // Heroes must already be filled, as ParseNation does; an unknown ID leaves currentHero
        // unchanged.
        if (Heroes.ContainsKey(currentHeroID))
        {
            currentHero = Heroes[currentHeroID];
        }

        // Unlocking uses the loaded level and runs before each hero's saved state is loaded below.
        StartUnlock(loadedLevel);

        JSONObject jsonHeroes = jsonNation.GetField("Heros");

        if (jsonHeroes != null)
        {
            foreach (JSONObject jsonHero in jsonHeroes.list)
            {
                int ID;
                jsonHero.GetField(out ID, "ID", 0);
                // Saved heroes with no matching entry in Heroes are skipped.
                if (Heroes.ContainsKey(ID))
                {
                    Hero hero = Heroes[ID];
                    hero.LoadHero(jsonHero);
                }
            }
        }

        // Fields are written directly, so OnNationLevelUp and OnPlayerGoldChanged do not fire on
        // load; only OnNationProgressChanged is raised at the end.
        gold = loadedGold;
        level = loadedLevel;
        requiredXp = GetRequiredXpForLevel(Level);
        currentXp = loadedXp;

        SetLevelProgress();
    }

    public JSONObject SaveNation()
    {
        JSONObject jsonNation = new JSONObject(JSONObject.Type.OBJECT);

        jsonNation.AddField("Gold", gold);
        jsonNation.AddField("Level", level);
        jsonNation.AddField("XP", currentXp);

        if (currentHero != null)
        {
            // Omitted when no hero is current; loading then falls back to ID 0.
            jsonNation.AddField("CurrentHero", currentHero.Id);
        }

        JSONObject jsonHeroes = new JSONObject(JSONObject.Type.ARRAY);
        foreach (Hero hero in Heroes.Values)
        {
            jsonHeroes.Add(hero.SaveHero());
        }
        // The key "Heros" matches what LoadNation and ParseNation read.
        jsonNation.AddField("Heros", jsonHeroes);

        return jsonNation;
    }

    public static Nation ParseNation(JSONObject jsonNation)
    {
        Nation nation = new Nation();

        jsonNation.GetField(out nation.nationID, "ID", 0);
        jsonNation.GetField(out nation.nationName, "Name", string.Empty);

        string type;
        jsonNation.GetField(out type, "Type", "None");
        // Enum.Parse throws ArgumentException if the string names no member of NationType.
        nation.nationType = (Enums.NationType)System.Enum.Parse(typeof(Enums.NationType), type);

        JSONObject jsonLevelXp = jsonNation.GetField("LevelXp");

        if (jsonLevelXp != null)
        {
            for (int i = 0; i < jsonLevelXp.list.Count; i++)
            {
                nation.requiredLevelXp.Add((int)jsonLevelXp.list[i].n);
            }
        }

        // Without an explicit MaxLevel, the number of entries in the XP table is used.
        jsonNation.GetField(out nation.maxLevel, "MaxLevel", nation.requiredLevelXp.Count);

        JSONObject jsonRewards = jsonNation.GetField("LevelUpRewards");

        if (jsonRewards != null)
        {
            for (int i = 0; i < jsonRewards.list.Count; i++)
            {
                Reward reward = Reward.Parse(jsonRewards.list[i]);
                nation.levelUpRewards.Add(reward);
            }
        }

        JSONObject jsonHeroes = jsonNation.GetField("Heros");

        if (jsonHeroes != null)
        {
            for (int i = 0; i < jsonHeroes.list.Count; i++)
            {
                Hero hero = Hero.ParseHero(jsonHeroes.list[i]);
                if (hero != null)
                {
                    // Dictionary.Add throws on a repeated hero Id; heroes that ParseHero returns
                    // as null are left out.
                    nation.Heroes.Add(hero.Id, hero);
                }
            }
        }

        return nation;
    }

    public void TestLevelDownNation()
    {
        // Never goes below level 1; XP resets to 0 and the Level setter raises OnNationLevelUp
        // with the lower level.
        if (Level > 1)
        {
            currentXp = 0;
            Level--;
        }
    }
}
