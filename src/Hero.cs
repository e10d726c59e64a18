/*
 * Holds one hero's definition data, level and XP progress, lock and ownership state, and its
 * skills keyed by skill ID. ParseHero builds a hero from definition JSON, cloning each listed
 * skill from HeroSkillController. LoadHero then applies saved progress, and SaveHero writes it
 * back out. XP gains, unlocking, buying and finished skill upgrades raise the static
 * OnHeroValuesChanged event so listeners can refresh. Sounds play through an audio system fetched
 * on first use.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;

[System.Serializable]
public class Hero  {
    public enum HeroIds { Vikings_Nurgrim = 100, Vikings_Mjolnar = 101, Vikings_Bjoern = 102 };
    public enum Team { Player = 1, Npc = 2 };

    public delegate void OnHeroValuesChangedHandler(Hero hero);

    /// <summary>
    /// Static, so every subscriber hears changes for every hero and must filter by Id.
    /// </summary>
    public static event OnHeroValuesChangedHandler OnHeroValuesChanged;

    /// <summary>
    /// XP needed to leave each level, indexed by level number and filled from "LevelXp" in
    /// ParseHero.
    /// </summary>
    List<int> requiredLevelXp = new List<int>();
    Dictionary<int, HeroSkill> heroSkills = new Dictionary<int, HeroSkill>();
    HeroSounds.HeroSoundSet heroSoundSet;

    /// <summary>
    /// Skills are copied one by one through CloneSkill. requiredLevelXp, the sound set and the
    /// audio system are assigned by reference, so the clone shares those objects with the original.
    /// HasLeveledUp is not copied.
    /// </summary>
    public Hero Clone() {
        Hero clone = new Hero();
        clone.id = id;
        clone.heroSoundSet = heroSoundSet;
        clone.nameKey = nameKey;
        clone.descriptionKey = descriptionKey;
        clone.icon = icon;
        clone.lockState = lockState;
        clone.ownership = ownership;
        clone.unlockLevel = unlockLevel;
        clone.price = price;
        clone.unlockPrice = unlockPrice;
        clone.level = level;
        clone.currentXp = currentXp;
        clone.requiredXp = requiredXp;
        clone.maxLevel = maxLevel;
        clone.requiredLevelXp = requiredLevelXp;

        Dictionary<int, HeroSkill> skillClones = new Dictionary<int, HeroSkill>();
        foreach (HeroSkill skill in heroSkills.Values) {
            HeroSkill skillClone = skill.CloneSkill();
            skillClones.Add(skillClone.ID, skillClone);
        }
        clone.heroSkills = skillClones;

        clone.audioSystem = audioSystem;
        return clone;
    }

    private int id;

    private string nameKey;

    private string descriptionKey;

    private string icon;

    private LockState lockState;

    private Ownership ownership;

    private int unlockLevel;

    private int price;

    private int unlockPrice;

    private int level;

    private int currentXp;

    private int requiredXp;

    private int maxLevel;

    private Audio audioSystem;

    public int Id {
        get { return id; }
        private set { id = value; }
    }

    public string NameKey {
        get { return nameKey; }
        private set { nameKey = value; }
    }

    public string DescriptionKey {
        get { return descriptionKey; }
        private set { descriptionKey = value; }
    }

    public string Icon {
        get { return icon; }
        private set { icon = value; }
    }

    public LockState LockState {
        get { return lockState; }
        private set { lockState = value; }
    }

    public Ownership Ownership {
        get { return ownership; }
        private set { ownership = value; }
    }

    public int UnlockLevel {
        get { return unlockLevel; }
        private set { unlockLevel = value; }
    }

    public int Price {
        get { return price; }
        private set { price = value; }
    }

    public int UnlockPrice {
        get { return unlockPrice; }
        private set { unlockPrice = value; }
    }

    public int Level {
        get { return level; }
        private set { level = value; }
    }

    public int CurrentXp {
        get { return currentXp; }
        private set { currentXp = value; }
    }

    public int RequiredXp {
        get { return requiredXp; }
        private set { requiredXp = value; }
    }

    public int MaxLevel {
        get { return maxLevel; }
        private set { maxLevel = value; }
    }

    public bool HasLeveledUp { get; set; }

    /// <summary>
    /// Nothing happens at max level. GetRequiredXpForLevel refreshes RequiredXp as a side effect
    /// before the comparison. At most one level is gained per call, and surplus XP carries over.
    /// Example: with a table of 0, 100, 150, 200, a hero at level 2 with 90 XP gains 80, giving 170
    /// ≥ 150, so XP becomes 20, level 3 and RequiredXp 200. The event fires even without a
    /// level-up.
    /// </summary>
    public void AddXp(int amount) {
        if (HasMaxLevel()) {
            return;
        }

        CurrentXp += amount;
        GetRequiredXpForLevel(level);

        if (CurrentXp >= RequiredXp) {
            CurrentXp -= RequiredXp;
            LevelUp();
        }

        UpdateHeroValue();
    }

    /// <summary>
    /// Uses the cached RequiredXp, which AddXp, LevelUp and LoadHero bring up to date.
    /// </summary>
    public int GetXpAmountForLevelUp() {
        return RequiredXp - CurrentXp;
    }

    public bool HasMaxLevel() {
        return Level >= MaxLevel;
    }

    private void UpdateHeroValue() {
        if (OnHeroValuesChanged != null) {
            OnHeroValuesChanged(this);
        }
    }

    /// <summary>
    /// UnlockSkill is given every skill at or below the new level, not only the ones that unlock at
    /// it.
    /// </summary>
    private void LevelUp() {
        Level++;
        HasLeveledUp = true;
        RequiredXp = GetRequiredXpForLevel(Level);
        UnlockSkill(level, true);
    }

    /// <summary>
    /// The result is written into RequiredXp as well as returned, so any call, including one from
    /// GetLevelProgress, overwrites RequiredXp with the value for lv. A level outside the table
    /// yields 0.
    /// </summary>
    public int GetRequiredXpForLevel(int lv) {
        RequiredXp = 0;
        if (lv >= 0 && lv < requiredLevelXp.Count) {
            RequiredXp = requiredLevelXp[lv];
        }
        return requiredXp;
    }

    /// <summary>
    /// A required XP of 0, a level outside the table, shows as full.
    /// </summary>
    public float GetLevelProgress() {
        int required = GetRequiredXpForLevel(level);
        if (required <= 0) {
            return 1f;
        }
        return Mathf.Clamp((float) CurrentXp / (float) required, 0f, 1f);
    }

    public List<HeroSkill> GetHeroSkills() {
        return new List<HeroSkill>(heroSkills.Values);
    }

    public List<HeroSkill> GetHeroSkillsOfType(Enums.SkillType skillType) {
        List<HeroSkill> skillsOfType = new List<HeroSkill>();
        foreach (HeroSkill skill in heroSkills.Values) {
            if (skill.SkillType == skillType) {
                skillsOfType.Add(skill);
            }
        }

        return skillsOfType;
    }

    /// <summary>
    /// Looks for the unlocked, fully upgraded Active skill with the highest UnlockLevel. The
    /// freshly built HeroSkill only supplies the starting comparison value, and skillFound makes
    /// the method return null rather than that placeholder when nothing matches. On equal
    /// UnlockLevels, the first one enumerated wins.
    /// </summary>
    public HeroSkill GetCurrentActiveHeroSkill() {
        HeroSkill unlockedHighestSkillLevel = new HeroSkill();
        var sk = GetHeroSkills();
        var skillFound = false;
        foreach (HeroSkill heroSkill in sk) {
            if (heroSkill.SkillType == Enums.SkillType.Active && heroSkill.LockState == LockState.Unlocked &&
                heroSkill.SkillState == SkillState.Done && heroSkill.UnlockLevel > unlockedHighestSkillLevel.UnlockLevel) {
                unlockedHighestSkillLevel = heroSkill;
                skillFound = true;
            }
        }

        if (skillFound) {
            return unlockedHighestSkillLevel;
        }

        return null;
    }

	/// <summary>
	/// Returns the EffectType name of the first effect of the first Active skill enumerated. It
	/// returns an empty string if there is no Active skill or that skill has no effects.
	/// </summary>
	public string GetHeroAbilityName() {
		var abilityName = "";
		var sk = GetHeroSkills();

		foreach (HeroSkill heroSkill in sk) {
			if (heroSkill.SkillType == Enums.SkillType.Active) {
				foreach (SkillEffect skillEffect in heroSkill.SkillEffects) {
					abilityName = skillEffect.EffectType.ToString();
					break;
				}
				break;
			}
		}
		return abilityName;
	}

    public HeroSkill GetHeroSkillByID(int id) {
        if (heroSkills.ContainsKey(id)) {
            return heroSkills[id];
        }
        return null;
    }

    public HeroSkill GetHeroSkillByLevel(int lv) {
        foreach (HeroSkill skill in heroSkills.Values) {
            if (skill.UnlockLevel == lv) {
                return skill;
            }
        }
        return null;
    }

    /// <summary>
    /// Sorting by UnlockLevel makes the first skill above lv the nearest one. With skills at 2, 5
    /// and 8, lv 5 gives the skill at 8 and lv 8 gives null.
    /// </summary>
    public HeroSkill GetNextHeroSkill(int lv) {
        List<HeroSkill> sortedSkills = GetHeroSkills().OrderBy(o => o.UnlockLevel).ToList();

        foreach (HeroSkill skill in sortedSkills) {
            if (skill.UnlockLevel > lv) {
                return skill;
            }
        }

        return null;
    }

    public void UnlockHero() {
        LockState = LockState.Unlocked;
        UpdateHeroValue();
    }

    /// <summary>
    /// Buying marks the hero unlocked as well as owned.
    /// </summary>
    public void SetBought() {
        Ownership = Ownership.Owning;
        LockState = LockState.Unlocked;
        UpdateHeroValue();
    }

    /// <summary>
    /// fromLevelup is passed unchanged to HeroSkill.UnlockSkill: true from LevelUp, false from
    /// LoadHero.
    /// </summary>
    private void UnlockSkill(int lv, bool fromLevelup) {
        foreach (HeroSkill skill in heroSkills.Values) {
            if (skill.UnlockLevel <= lv) {
                skill.UnlockSkill(fromLevelup);
            }
        }
    }

    /// <summary>
    /// The event fires even when the skill ID is not found.
    /// </summary>
    public void FinishSkillUpgrade(int skillID) {
        if (heroSkills.ContainsKey(skillID)) {
            heroSkills[skillID].FinishUpgrade();
        }
        UpdateHeroValue();
    }

    /// <summary>
    /// Only progress is saved: ID, level, XP, ownership and lock state as ints, plus each skill's
    /// own save data. The definition fields come from ParseHero instead.
    /// </summary>
    public JSONObject SaveHero() {
        JSONObject jsonHero = new JSONObject(JSONObject.Type.OBJECT);

        jsonHero.AddField("ID", Id);
        jsonHero.AddField("Lv", Level);

        jsonHero.AddField("XP", CurrentXp);
        jsonHero.AddField("Ownership", (int) Ownership);
        jsonHero.AddField("Locked", (int) LockState);

        JSONObject jsonSkills = new JSONObject(JSONObject.Type.ARRAY);
        foreach (HeroSkill skill in heroSkills.Values) {
            jsonSkills.Add(skill.SaveSkill());
        }

        jsonHero.AddField("Skills", jsonSkills);

        return jsonHero;
    }

    /// <summary>
    /// Level defaults to 1 when "Lv" is missing. Saved skills whose ID this hero lacks are ignored.
    /// RequiredXp is recomputed for the loaded level, and every skill at or below that level goes
    /// through UnlockSkill again.
    /// </summary>
    public void LoadHero(JSONObject jsonHero) {
        jsonHero.GetField(out level, "Lv", 1);
        jsonHero.GetField(out currentXp, "XP");

        int ownership;
        jsonHero.GetField(out ownership, "Ownership");
        Ownership = (Ownership)ownership;

        int locked;
        jsonHero.GetField(out locked, "Locked");
        LockState = (LockState)locked;

        JSONObject jsonSkills = jsonHero.GetField("Skills");
        if (jsonSkills != null) {
            for (int i = 0; i < jsonSkills.list.Count; i++) {
                JSONObject skill = jsonSkills.list[i];
                int ID;
                skill.GetField(out ID, "ID");
                if (heroSkills.ContainsKey(ID)) {
                    HeroSkill loadedSkill = heroSkills[ID];
                    loadedSkill.LoadSkill(skill);
                }
            }
        }

        RequiredXp = GetRequiredXpForLevel(Level);

        UnlockSkill(level, false);
    }

    /// <summary>
    /// Enum.Parse throws on a LockState or Ownership name it does not know; missing names default
    /// to "Locked" and "Open". MaxLevel defaults to the number of LevelXp entries, so a table of 10
    /// values makes level 10 the cap. Skill IDs the controller cannot clone are skipped. Level is
    /// not read here, so it starts at 0 and is raised to 1 at the end.
    /// </summary>
    public static Hero ParseHero(JSONObject jsonHero) {
        Hero hero = new Hero();

        jsonHero.GetField(out hero.id, "ID");
        jsonHero.GetField(out hero.nameKey, "Name");
        jsonHero.GetField(out hero.descriptionKey, "Description");
        jsonHero.GetField(out hero.icon, "Icon");

        string lockState;
        jsonHero.GetField(out lockState, "LockState", "Locked");
        hero.lockState = (LockState) Enum.Parse(typeof (LockState), lockState);
        string ownership;
        jsonHero.GetField(out ownership, "Ownership", "Open");
        hero.ownership = (Ownership) Enum.Parse(typeof (Ownership), ownership);

        jsonHero.GetField(out hero.unlockLevel, "UnlockLevel");
        jsonHero.GetField(out hero.price, "Price");
        jsonHero.GetField(out hero.unlockPrice, "UnlockPrice");

        JSONObject jsonLevels = jsonHero.GetField("LevelXp");
        if (jsonLevels != null) {
            for (int i = 0; i < jsonLevels.list.Count; i++) {
                hero.requiredLevelXp.Add((int) jsonLevels.list[i].n);
            }
        }

        jsonHero.GetField(out hero.maxLevel, "MaxLevel", hero.requiredLevelXp.Count);

        JSONObject jsonSkills = jsonHero.GetField("HeroSkills");
        if (jsonSkills != null) {
            for (int i = 0; i < jsonSkills.list.Count; i++) {
                int skillID = (int) jsonSkills.list[i].n;

                HeroSkill skill = HeroSkillController.Instance.GetClonedSkillByID(skillID);
                if (skill != null) {
                    skill.HeroID = hero.Id;
                    hero.heroSkills.Add(skillID, skill);
                }
            }
        }

        hero.heroSoundSet = HeroSounds.GetHeroSoundSet(hero.id);
        hero.level = Mathf.Max(hero.level, 1);
        return hero;
    }

    public void PlayHeroSkillSound() {
        if (heroSoundSet == null) {
            return;
        }

        PlaySound(heroSoundSet.Skill);
    }
    
    public void PlayHeroEquiptSound() {
        if (heroSoundSet == null) {
            return;
        }

        PlaySound(heroSoundSet.Equipt);
    }

    public void PlayHeroSelectedSound() {
        if (heroSoundSet == null) {
            return;
        }

        PlaySound(heroSoundSet.Selected);
    }

    public void PlayHeroLevelUpSound() {
        if (heroSoundSet == null) {
            return;
        }

        PlaySound(heroSoundSet.LevelUp);
    }

    /// <summary>
    /// Picks one move-order sound at random. Integer Random.Range excludes its upper bound, so
    /// every index drawn is inside the array.
    /// </summary>
    public void PlayHeroMoveOrderSound() {
        if (heroSoundSet == null || heroSoundSet.MoveOrders.Length == 0) {
            return;
        }

        PlaySound( heroSoundSet.MoveOrders[UnityEngine.Random.Range(0, heroSoundSet.MoveOrders.Length)]);
    }

    /// <summary>
    /// The audio system is fetched from AudioLocator on first use and reused afterwards.
    /// </summary>
    private void PlaySound(SoundId soundId) {
        if (audioSystem == null) {
            audioSystem = AudioLocator.GetAudio();
        }

        audioSystem.PlaySound(soundId);
    }
    
    /// <summary>
    /// Skills at or below levelMax become unlocked and done, and the rest become locked and open.
    /// For example, with levelMax 5, skills at 2 and 5 are done and a skill at 8 is locked.
    /// </summary>
    public void SetSkillsForAiLevel(int levelMax) {
        foreach (HeroSkill skill in heroSkills.Values) {
            skill.LockState = skill.UnlockLevel <= levelMax ? LockState.Unlocked : LockState.Locked;
            skill.SkillState = skill.UnlockLevel <= levelMax ? SkillState.Done : SkillState.Open;
        }
    }
    
    /// <summary>
    /// Unlocks at most one skill: the first one enumerated that is either Active or has one of the
    /// listed IDs. The method returns as soon as it finds it.
    /// </summary>
    public void UnlockHeroSkillForAi() {
        foreach (HeroSkill skill in heroSkills.Values) {
            if (skill.SkillType == Enums.SkillType.Active) {
                skill.LockState = LockState.Unlocked;
                skill.SkillState = SkillState.Done;
                return;
            }

            switch (skill.ID) {
                case 10003:
                case 20003:
                case 30003:
                    skill.LockState = LockState.Unlocked;
                    skill.SkillState = SkillState.Done;
                    return;
            }
        }
    }
    
    /// <summary>
    /// Lowers the level by one, stopping at 1, and clears XP. RequiredXp and the skills are left as
    /// they were.
    /// </summary>
    public void TestLevelDownHero() {
        if (Level <= 1) {
            return;
        }
        currentXp = 0;
        Level--;
    }
}
