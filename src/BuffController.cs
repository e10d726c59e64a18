/*
 * Owns the buff catalog, the list of running buffs and the modifier values that game code reads.
 * Awake loads the catalog from the Buffs text asset and listens for in-app purchases that turn on
 * the constant gold and XP boosts. Purchase checks and spends gold or rubies, then
 * StartOrUpdateBuff either extends a running buff with the same effect or adds a new one. Adding a
 * new buff raises the matching modifier, and each modifier change fires OnBuffModifierChanged.
 * LoadValues rebuilds running buffs from JSON or PlayerPrefs and must run before Update starts its
 * 30-second expiry checks; SaveValues writes the same shape back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BuffController : MonoBehaviour
{
    /// <summary>
    /// GetAllActiveBuffEffects adds this flat 0.25 to gold or XP for each constant boost the player
    /// owns. It is never written into the modifiers themselves.
    /// </summary>
    public const float ConstantBoostFactor = 0.25f;

    [SerializeField]
    private List<Buff> BuffList = new List<Buff>();

    /// <summary>
    /// Exists only at runtime: LoadValues and StartOrUpdateBuff fill it, and entries leave as buffs
    /// expire or are disabled. StartOrUpdateBuff adds at most one entry per effect type and value
    /// pair.
    /// </summary>
    private List<ActiveBuff> ActiveBuffList = new List<ActiveBuff>();

    public TextAsset Buffs;

    /// <summary>
    /// Subscribers receive the effect type and the new modifier value after each change made
    /// through a modifier setter.
    /// </summary>
    public delegate void BuffModifierChangedHandler(BuffEffect.BuffEffectType effect, float newValue);
    public static event BuffModifierChangedHandler OnBuffModifierChanged;

    private bool _hasConstantXpBoost;
    private bool _hasConstantGoldBoost;

    public bool HasConstantXpBoost { get { return _hasConstantXpBoost; } private set { _hasConstantXpBoost = value; } }
    public bool HasConstantGoldBoost { get { return _hasConstantGoldBoost; } private set { _hasConstantGoldBoost = value; } }

    public static BuffController Instance;

    /// <summary>
    /// Stays false until LoadValues runs, and Update does no expiry checks before then.
    /// </summary>
    private bool isInitialized = false;

    private int activeBuffs = 0;

    /// <summary>
    /// Seconds that Update has added up since the last CheckBuffs. Only CheckBuffs resets it.
    /// </summary>
    private float timer;

    /// <summary>
    /// Modifiers start at 1 and move by EffectValue/100 for each applied buff, never going below 1.
    /// </summary>
    private float _xpModifier = 1f;
    private float _goldModifier = 1f;
    private float _attackModifier = 1f;
    private float _defenseModifier = 1f;
    private float _speedModifier = 1f;
    private float _energyModifier = 1f;

    public float XpModifier
    {
        get { return _xpModifier; }
        // Every modifier setter raises OnBuffModifierChanged, even when the new value equals the
        // old one.
        private set
        {
            _xpModifier = value;
            if (OnBuffModifierChanged != null)
            {
                OnBuffModifierChanged(BuffEffect.BuffEffectType.XP, value);
            }
        }
    }

    public float GoldModifier
    {
        get { return _goldModifier; }
        private set
        {
            _goldModifier = value;
            if (OnBuffModifierChanged != null)
            {
                OnBuffModifierChanged(BuffEffect.BuffEffectType.Gold, value);
            }
        }
    }

    public float AttackModifier
    {
        get { return _attackModifier; }
        private set
        {
            _attackModifier = value;
            if (OnBuffModifierChanged != null)
            {
                OnBuffModifierChanged(BuffEffect.BuffEffectType.Attack, value);
            }
        }
    }

    public float DefenseModifier
    {
        get { return _defenseModifier; }
        // This setter is public, unlike the other modifiers, so code outside the controller can
        // change defense and raise the event.
        set
        {
            _defenseModifier = value;
            if (OnBuffModifierChanged != null)
            {
                OnBuffModifierChanged(BuffEffect.BuffEffectType.Defense, value);
            }
        }
    }

    public float SpeedModifier
    {
        get { return _speedModifier; }
        private set
        {
            _speedModifier = value;
            if (OnBuffModifierChanged != null)
            {
                OnBuffModifierChanged(BuffEffect.BuffEffectType.Speed, value);
            }
        }
    }

    public float EnergyModifier
    {
        get { return _energyModifier; }
        private set
        {
            _energyModifier = value;
            if (OnBuffModifierChanged != null)
            {
                OnBuffModifierChanged(BuffEffect.BuffEffectType.Energy, value);
            }
        }
    }

    /// <summary>
    /// Searches by id in list order. With duplicate ids the first catalog entry wins, and an
    /// unknown id gives null; GetBuff below does the same.
    /// </summary>
    public Buff GetBuffByID(int buffId)
    {
        foreach (Buff buff in BuffList)
        {
            if (buff.Id == buffId)
            {
                return buff;
            }
        }
        return null;
    }

    void Awake()
    {
        Instance = this;
        // The catalog is parsed here, before any Start runs, so the Buffs asset must be assigned.
        ParseBuffs();

        // Subscribe to IAP events
        IABController.OnInappItemPurchased += OnInappItemPurchased;
    }

    /// <summary>
    /// Compares the lowercased product id with the two constant-boost ids and ignores any other
    /// product. The flags stay only in memory until SaveValues writes them.
    /// </summary>
    private void OnInappItemPurchased(string productid, DateTime pruchaseTime)
    {
        switch (productid.ToLower())
        {
            case "tinyarmy.pack.constant25xp":
                HasConstantXpBoost = true;
                break;

            case "tinyarmy.pack.constant25gold":
                HasConstantGoldBoost = true;
                break;
        }
    }

    void Update()
    {
        if (!isInitialized)
        {
            return;
        }

        timer += Time.deltaTime;

        // Checks run every 30 seconds of frame time, so an expired buff can stay in effect for up
        // to about that long. Something else can disable it sooner, such as
        // ActiveBuff.GetTimeLeftFormated.
        if (timer >= 30.0f)
        {
            CheckBuffs();
        }
    }

    private void ParseBuffs()
    {
        JSONObject allBuffs = new JSONObject(Buffs.text, -2);
        // Without a top-level "Buffs" field the parsed catalog stays empty and no error is raised.
        JSONObject jsonBuffs = allBuffs.GetField("Buffs");
        if (jsonBuffs != null)
        {
            for (int i = 0; i < jsonBuffs.list.Count; i++)
            {
                Buff buff = Buff.ParseBuff(jsonBuffs.list[i]);
                if (buff != null)
                {
                    // Parsed entries are appended after any entries already set on the serialized
                    // list in the inspector.
                    BuffList.Add(buff);
                }
            }
        }
    }

    /// <summary>
    /// returns a single buff of a given id
    /// </summary>
    /// <param name="buffId">Id of the requested buff</param>
    /// <returns></returns>
    private Buff GetBuff(int buffId)
    {
        foreach (Buff buff in BuffList)
        {
            if (buff.Id == buffId)
            {
                return buff;
            }

        }
        return null;
    }

    /// <summary>
    /// returns the list of all currently active buffs
    /// </summary>
    /// <returns></returns>
    public List<ActiveBuff> GetListOfActiveBuffs()
    {
        // Returns the live list itself, so callers that add or remove entries change the
        // controller's state without adjusting the modifiers.
        return ActiveBuffList;
    }

    /// <summary>
    /// checks all active buffs to see if any is expired
    /// </summary>
    private void CheckBuffs()
    {
        // Resetting here means every call restarts the 30-second wait, including calls from
        // LoadValues and ResetAllActiveBuffs.
        timer = 0.0f;
        // Expired entries are collected first because DisableBuff removes from ActiveBuffList, and
        // removing inside the foreach would throw InvalidOperationException.
        List<ActiveBuff> expiredBuffs = new List<ActiveBuff>();
        foreach (ActiveBuff aBuff in ActiveBuffList)
        {
            if (aBuff.IsExpired())
            {
                expiredBuffs.Add(aBuff);
            }
        }

        // remove all expired buffs from ActiveBuff List, and remove their timeout
        foreach (ActiveBuff buff in expiredBuffs)
        {
            DisableBuff(buff);
        }
    }

    public void DisableBuff(Buff buff)
    {
        // Finds the running buff by effect type and value, not by buff id, so two catalog buffs
        // with the same effect share one running entry.
        var activeBuff = GetActiveBuff(buff);
        if (activeBuff != null)
        {
            DisableBuff(activeBuff);
        }
    }

    public void DisableBuff(ActiveBuff activeBuff)
    {
        // The effect is cloned before removal and subtracted afterwards, so a 50 effect drops its
        // modifier from 1.5 back to 1.0.
        BuffEffect buffEffect = activeBuff.Effect.Clone();
        ActiveBuffList.Remove(activeBuff);   
        RemoveBuffEffects(buffEffect);
    }

    private void ApplyBuffEffects(BuffEffect buffEffect)
    {
        // Effects add up: XP buffs of 25 and 50 running together give 1 + 0.25 + 0.5 = 1.75.
        switch (buffEffect.EffectType)
        {
            case BuffEffect.BuffEffectType.XP:
                XpModifier = ChangeEffectModifier(XpModifier, buffEffect.EffectValue);
                break;

            case BuffEffect.BuffEffectType.Gold:
                GoldModifier = ChangeEffectModifier(GoldModifier, buffEffect.EffectValue);
                break;

            case BuffEffect.BuffEffectType.Attack:
                AttackModifier = ChangeEffectModifier(AttackModifier, buffEffect.EffectValue);
                break;

            case BuffEffect.BuffEffectType.Defense:
                DefenseModifier = ChangeEffectModifier(DefenseModifier, buffEffect.EffectValue);
                break;

            case BuffEffect.BuffEffectType.Speed:
                SpeedModifier = ChangeEffectModifier(SpeedModifier, buffEffect.EffectValue);
                break;

            case BuffEffect.BuffEffectType.Energy:
                EnergyModifier = ChangeEffectModifier(EnergyModifier, buffEffect.EffectValue);
                break;

            default:
                Debug.LogWarning("Unknown BuffEffect of type '" + buffEffect.EffectType + "'");
                break;
        }
    }

    private void RemoveBuffEffects(BuffEffect buffEffect)
    {
        switch (buffEffect.EffectType)
        {
            case BuffEffect.BuffEffectType.XP:
                XpModifier = ChangeEffectModifier(XpModifier, -buffEffect.EffectValue);
                break;

            case BuffEffect.BuffEffectType.Gold:
                GoldModifier = ChangeEffectModifier(GoldModifier, -buffEffect.EffectValue);
                break;

            case BuffEffect.BuffEffectType.Attack:
                AttackModifier = ChangeEffectModifier(AttackModifier, -buffEffect.EffectValue);
                break;

            case BuffEffect.BuffEffectType.Defense:
                DefenseModifier = ChangeEffectModifier(DefenseModifier, -buffEffect.EffectValue);
                break;

            case BuffEffect.BuffEffectType.Speed:
                SpeedModifier = ChangeEffectModifier(SpeedModifier, -buffEffect.EffectValue);
                break;

            case BuffEffect.BuffEffectType.Energy:
                EnergyModifier = ChangeEffectModifier(EnergyModifier, -buffEffect.EffectValue);
                break;

            default:
                Debug.LogWarning("Unknown BuffEffect of type '" + buffEffect.EffectType + "'");
                break;
        }
    }

    /// <summary>
    /// Helper Function; Changes a Modifier for buff useage, by increase/decrease
    /// And clamps it, to prevent going negative
    /// </summary>
    /// <param name="modifier"></param>
    /// <param name="val"></param>
    private float ChangeEffectModifier(float modifier, float val)
    {
        // Clamping at 1 keeps a modifier from falling below its base. For example, an EffectValue
        // of -20 applied to 1.0 gives 0.8, which is clamped back to 1.0.
        modifier = Mathf.Clamp(modifier + (val / 100f), 1f, float.MaxValue);
        return modifier;
    }

    public JSONObject SaveValues()
    {
        // The saved shape is an ActiveBuffs array of serialized running buffs plus a
        // ConstantBoosts object that holds only the flags that are true.
        JSONObject json = new JSONObject();

        JSONObject jsonActiveBuffs = SerializeActiveBuffListToJsonArray();
        json.AddField("ActiveBuffs", jsonActiveBuffs);

        JSONObject jsonConstantBoosts = new JSONObject();
        if (HasConstantXpBoost)
        {
            jsonConstantBoosts.AddField("XpBoost", true);
        }

        if (HasConstantGoldBoost)
        {
            jsonConstantBoosts.AddField("GoldBoost", true);
        }
        json.AddField("ConstantBoosts", jsonConstantBoosts);

        // The same text is also stored under the "Buffs" key, which LoadValues reads when no JSON
        // is passed in.
        PlayerPrefs.SetString("Buffs", json.ToString());
        return json;
    }

    /// <summary>
    /// Uses the passed JSON when one is given, otherwise PlayerPrefs. When neither holds data it
    /// returns early, after setting isInitialized so Update still checks expiry.
    /// </summary>
    public void LoadValues(JSONObject jsonBuffData = null)
    {
        JSONObject json = jsonBuffData;
        if (json == null)
        {
            string jsonString = PlayerPrefs.GetString("Buffs", string.Empty);
            if (string.IsNullOrEmpty(jsonString))
            {
                isInitialized = true;
                return;
            }
            json = new JSONObject(jsonString);
        }

        // The running buffs are disabled first, so a second load (on resume) does not stack their
        // effects on top of the values already present.
        new List<ActiveBuff>(ActiveBuffList).ForEach(DisableBuff);
        JSONObject activeBuffsJson = json.GetField("ActiveBuffs");
        if (activeBuffsJson != null && activeBuffsJson.list != null)
        {
            foreach (var activeBuffJson in activeBuffsJson.list)
            {
                // An entry without an end time or an effect comes back null and is only logged. A
                // valid entry has its effect applied before it joins the list, so the modifiers
                // match the list.
                var activeBuff = ActiveBuff.Deserialize(activeBuffJson);
                if (activeBuff != null)
                {
                    ApplyBuffEffects(activeBuff.Effect);
                    ActiveBuffList.Add(activeBuff);
                }
                else
                {
                    DebugController.LogWarning("Error De-serializing buff: " + activeBuffJson);
                }
            }
        }
        var constantsBoostJson = json.GetField("ConstantBoosts");
        if (constantsBoostJson != null)
        {
            // When the ConstantBoosts object is absent, both flags keep their current values.
            constantsBoostJson.GetField(out _hasConstantGoldBoost, "GoldBoost", false);
            constantsBoostJson.GetField(out _hasConstantXpBoost, "XpBoost", false);
        }


        // Buffs that ended while the game was closed were applied just above and are removed here.
        // For example, a saved 50 XP buff past its end raises XP to 1.5, and this call returns it
        // to 1.0.
        CheckBuffs();

        isInitialized = true;
    }


    private Enums.IABCategory GetBuffIabCategory(Buff buff)
    {
        // Reads buff.Effect, so the catalog entry must have an Effect. None, EnergyRegen and
        // RangeAttack fall into the generic in-app category.
        switch (buff.Effect.EffectType)
        {
            case BuffEffect.BuffEffectType.XP:
                return Enums.IABCategory.BuffXp;

            case BuffEffect.BuffEffectType.Gold:
                return Enums.IABCategory.BuffGold;

            case BuffEffect.BuffEffectType.Attack:
                return Enums.IABCategory.BuffAttack;

            case BuffEffect.BuffEffectType.Defense:
                return Enums.IABCategory.BuffDefense;

            case BuffEffect.BuffEffectType.Speed:
                return Enums.IABCategory.BuffSpeed;

            case BuffEffect.BuffEffectType.Energy:
                return Enums.IABCategory.BuffEnergy;

            default:
                return Enums.IABCategory.InappBuff;
        }
    }

    public IABItem GetGenericIabItemForBuff(Buff buff)
    {
        // ProductID carries the buff id as text, which Purchase parses back to look up the buff.
        IABItem iabItem = new IABItem()
        {
            ProductID = buff.Id.ToString(),
            IabCategory = GetBuffIabCategory(buff),
            Currency = buff.Currency.ToString(),
            Price = buff.Price,
            ShopIcon = buff.Icon,
            Title = buff.Title,
            Description = buff.Description
        };
        return iabItem;
    }

    public List<IABItem> GetBuffListAsIabItemCategory(Enums.IABCategory iabCategory)
    {
        // Builds a new IABItem for every catalog buff and keeps those whose category matches, in
        // BuffList order.
        var buffItems = new List<IABItem>();
        foreach (Buff buff in BuffList)
        {
            var buffIabItem = GetGenericIabItemForBuff(buff);
            if (buffIabItem.IabCategory == iabCategory)
            {
                buffItems.Add(buffIabItem);
            }
        }
        return buffItems;
    }

    public void Purchase(string productId)
    {
        int buffId;
        try
        {
            // Int32.Parse throws on non-numeric or out-of-range text. That is logged and the
            // purchase is abandoned before any currency is spent.
            buffId = Int32.Parse(productId);
        }
        catch (Exception ex)
        {
            DebugController.LogError("Error parsing productId into buffId: " + ex);
            return;
        }
        Buff buff = GetBuff(buffId);
        
        if (buff == null)
        {
            DebugController.LogError("Unable to purchase buff with id " + buffId);
            return;
        }

        Reward reward = new Reward();
        // The reward only carries the price for the not-enough-currency screen; its type is set
        // only on the success path.
        reward.RewardValue = buff.Price;
        // A currency other than Gold or Rubies always fails this check, so such buffs show the
        // not-enough-currency screen.
        if(CanPurchchase(buff.Price, buff.Currency))
        {
            switch (buff.Currency)
            {
                case Enums.UnlockType.Gold:
                    Player.Instance.CurrentNation.RemoveGold(buff.Price);
                    reward.RewardType = RewardType.Gold;
                    break;
                case Enums.UnlockType.Rubies:
                    Player.Instance.RemoveRubies(buff.Price);
                    reward.RewardType = RewardType.Rubies;
                    // This event is logged only while FirstRubiesPurchased is above 1 for a paying
                    // user. Setting it to 1 stops the logging for later purchases unless other
                    // code raises the value again.
                    if(PlayerPrefs.GetInt("PayingUser", 0) != 0 && PlayerPrefs.GetInt("FirstRubiesPurchased", 0) > 1)
                    {
                        AnalyticsController.Instance.LogEvent("ShopPurchasedAfterRubies", "Product", productId, true);
                        PlayerPrefs.SetInt("FirstRubiesPurchased", 1);
                        PlayerPrefs.Save();
                    }
                    break;
            }

            // Currency is spent before the buff starts. StartOrUpdateBuff looks the id up again
            // and extends an existing entry with the same effect instead of stacking a second one.
            StartOrUpdateBuff(buffId);

            UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.ShopBought, GetGenericIabItemForBuff(buff));
            AnalyticsController.Instance.LogEvent("ShopBuffPurchased", "Product", productId, true);
        }
        else
        {
            UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.NotEnoughCurrency, reward);
        }
    }

    public bool CanPurchchase(int price, Enums.UnlockType currency)
    {
        switch (currency)
        {
            case Enums.UnlockType.Gold:
                // A balance equal to the price passes: 100 gold for a 100-gold buff gives 0 >= 0.
                return (Player.Instance.CurrentNation.Gold - price) >= 0;
            case Enums.UnlockType.Rubies:
                return (Player.Instance.Rubies - price) >= 0;
            default:
                return false;
        }
    }

    public void ResetAllActiveBuffs()
    {
        foreach (ActiveBuff ab in ActiveBuffList)
        {
            // MinValue makes IsExpired true for every entry, so the CheckBuffs call below removes
            // each one and subtracts its effect.
            ab.BuffEnd = DateTime.MinValue;
        }

        CheckBuffs();
    }

    public ArmyUpgradeEffect GetAllActiveBuffEffects()
    {
        // The starting field values come from ArmyUpgradeEffect, and each modifier is added on top
        // of them.
        var buffResult = new ArmyUpgradeEffect(false);
        // merge all active buffs into one ArmyUpgradeEffect type

        buffResult.Attack += AttackModifier;
        buffResult.Defense += DefenseModifier;
        buffResult.EnergyMax += EnergyModifier;
        buffResult.Speed += SpeedModifier;
        buffResult.Xp += XpModifier;
        buffResult.Gold += GoldModifier;

        // Constant boosts add a flat 0.25, so an XP modifier of 1.5 plus the XP boost adds 1.75 to
        // Xp.
        if (HasConstantGoldBoost)
        {
            buffResult.Gold += ConstantBoostFactor;
        }

        if (HasConstantXpBoost)
        {
            buffResult.Xp += ConstantBoostFactor;
        }

        return buffResult;
    }

    public float GetConstantGoldBoost()
    {
        return HasConstantGoldBoost ? ConstantBoostFactor : 0f;
    }

    public float GetConstantXPBoost()
    {
        return HasConstantXpBoost ? ConstantBoostFactor : 0f;
    }
    
    public void StartOrUpdateBuff(int buffId)
    {
        var buff = GetBuff(buffId);
        if (buff == null)
        {
            return;
        }

        // A running buff with the same type and value is extended instead. Buying a 30-minute buff
        // twice gives one entry ending 60 minutes after the first purchase, with its effect
        // applied once.
        var activeBuff = GetActiveBuff(buff);
        if (activeBuff == null)
        {
            // The running entry gets its own BuffEffect copy, so changes to it leave the catalog
            // entry untouched. The float duration is truncated when stored in ActiveTimeInMinutes.
            activeBuff = new ActiveBuff
            {
                BuffEnd = DateTime.Now.AddMinutes(buff.ActiveTimeInMinutes),
                Effect = new BuffEffect()
                {
                    EffectType = buff.Effect.EffectType,
                    EffectValue = buff.Effect.EffectValue,
                },
                ActiveTimeInMinutes = (int)buff.ActiveTimeInMinutes
            };
            
            ApplyBuffEffects(buff.Effect);
            
            ActiveBuffList.Add(activeBuff);
        }
        else
        {
            activeBuff.ExtendEnd(buff.ActiveTimeInMinutes);
        }
    }

    private ActiveBuff GetActiveBuff(Buff newBuff)
    {
        foreach (var activeBuff in ActiveBuffList)
        {
            if (activeBuff.Effect.EffectType == newBuff.Effect.EffectType
                && activeBuff.Effect.EffectValue == newBuff.Effect.EffectValue)
            {
                return activeBuff;
            }
        }
        return null;
    }

    private JSONObject SerializeActiveBuffListToJsonArray()
    {
        // Elements follow ActiveBuffList order, each being the output of ActiveBuff.Serialize,
        // which is null for a buff without an Effect.
        JSONObject jsonArray = new JSONObject(JSONObject.Type.ARRAY);
        foreach (ActiveBuff activeBuff in ActiveBuffList)
        {
            jsonArray.Add(activeBuff.Serialize());
        }
        return jsonArray;
    }
}
