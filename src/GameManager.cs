/*
 * Holds the persistent state of a run: money, reputation, calendar, voyage meters, fleet and
 * cargo, single-port market caches and story progress, and converts all of it to and from
 * SaveData. A new game is built by loading a blank SaveData. It then rebuilds the start shipyards,
 * adds one fully crewed ship, and waits for the first scene to load before starting the chapter's
 * opening story. GetSaveData reads from this object plus HeroManager, GoalManager,
 * PortUnlockManager, PortShipyardManager and AudioManager, and LoadFromSaveData writes back into
 * the same managers, so the two methods must be changed together field by field. Inventory, trend
 * and haggle caches each hold only one port at a time.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// 全局游戏状态（跨场景常驻单例）：金钱、声望、船队、货舱、港口与剧情进度，以及存档的导出与读取。
/// </summary>
public class GameManager : PersistentSingleton<GameManager>
{
    [Header("章节与日期")]
    public int currentChapterIndex = 1;
    public int year;
    public int month;
    public int day;

    [Header("金钱与声望")]
    public int money;
    /// <summary>
    /// Changed only by AddReputation and by LoadFromSaveData.
    /// </summary>
    public int Reputation { get; private set; }

    [Header("航海")]
    public float sanValue = 100f;
    public float sanMax = 100f;
    public int daysAtSea;
    public int supply;
    public bool mutinyTriggered;
    public int currentSailors;
    public Vector3 lastShipPosition;
    public Quaternion lastShipRotation = Quaternion.identity;

    [Header("港口")]
    public string currentPort;
    public string lastPortVisited;                // 当前保存的库存/趋势所属的港口
    public string lastActiveMerchantPortVisited;
    public List<string> visitedPorts = new List<string>();
    public List<string> lockedPorts = new List<string>();
    public List<string> lockedNobleIds = new List<string>();
    public List<string> unlockedBoundaries = new List<string>();

    [Header("船队与货舱")]
    public int maxFleetSize = 5;
    public List<ShipInstance> ownedShips = new List<ShipInstance>();
    public Dictionary<string, CargoEntry> cargo = new Dictionary<string, CargoEntry>();
    public Dictionary<string, int> items = new Dictionary<string, int>();
    public List<string> firstUsedItems = new List<string>();

    [Header("技能")]
    public Dictionary<string, int> learnedSkills = new Dictionary<string, int>();

    [Header("剧情与日志")]
    public List<string> playedStories = new List<string>();
    public List<string> triggeredSeaEvents = new List<string>();
    public List<EventLogEntry> eventLogs = new List<EventLogEntry>();
    public List<SupplyTaskProgress> supplyTasks = new List<SupplyTaskProgress>();

    [Header("市场")]
    public int defaultMaxHaggleAttempts = 3;
    public bool marketItemRestrictionActive;
    public List<string> marketAllowedItems = new List<string>();
    public List<MarketIntelEntry> marketIntels = new List<MarketIntelEntry>();
    /// <summary>
    /// An item missing here makes GetSavedInventory return -1, which is distinct from a saved stock
    /// of 0.
    /// </summary>
    private Dictionary<string, int> portInventory = new Dictionary<string, int>();   // itemKey → 库存（lastPortVisited 的）
    private Dictionary<string, int> portTrend = new Dictionary<string, int>();       // portKey → 趋势
    private Dictionary<string, int> haggleRemaining = new Dictionary<string, int>(); // portKey → 剩余讨价次数
    /// <summary>
    /// Not keyed by port, unlike the haggle counts: one pool for the whole market, refilled only by
    /// ResetExpandRemainingBySkill or loading.
    /// </summary>
    private int expandRemainingGlobal;
    /// <summary>
    /// Stores the category's enum name; null or empty means no promotion has been used at the
    /// current port.
    /// </summary>
    private string currentPortTrendPromotionCategory;
    private int currentPortTrendPromotionValue;

    [Header("新游戏开局")]
    public string startShipPath = "Data/Ships/LightSchooner";
    public int startMoney = 5000;
    public int startSupply = 30;

    // 各章开局年份（首个目标由各章开场剧情设定）
    private static readonly Dictionary<int, int> chapterStartYears = new Dictionary<int, int> { { 1, 1433 }, { 2, 1474 } };

    private string[] startShipyardPorts;   // 开机时有船厂的港口，新游戏照开机时一样从 Resources 建起它们的船厂

    void Start()
    {
        // Taken once from the shipyard tech-level keys, so later loads that change shipyards do
        // not change what InitNewGame rebuilds.
        startShipyardPorts = PortShipyardManager.Instance.ExportTechLevels().Keys.ToArray();
    }

    // ===== 新游戏 =====
    public void InitNewGame(int chapter)
    {
        // chapterStartYears only has chapters 1 and 2, so any other chapter makes the year lookup
        // in the initializer throw KeyNotFoundException.
        ChapterMeta meta = ChapterDatabase.Meta[chapter];
        // 新游戏 = 读取一份空白存档（资金、补给、日期与起初不可见的港口）；音量沿用当前的
        LoadFromSaveData(new SaveData
        {
            currentChapterIndex = chapter,
            heroId = meta.heroId,
            money = startMoney,
            year = chapterStartYears[chapter],
            month = 1,
            day = 1,
            sanValue = sanMax,
            supply = startSupply,
            lastShipRotation = Quaternion.identity,
            lockedPorts = Resources.LoadAll<PortData>("Data/Ports").Where(p => !p.isInitiallyVisible).Select(p => p.portKey).ToList(),
            bgmVolume = AudioManager.Instance.bgmVolume,
            sfxVolume = AudioManager.Instance.sfxVolume
        });
        // Runs after LoadFromSaveData, so the Resources-built shipyards and the start ship below
        // are not replaced by the blank save. LoadFromSaveData assigns ownedShips a new list, so
        // the ship must be added afterwards.
        PortShipyardManager.Instance.InitFromResources(startShipyardPorts);
        // 开局船队：一艘船，水手满员
        var ship = new ShipInstance(Resources.Load<ShipData>(startShipPath));
        // Chained assignment: if the ship's maxSailors is 20, both its crew and the fleet-wide
        // currentSailors become 20.
        ship.assignedSailors = currentSailors = ship.data.maxSailors;
        ownedShips.Add(ship);

        // Subscribed before LoadScene so the handler catches this load.
        SceneManager.sceneLoaded += StartChapterStory;
        SceneManager.LoadScene(meta.initialSceneName);
    }

    // 首个场景加载完再播开场剧情（剧情要用到场景里的对象）
    private void StartChapterStory(Scene scene, LoadSceneMode mode)
    {
        // Unsubscribes first, making this a one-shot handler, so later scene loads do not replay
        // the opening story.
        SceneManager.sceneLoaded -= StartChapterStory;
        // Reads the chapter that LoadFromSaveData set in InitNewGame.
        ChapterMeta meta = ChapterDatabase.Meta[currentChapterIndex];
        StoryExecutor.Instance.StartStory(StoryDatabase.GetStory(meta.chapterStartStoryKey, meta.chapterFolder));
    }

    // ===== 金钱 / 声望 / 日志 =====
    public bool SpendMoney(int amount)
    {
        // No partial spend: when funds are short, nothing changes and the method returns false.
        // Spending exactly what is held leaves 0.
        if (money < amount) return false;
        money -= amount;
        return true;
    }

    public void AddReputation(int amount) => Reputation += amount;

    /// <summary>
    /// Each entry is stamped with the current in-game date, not real time.
    /// </summary>
    public void AddEventLog(string key, params object[] args) =>
        eventLogs.Add(new EventLogEntry(key, year, month, day, args));

    public void MarkStoryPlayed(string key)
    {
        if (!playedStories.Contains(key)) playedStories.Add(key);
    }

    // ===== 航海 =====
    public void AddSan(float amount) => sanValue = Mathf.Clamp(sanValue + amount, 0f, sanMax);

    public void EndVoyage() => daysAtSea = 0;

    // ===== 港口 / 贵族 =====
    public bool IsFirstVisit(string portKey) => !visitedPorts.Contains(portKey);

    public void MarkPortVisited(string portKey)
    {
        if (!visitedPorts.Contains(portKey)) visitedPorts.Add(portKey);
    }

    /// <summary>
    /// With no keys passed, All returns true.
    /// </summary>
    public bool HasVisitedAllPorts(params string[] portKeys) => portKeys.All(visitedPorts.Contains);

    public bool IsNobleLocked(string nobleId) => lockedNobleIds.Contains(nobleId);

    // ===== 道具 / 技能 =====
    public bool HasItem(string key) => items.TryGetValue(key, out int n) && n > 0;

    /// <summary>
    /// A missing key starts from 0. A negative qty subtracts, and the key stays even at 0, which
    /// HasItem treats as not owned.
    /// </summary>
    public void AddItem(string key, int qty) => items[key] = (items.TryGetValue(key, out int n) ? n : 0) + qty;

    public bool HasSkill(string skillId) => learnedSkills.ContainsKey(skillId);

    public int GetSkillLevel(string skillId) => learnedSkills.TryGetValue(skillId, out int lv) ? lv : 0;

    /// <summary>
    /// Each call raises the level by one, so the first call gives level 1.
    /// </summary>
    public void LearnSkill(string skillId) => learnedSkills[skillId] = GetSkillLevel(skillId) + 1;

    // ===== 船队 / 货舱 =====
    public int GetTotalFleetCargoCapacity() => ownedShips.Sum(s => s.data.cargoCapacity);

    public int GetTotalFleetMaxSailors() => ownedShips.Sum(s => s.data.maxSailors);

    /// <summary>
    /// Keeps a running total cost: 10 bought at 5 and then 10 at 7 give quantity 20 and totalCost
    /// 120.
    /// </summary>
    public void AddCargo(string itemKey, int qty, int unitPrice)
    {
        if (!cargo.TryGetValue(itemKey, out CargoEntry entry))
            cargo[itemKey] = entry = new CargoEntry { itemKey = itemKey };
        entry.quantity += qty;
        entry.totalCost += qty * unitPrice;
    }

    /// <summary>
    /// 按平均成本扣减总成本，卖空后移除条目。
    /// </summary>
    public void RemoveCargo(string itemKey, int qty)
    {
        // Unknown keys are ignored.
        if (!cargo.TryGetValue(itemKey, out CargoEntry entry)) return;
        // Capped at the quantity held, so asking for more removes everything.
        int removed = Mathf.Min(qty, entry.quantity);
        // Cost falls by the entry's AveragePrice times the amount removed, rounded to an int, so
        // the remaining units keep their average.
        entry.totalCost -= Mathf.RoundToInt(entry.AveragePrice * removed);
        entry.quantity -= removed;
        // The entry is dropped at zero so HasAnyCargo and GetOwnedCategories no longer see it.
        if (entry.quantity <= 0) cargo.Remove(itemKey);
    }

    public int GetCargoCount(string itemKey) => cargo.TryGetValue(itemKey, out CargoEntry e) ? e.quantity : 0;

    public bool HasAnyCargo() => cargo.Values.Any(e => e.quantity > 0);

    // ===== 市场 =====
    /// <summary>
    /// 卖价 = 成本 × 等级系数（市场商业等级 1~5 星）× 港口系数 × 市场趋势% × 文化圈系数（文化圈商品在原产海域外 ×1.5）
    ///        × (1 + 本港推广%) × 未过期的市场情报倍率 × 数量
    /// </summary>
    public float CalculateSellPrice(TradeItemData item, int qty, PortMarketData market, SeaRegion region)
    {
        // Index 0 holds the 1-star multiplier, so the commerce level minus one picks the grade.
        float[] grades = { item.grade1Multiplier, item.grade2Multiplier, item.grade3Multiplier, item.grade4Multiplier, item.grade5Multiplier };
        // Foreign when a culture-specific item is sold in a region outside its originRegions.
        bool foreign = item.isCultureSpecific && System.Array.IndexOf(item.originRegions, region) < 0;
        // Applies only when the item's category name matches the stored promotion: a value of 20
        // gives a factor of 1.2.
        float promotion = currentPortTrendPromotionCategory == item.category.ToString() ? currentPortTrendPromotionValue / 100f : 0f;
        // Packs the date as one integer, for example year 1433, month 1, day 5 becomes 14330105.
        int today = year * 10000 + month * 100 + day;
        // Only the first unexpired intel for this item and port counts.
        MarketIntelEntry intel = marketIntels.Find(e => e.itemKey == item.itemKey && e.portKey == market.portKey && !e.IsExpired(today));
        // Levels outside 1..5 are clamped, so 0 uses grade 1 and 7 uses grade 5. Example: baseCost
        // 100, grade 1.2, port multiplier 1, trend 110, foreign, no promotion or intel, qty 2
        // gives 100 × 1.2 × 1.1 × 1.5 × 2 = 396.
        return item.baseCost * grades[Mathf.Clamp(market.commerceLevel, 1, 5) - 1] * item.GetPortMultiplier(market.portKey)
            * market.marketTrend / 100f * (foreign ? 1.5f : 1f) * (1f + promotion) * (intel != null ? intel.multiplier : 1f) * qty;
    }

    /// <summary>
    /// 只保存一个港口的库存；lastPortVisited 随之指向该港口。
    /// </summary>
    public void SavePortInventory(string portKey, PortMarketData market)
    {
        // Replaces the whole cache, so the stock of any previous port is lost.
        lastPortVisited = portKey;
        portInventory.Clear();
        foreach (var mi in market.marketItems)
            portInventory[mi.item.itemKey] = mi.supply;
    }

    public int GetSavedInventory(string itemKey) => portInventory.TryGetValue(itemKey, out int n) ? n : -1;

    public void UpdateItemInventory(string itemKey, int supply) => portInventory[itemKey] = supply;

    // 趋势与讨价次数同库存一样，只保留最近一个港口的
    public void SavePortTrend(string portKey, int trend) => portTrend = new Dictionary<string, int> { [portKey] = trend };

    /// <summary>
    /// Ports other than the saved one get 100, which leaves the price unchanged because the price
    /// divides the trend by 100.
    /// </summary>
    public int GetSavedTrend(string portKey) => portTrend.TryGetValue(portKey, out int t) ? t : 100;

    /// <summary>
    /// A new dictionary each time, so only one port's count survives.
    /// </summary>
    public void SaveHaggleRemaining(string portKey, int remaining) => haggleRemaining = new Dictionary<string, int> { [portKey] = remaining };

    /// <summary>
    /// Any port other than the saved one starts with full attempts.
    /// </summary>
    public int GetSavedHaggleRemaining(string portKey) =>
        haggleRemaining.TryGetValue(portKey, out int n) ? n : defaultMaxHaggleAttempts;

    public int GetExpandRemaining() => expandRemainingGlobal;

    /// <summary>
    /// Never goes below 0.
    /// </summary>
    public void UseExpandRemaining() => expandRemainingGlobal = Mathf.Max(0, expandRemainingGlobal - 1);

    /// <summary>
    /// Zero without the skill; otherwise MarketSceneManager maps the skill level to a number of
    /// uses.
    /// </summary>
    public void ResetExpandRemainingBySkill() => expandRemainingGlobal =
        HasSkill("ExpandProcurement") ? MarketSceneManager.GetExpandUsesByLevel(GetSkillLevel("ExpandProcurement")) : 0;

    public bool HasUsedTrendPromotionThisPort() => !string.IsNullOrEmpty(currentPortTrendPromotionCategory);

    public bool ApplyLocalTrendPromotion(TradeItemCategory category, int boostPercent)
    {
        // At most one promotion until ClearLocalTrendPromotion empties the category.
        if (HasUsedTrendPromotionThisPort()) return false;
        currentPortTrendPromotionCategory = category.ToString();
        currentPortTrendPromotionValue = boostPercent;
        return true;
    }

    public void ClearLocalTrendPromotion()
    {
        currentPortTrendPromotionCategory = "";
        currentPortTrendPromotionValue = 0;
    }

    public HashSet<TradeItemCategory> GetOwnedCategories()
    {
        var result = new HashSet<TradeItemCategory>();
        foreach (var key in cargo.Keys)
        {
            // Each cargo key is loaded as a TradeItemData asset. Keys without an asset are
            // skipped, and duplicate categories collapse in the set.
            var data = Resources.Load<TradeItemData>("Data/Goods/" + key);
            if (data != null) result.Add(data.category);
        }
        return result;
    }

    // ===== 物资任务 =====
    public void StartSupplyTask(string goalId, List<(string itemKey, int amount)> requirements)
    {
        var task = new SupplyTaskProgress { goalId = goalId };
        foreach (var (itemKey, amount) in requirements)
            task.requirements.Add(new SupplyRequirement { itemKey = itemKey, required = amount });
        // Duplicate goalIds are not checked, and GetTask returns the first match.
        supplyTasks.Add(task);
        // Starting a task also makes its goal the current one.
        GoalManager.Instance.SetCurrentGoal(goalId);
    }

    public SupplyTaskProgress GetTask(string goalId) => supplyTasks.Find(t => t.goalId == goalId);

    /// <summary>
    /// 从货舱交付尚缺的物资；全部交齐时完成同名目标。
    /// </summary>
    public void SubmitSupplies(string goalId)
    {
        var task = GetTask(goalId);
        if (task == null) return;
        foreach (var req in task.requirements)
        {
            // Gives the smaller of what is held and what is still missing: required 50, delivered
            // 20, holding 40 gives 30.
            int give = Mathf.Min(GetCargoCount(req.itemKey), req.required - req.delivered);
            if (give <= 0) continue;
            RemoveCargo(req.itemKey, give);
            req.delivered += give;
        }
        // Goal completion runs only when every requirement is met. CompleteGoal itself ignores
        // unregistered or already achieved ids.
        if (task.requirements.All(r => r.delivered >= r.required))
            GoalManager.Instance.CompleteGoal(goalId);
    }

    // ===== 存档 =====
    public SaveData GetSaveData()
    {
        // Every manager singleton read here must already exist.
        var hero = HeroManager.Instance;
        var goals = GoalManager.Instance;
        // Lists are copied so later play does not change the snapshot. Each ship is saved as the
        // path Data/Ships/<asset name>, which is the path LoadFromSaveData loads from.
        return new SaveData
        {
            currentChapterIndex = currentChapterIndex,
            heroId = hero.heroId,
            money = money,
            reputation = Reputation,
            year = year,
            month = month,
            day = day,
            currentScene = SceneManager.GetActiveScene().name,
            daysAtSea = daysAtSea,
            sanValue = sanValue,
            supply = supply,
            currentSailors = currentSailors,
            lastShipPosition = lastShipPosition,
            lastShipRotation = lastShipRotation,
            currentPort = currentPort,
            lastPortVisited = lastPortVisited,
            expandRemainingGlobal = expandRemainingGlobal,
            lastActiveMerchantPortVisited = lastActiveMerchantPortVisited,
            currentPortTrendPromotionCategory = currentPortTrendPromotionCategory,
            currentPortTrendPromotionValue = currentPortTrendPromotionValue,
            currentGoalId = goals.currentGoalId,
            longTermGoalId = goals.longTermGoalId,
            adventureExp = hero.adventureExp,
            tradeExp = hero.tradeExp,
            battleExp = hero.battleExp,
            ownedShips = ownedShips.ConvertAll(s => new PlayerShipSave
            {
                id = s.data.name,
                shipDataPath = "Data/Ships/" + s.data.name,
                currentDurability = s.currentDurability,
                assignedSailors = s.assignedSailors,
                currentCargo = s.currentCargo,
                currentSupply = s.currentSupply
            }),
            cargoList = cargo.Values.Select(c => new SerializableCargo(c.itemKey, c.quantity, c.totalCost)).ToList(),
            visitedPorts = new List<string>(visitedPorts),
            lockedPorts = new List<string>(lockedPorts),
            unlockedPortFeatures = new List<PortFeatureEntry>(PortUnlockManager.Instance.unlockedFeatures),
            lastPortInventoryList = ToPairs(portInventory),
            lastPortTrendList = ToPairs(portTrend),
            marketIntelList = marketIntels.ConvertAll(e => new SerializableMarketIntel(e)),
            itemList = ToPairs(items),
            firstUsedItems = new List<string>(firstUsedItems),
            unlockedBoundaries = new List<string>(unlockedBoundaries),
            achievedGoals = new List<string>(goals.achievedGoals),
            playedStories = new List<string>(playedStories),
            eventLogs = new List<EventLogEntry>(eventLogs),
            triggeredSeaEvents = new List<string>(triggeredSeaEvents),
            supplyTasks = new List<SupplyTaskProgress>(supplyTasks),
            learnedSkillList = ToPairs(learnedSkills),
            runtimeShipyardList = PortShipyardManager.Instance.ExportToList(),
            portTechLevels = ToPairs(PortShipyardManager.Instance.ExportTechLevels()),
            lockedNobleIds = new List<string>(lockedNobleIds),
            bgmVolume = AudioManager.Instance.bgmVolume,
            sfxVolume = AudioManager.Instance.sfxVolume
        };
    }

    public void LoadFromSaveData(SaveData data)
    {
        // 读档或新开局时航海时间流重新开始（战败时战斗的冻结还未解除）
        WorldFlowManager.Instance.ResumeAll();
        // Sea time and SAN decay restart on every load, including a new game.
        WorldFlowManager.Instance.LockSanDecay(false);
        currentChapterIndex = data.currentChapterIndex;
        money = data.money;
        Reputation = data.reputation;
        year = data.year;
        month = data.month;
        day = data.day;
        daysAtSea = data.daysAtSea;
        sanValue = data.sanValue;
        supply = data.supply;
        currentSailors = data.currentSailors;
        lastShipPosition = data.lastShipPosition;
        lastShipRotation = data.lastShipRotation;
        currentPort = data.currentPort;
        lastPortVisited = data.lastPortVisited;
        expandRemainingGlobal = data.expandRemainingGlobal;
        lastActiveMerchantPortVisited = data.lastActiveMerchantPortVisited;
        currentPortTrendPromotionCategory = data.currentPortTrendPromotionCategory;
        currentPortTrendPromotionValue = data.currentPortTrendPromotionValue;

        // A new list rather than a cleared one, so callers holding the old list are unaffected.
        ownedShips = new List<ShipInstance>();
        foreach (var s in data.ownedShips)
        {
            ShipData shipData = Resources.Load<ShipData>(s.shipDataPath);
            // Ships whose asset is missing are skipped with a warning, so the fleet can shrink.
            if (shipData == null) { Debug.LogWarning("[GameManager] ShipData not found: " + s.shipDataPath); continue; }
            ownedShips.Add(new ShipInstance(shipData)
            {
                currentDurability = s.currentDurability,
                assignedSailors = s.assignedSailors,
                currentCargo = s.currentCargo,
                currentSupply = s.currentSupply
            });
        }
        // ToDictionary throws on a duplicate itemKey. Saves from GetSaveData hold at most one
        // entry per key.
        cargo = data.cargoList.ToDictionary(c => c.itemKey,
            c => new CargoEntry { itemKey = c.itemKey, quantity = c.quantity, totalCost = c.totalCost });

        // The saved lists are taken over directly, not copied, so this object and the SaveData
        // share them afterwards.
        visitedPorts = data.visitedPorts;
        lockedPorts = data.lockedPorts;
        portInventory = FromPairs(data.lastPortInventoryList);
        portTrend = FromPairs(data.lastPortTrendList);
        // Haggle counts are not saved, so after a load every port starts again at
        // defaultMaxHaggleAttempts.
        haggleRemaining.Clear();
        marketIntels = data.marketIntelList.ConvertAll(e => e.ToEntry());
        items = FromPairs(data.itemList);
        firstUsedItems = data.firstUsedItems;
        unlockedBoundaries = data.unlockedBoundaries;
        playedStories = data.playedStories;
        eventLogs = data.eventLogs;
        triggeredSeaEvents = data.triggeredSeaEvents;
        supplyTasks = data.supplyTasks;
        learnedSkills = FromPairs(data.learnedSkillList);
        lockedNobleIds = data.lockedNobleIds;

        HeroManager hero = HeroManager.Instance;
        // SetHero also refills HP from the character data.
        hero.SetHero(data.heroId);
        hero.adventureExp = data.adventureExp;
        hero.tradeExp = data.tradeExp;
        hero.battleExp = data.battleExp;

        GoalManager goals = GoalManager.Instance;
        goals.currentGoalId = data.currentGoalId;
        goals.longTermGoalId = data.longTermGoalId;
        goals.achievedGoals = data.achievedGoals;
        // Goal definitions are registered for the loaded chapter, since GoalManager ignores ids it
        // has no Goal for.
        GoalRegistry.RegisterAllGoals(currentChapterIndex);

        PortUnlockManager.Instance.unlockedFeatures = data.unlockedPortFeatures;
        PortShipyardManager.Instance.LoadFromList(data.runtimeShipyardList);
        PortShipyardManager.Instance.LoadTechLevels(data.portTechLevels);
        // InitNewGame passes the current volumes, so a new game keeps them.
        AudioManager.Instance.SetBGMVolume(data.bgmVolume);
        AudioManager.Instance.SetSFXVolume(data.sfxVolume);
    }

    private static List<SerializableKeyValue> ToPairs(Dictionary<string, int> dict) =>
        dict.Select(kv => new SerializableKeyValue(kv.Key, kv.Value)).ToList();

    /// <summary>
    /// Throws on duplicate keys in the list.
    /// </summary>
    private static Dictionary<string, int> FromPairs(List<SerializableKeyValue> list) =>
        list.ToDictionary(kv => kv.key, kv => kv.value);
}
