/*
 * Runs a port's market screen, where the player buys the port's goods through a cart and sells
 * their own cargo. LoadPortMarket takes an instantiated copy of the port's market asset, then
 * either seeds it with a new trend, haggle count and stock save, or restores those values through
 * GameManager. RefreshUI rebuilds the item list for the current mode. In buy mode, picks go into
 * shoppingCart, where each line keeps its own unit price that haggling can lower; OnBuyAll then
 * charges money, adds cargo, lowers the copy's supply and saves it. In sell mode, picks go to
 * SellCartManager, whose change event patches single entries. ShowTradeDialog is the shared
 * quantity picker, and each caller computes its maximum.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Localization.Settings;
using UnityEngine.SceneManagement;
using UnityEngine.Localization;
using System;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

/// <summary>
/// One line of the buy cart. Lines are matched by item reference, so each item has at most one line
/// while adds go through Find followed by AddUnits.
/// </summary>
[Serializable]
public class CartItem
{
    /// <summary>
    /// Compared by reference everywhere in this class, so the same TradeItemData asset must be used
    /// for an item throughout.
    /// </summary>
    public TradeItemData item;
    public int quantity;
    /// <summary>
    /// The per-unit price that OnBuyAll charges and passes to AddCargo. It starts at the item's
    /// baseCost and only OnHaggle and AddUnits change it.
    /// </summary>
    public int unitPrice;

    // Units added at another price: the line takes the average unit price (rounded down).
    public void AddUnits(int amount, int price)
    {
        // Uses the old quantity, so it must run before quantity is increased. Example: 4 units at
        // 90 plus 2 at 100 gives (360 + 200) / 6 = 93 after integer division. Both callers pass a
        // positive amount.
        unitPrice = (unitPrice * quantity + price * amount) / (quantity + amount);
        quantity += amount;
    }
}

public class MarketSceneManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and never cleared, so it points at the most recently awakened manager.
    /// </summary>
    public static MarketSceneManager Instance;

    /// <summary>
    /// Emptied on a switch from Buy to Sell, by OnCancelCart, and after a successful OnBuyAll. A
    /// haggled line keeps its lowered unitPrice until then.
    /// </summary>
    private List<CartItem> shoppingCart = new();   // 玩家当前的购物车
    /// <summary>
    /// Only read while itemRestrictionEnabled is true. An empty set with the restriction on locks
    /// every entry.
    /// </summary>
    private HashSet<string> allowedItemKeys = new();  // 当前允许购买的物品白名单
                                                      // 商品按钮的映射，键为物品 key

    private Dictionary<string, GameObject> itemEntries = new();
    /// <summary>
    /// One-unit sell price per held item at this market, rebuilt on every Sell-mode RefreshUI.
    /// OnSellItemClicked reads it to price the sell dialog.
    /// </summary>
    private Dictionary<TradeItemData, int> cachedSellPrices = new Dictionary<TradeItemData, int>();
    /// <summary>
    /// Inspector reference used for clearing and toggling the sell cart. Other calls go through
    /// SellCartManager.Instance instead.
    /// </summary>
    public SellCartManager sellCartManager;

    // 1. 背景
    [Header("UI")]
    public Image backgroundImage;      // SceneUI 下的背景 Image
    public Sprite defaultMarketBg;     // 默认背景图兜底

    [Header("本地化文本")]
    public LocalizedString msgSoldOut;

    // 3. 钱钱
    public TMP_Text moneyText;
    /// <summary>
    /// Shows the owned cargo load against fleet capacity, not counting the buy cart.
    /// </summary>
    public TMP_Text cargoText;
    /// <summary>
    /// Shows the market trend as a percentage, coloured by RefreshUI.
    /// </summary>
    public TMP_Text trendText;

    // 4. 购物车
    public Transform cartListParent; // CartPanel/CartList
    /// <summary>
    /// Every child is destroyed and recreated on each RefreshUI.
    /// </summary>
    public Transform itemListParent;   // 当前面板的 ItemList 容器
    public GameObject itemEntryPrefab;// ItemEntry 预制件
    public GameObject cartItemPrefab;
    public GameObject promotionDialogPrefab; // 拖入物品推广弹窗预制体
    public TMP_Text cartTotalPriceText;
    public TMP_Text cartCargoText;
    public Button haggleButton;
    public Button expandProcurementButton; // 挂在拓品技能后才显示的按钮
    public Button addAllToCartButton;
    public Button buyAllButton;
    public Button cancelCartButton;
    public Button promotionButton; // 物品推广按钮
    public Button buyModeButton;
    public Button sellModeButton;
    public Button outButton;

    /// <summary>
    /// Working copy made by Instantiate in LoadPortMarket. Supply changes from purchases and
    /// expansion are made on this copy, not on the loaded asset.
    /// </summary>
    private PortMarketData currentMarket;



    public enum MarketMode { Buy, Sell }
    /// <summary>
    /// Starts as Buy. Start then switches to Sell when the player holds cargo, so the Buy-to-Sell
    /// clearing branch of SetMarketMode runs on a still-empty cart.
    /// </summary>
    private MarketMode currentMode = MarketMode.Buy;

    // 最大载货量属性
    private int MaxCargoCapacity => GameManager.Instance.GetTotalFleetCargoCapacity();

    // 当前货物属性
    private int currentCargoLoad => CalculateCurrentCargoLoad();

    public GameObject buyDialogPrefab;

    public GameObject sellDialogPrefab;

    /// <summary>
    /// Holds the single open trade dialog. ShowTradeDialog destroys any previous instance before
    /// creating another.
    /// </summary>
    private GameObject tradeDialogInstance;

    /// <summary>
    /// Chooses the dialog prefab and preview behaviour in ShowTradeDialog, separate from the
    /// screen's MarketMode.
    /// </summary>
    public enum TradeMode { Buy, Sell }

    /// <summary>
    /// When true, CreateItemEntry and UpdateItemButtons dim and disable any entry whose key is not
    /// in allowedItemKeys.
    /// </summary>
    private bool itemRestrictionEnabled = false;

    /// <summary>
    /// Saved per port after every haggle. A failed haggle sets it straight to 0.
    /// </summary>
    private int haggleRemaining;   // 剩余讨价次数


    // 最大讨价次数
    private int maxHaggleAttempts => GameManager.Instance.defaultMaxHaggleAttempts;

    private void Awake()
    {
        // Assigned in Awake so other objects can reach the manager before this object's Start
        // runs.
        Instance = this;
    }

    private void Start()
    {
        // 1. 加载市场数据
        var portKey = GameManager.Instance.currentPort;
        // Must run first: the restriction, mode and refresh steps below all read currentMarket and
        // haggleRemaining.
        LoadPortMarket(portKey);

        // 注册交易按钮
        haggleButton.onClick.AddListener(OnHaggle);

        // 注册购买界面拓品按钮
        if (expandProcurementButton != null)
            expandProcurementButton.onClick.AddListener(OnExpandProcurement);

        // 注册购物车购买按钮
        buyAllButton.onClick.AddListener(OnBuyAll);
        // Listeners are added once here and are never removed; these buttons belong to the scene,
        // not to rebuilt entries.
        cancelCartButton.onClick.AddListener(OnCancelCart);
        // 注册“全部加入购物车”按钮
        if (addAllToCartButton != null)
            addAllToCartButton.onClick.AddListener(OnAddAllToCart);

        if (promotionButton != null)
        {
            promotionButton.onClick.AddListener(OnPromotionButtonClicked);
        }

        buyModeButton.onClick.AddListener(OnBuyButtonClicked);
        sellModeButton.onClick.AddListener(OnSellButtonClicked);
        outButton.onClick.AddListener(OnBackButtonClicked);
        // GameManager can carry an item whitelist into the scene; otherwise any earlier
        // restriction is turned off. Both paths end in a full RefreshUI.
        if (GameManager.Instance.marketItemRestrictionActive)
        {
            SetItemRestriction(true, GameManager.Instance.marketAllowedItems.ToArray());
        }
        else
        {
            SetItemRestriction(false);
        }

        // Tests the number of cargo entries rather than their quantities when picking the opening
        // mode.
        if (GameManager.Instance.cargo.Count > 0)
        {
            // 默认进入卖出模式
            SetMarketMode(MarketMode.Sell);
        }
        else
        {
            // 默认进入买入模式
            SetMarketMode(MarketMode.Buy);
        }




        // SetMarketMode has already refreshed; these calls leave the screen consistent whichever
        // branch ran.
        RefreshUI();
        UpdateModeButtonsUI();
        // Subscribed to a static event, so OnDestroy must remove the handler or the event would
        // keep calling a destroyed manager.
        SellCartManager.OnSellCartChanged += OnSellCartChangedHandler;
        // Runs last so the cart summary texts written by earlier refreshes start blank.
        InitializeUITextDefaults();
    }
    private void OnDestroy()
    {
        // Pairs with the subscription in Start.
        SellCartManager.OnSellCartChanged -= OnSellCartChangedHandler;
    }
    /// <summary>
    /// Blanks the buy and sell cart summary texts. It is also called at the end of every
    /// SetMarketMode, so totals stay blank until the next cart change redraws them.
    /// </summary>
    private void InitializeUITextDefaults()
    {
        // ========== 买入购物车文本清空 ==========
        if (cartTotalPriceText != null) cartTotalPriceText.text = "";
        if (cartCargoText != null) cartCargoText.text = "";

        // ========== 卖出购物车文本清空 ==========
        if (sellCartManager != null)
        {
            if (sellCartManager.sellCartTotalText != null) sellCartManager.sellCartTotalText.text = "";
            if (sellCartManager.sellCartProfitText != null) sellCartManager.sellCartProfitText.text = "";
            if (sellCartManager.sellCartCargoText != null) sellCartManager.sellCartCargoText.text = "";
        }
    }
    /// <summary>
    /// Loads the market asset by joining a path prefix with the port key. Whether this is the first
    /// visit is decided by comparing with GameManager.lastPortVisited, which this method does not
    /// update.
    /// </summary>
    void LoadPortMarket(string portKey)
    {
        // Changes to supply and trend affect only this instance, so the project asset keeps its
        // starting values.
        currentMarket = Instantiate(Resources.Load<PortMarketData>("Data/Markets/Market" + portKey)); // 副本：买走的库存不写回资产
        // 切换背景
        if (currentMarket != null && currentMarket.background != null)
        {
            backgroundImage.sprite = currentMarket.background;
        }
        else if (defaultMarketBg != null)
        {
            backgroundImage.sprite = defaultMarketBg;
        }

        // 加载或刷新库存
        if (GameManager.Instance.lastPortVisited != portKey)
        {
            // 第 1 次进入：generate and save a new trend
            int newTrend = UnityEngine.Random.Range(80, 121);
            // Random.Range with int bounds excludes the upper bound, so the trend is 80 to 120
            // inclusive.
            currentMarket.marketTrend = newTrend;
            GameManager.Instance.SavePortTrend(portKey, newTrend);

            // Stores the asset's starting stock and resets haggle attempts and expansion uses for
            // the new port.
            GameManager.Instance.SavePortInventory(portKey, currentMarket);
            haggleRemaining = maxHaggleAttempts;
            GameManager.Instance.SaveHaggleRemaining(portKey, haggleRemaining);
            GameManager.Instance.ResetExpandRemainingBySkill();

        }

        else
        {
            // 恢复已保存库存
            foreach (var mi in currentMarket.marketItems)
            {
                // Stock is looked up by item key alone. A negative result means nothing was saved,
                // so the asset's supply stays.
                int saved = GameManager.Instance.GetSavedInventory(mi.item.itemKey);
                if (saved >= 0) mi.supply = saved;
            }

            // The trend saved on the first visit replaces the asset's value.
            currentMarket.marketTrend = GameManager.Instance.GetSavedTrend(portKey);

            haggleRemaining = GameManager.Instance.GetSavedHaggleRemaining(portKey);
        }

        // Runs after either branch so the button labels match the seeded or restored counts.
        UpdateExpandButtonText();
        UpdateHaggleButtonText();
        ShowMarketTrendHint(currentMarket.marketTrend);

    }


    /// <summary>
    /// Only extreme trends produce a message: below 88 is cold, above 110 is hot, and 88 to 110
    /// shows nothing. For example, 85 gives the cold hint and 115 the hot one.
    /// </summary>
    private void ShowMarketTrendHint(int trend)
    {
        if (trend < 88)
        {
            string coldHint = LocalizationSettings.StringDatabase.GetLocalizedString("Market", "Market_Trend_Cold");
            DialogueManager.Instance.ShowSystemMessage(coldHint);
        }
        else if (trend > 110)
        {
            string hotHint = LocalizationSettings.StringDatabase.GetLocalizedString("Market", "Market_Trend_Hot");
            DialogueManager.Instance.ShowSystemMessage(hotHint);
        }
    }

    /// <summary>
    /// Leaving Buy for Sell empties the buy cart, and leaving Sell for Buy empties the sell cart.
    /// Calling with the current mode clears neither but still redraws and resets button states.
    /// </summary>
    private void SetMarketMode(MarketMode mode)
    {
        // 从买入切到卖出时清空购物车
        if (currentMode == MarketMode.Buy && mode == MarketMode.Sell)
        {
            // The cart is cleared before RefreshUI so the list is drawn without cart deductions.
            shoppingCart.Clear();
            RefreshCartUI();
        }

        // 只有在之前是 Sell 模式，且要切到 Buy 时清空卖出车
        if (currentMode == MarketMode.Sell && mode == MarketMode.Buy && sellCartManager != null)
        {
            sellCartManager.ClearCart();
        }

        currentMode = mode;
        // Rebuilds the list for the new mode before button visibility and states are set below.
        RefreshUI();

        UpdateModeButtonsUI();

        // The buy-only buttons are hidden, not just disabled, outside Buy mode.
        var isBuy = currentMode == MarketMode.Buy;
        //---------------------------- 按钮 显示与否----------------------------
        if (haggleButton != null) haggleButton.gameObject.SetActive(isBuy);
        if (buyAllButton != null) buyAllButton.gameObject.SetActive(isBuy);
        if (cancelCartButton != null) cancelCartButton.gameObject.SetActive(isBuy);
        if (addAllToCartButton != null) addAllToCartButton.gameObject.SetActive(isBuy);

        // ----------------------按钮 切换交互------------------------------------
        // 确保 SellCartManager 与当前模式同步
        if (sellCartManager != null)
        {
            bool isSellMode = currentMode == MarketMode.Sell;
            // Keeps the sell cart panel's active state in step with the screen mode.
            sellCartManager.SetSellModeActive(isSellMode);
        }
        // The expansion button appears only in Buy mode when the player has the ExpandProcurement
        // skill.
        bool hasExpand = GameManager.Instance.HasSkill("ExpandProcurement");
        if (expandProcurementButton != null)
        {
            expandProcurementButton.gameObject.SetActive(isBuy && hasExpand);
        }
        bool hasPromotion = GameManager.Instance.HasSkill("TrendPromotion");
        if (promotionButton != null)
        {
            // The promotion button needs Sell mode, the TrendPromotion skill and some cargo.
            promotionButton.gameObject.SetActive(currentMode == MarketMode.Sell && hasPromotion && GameManager.Instance.HasAnyCargo());
        }

        // ----------------------按钮 是否禁用------------------------------------
        // 卖出/买入
        if (currentMode == MarketMode.Buy)
        {
            // Buy mode refreshes the cart-related buttons, while Sell mode hands the same job to
            // SellCartManager.Instance.
            UpdateBuyAllButtonState();
            UpdateExpandButtonText();
            UpdateHaggleButtonText();
            UpdateShoppingCartClearButtonState();
        }
        else
        {
            SellCartManager.Instance.UpdateSellCartClearButtonState();
            SellCartManager.Instance.UpdateAddAllToCartButtonState();
            SellCartManager.Instance.UpdateConfirmSellButtonState();
        }
        // Blanks the cart totals again, including any that RefreshCartUI wrote when the cart was
        // cleared above.
        InitializeUITextDefaults();

    }

    private void UpdateModeButtonsUI()
    {
        // The button for the active mode is disabled, so only a real switch can be clicked.
        buyModeButton.interactable = currentMode != MarketMode.Buy;
        sellModeButton.interactable = currentMode != MarketMode.Sell;
    }

    /// <summary>
    /// Updates a single sell entry when the sell cart changes, instead of rebuilding the list. A
    /// null item means the whole list is redrawn. Entries not in itemEntries are left alone.
    /// </summary>
    private void OnSellCartChangedHandler(TradeItemData item)
    {
        // Events raised while in Buy mode are ignored, since the list then shows market stock
        // rather than cargo.
        if (currentMode != MarketMode.Sell) return;

        if (item == null)
        {
            RefreshUI();  // 卖出车为空时，直接刷新全部物品
            return;
        }

        if (itemEntries.TryGetValue(item.itemKey, out var entry))
        {
            int cargo = GameManager.Instance.GetCargoCount(item.itemKey);
            int inCart = 0;
            var sm = SellCartManager.Instance;
            if (sm != null)
            {
                var cartEntry = sm.GetSellCartItem(item);
                if (cartEntry != null) inCart = cartEntry.quantity;
            }
            // Shows cargo not already placed in the sell cart, floored at 0. Example: 10 owned
            // with 4 in the cart shows 6.
            int avail = Mathf.Max(0, cargo - inCart);

            // The prefab is expected to have a child named Supply. Without it, the label is
            // skipped but the button is still updated.
            var txtSup = entry.transform.Find("Supply")?.GetComponent<TMP_Text>();
            if (txtSup != null)
            {
                string label = LocalizationSettings.StringDatabase.GetLocalizedString("UITexts", "Owned");
                txtSup.text = $"{label} {avail}";
            }

            var entryButton = entry.GetComponent<Button>();
            // An entry with nothing left to sell is dimmed to half alpha and made unclickable.
            entryButton.interactable = avail > 0;

            var cg = entry.GetComponent<CanvasGroup>();
            cg.alpha = (avail > 0) ? 1f : 0.5f;
        }
    }


    /// <summary>
    /// Needs only a non-empty cart. Money and hold space are checked again when OnBuyAll runs.
    /// </summary>
    private void UpdateBuyAllButtonState()
    {
        if (buyAllButton == null) return;

        // 检查玩家有没有东西在购物车里
        bool canBuy = shoppingCart.Count > 0;

        buyAllButton.interactable = canBuy;
    }



    /// <summary>
    /// Fills the localized Haggle format's {0} with haggleRemaining.
    /// </summary>
    private void UpdateHaggleButtonText()
    {
        if (haggleButton == null) return;
        var text = haggleButton.GetComponentInChildren<TMP_Text>();
        if (text != null)
        {
            // 1) 先拿本地化后的格式串，比如 "讨价  (剩余 {0})"
            string format = LocalizationSettings.StringDatabase.GetLocalizedString(
                tableName: "UITexts",
                entryKey: "Haggle"
            );

            // 2) 代入数值
            text.text = string.Format(format, haggleRemaining);
        }
        // Haggling is allowed only in Buy mode with attempts left and something in the cart to
        // discount.
        haggleButton.interactable = (haggleRemaining > 0 && currentMode == MarketMode.Buy && shoppingCart.Count > 0);
    }

    /// <summary>
    /// Opens the category picker for the once-per-port sell-price promotion.
    /// </summary>
    private void OnPromotionButtonClicked()
    {
        // 1) 如果本港口已经使用过，就直接返回
        if (GameManager.Instance.HasUsedTrendPromotionThisPort())
        {
            Debug.Log("[Promotion] Already used in this port!");
            return;
        }

        // 2) 收集玩家当前货舱里出现过的所有 TradeItemCategory
        var ownedCats = GameManager.Instance.GetOwnedCategories();
        // Categories come from the player's cargo; with none, the player gets a localized message
        // instead of the dialog.
        if (ownedCats == null || ownedCats.Count == 0)
        {
            Debug.Log("[Promotion] No cargo to promote");
            DialogueManager.Instance.ShowSystemMessage(
              LocalizationSettings.StringDatabase.GetLocalizedString("Market", "NoCargoToPromote")
            );
            return;
        }

        // 3) 找一个 Canvas 作为弹窗的父物体
        var canvas = GameObject.FindObjectOfType<Canvas>();
        if (canvas == null)
        {
            Debug.LogError("No Canvas found in scene!");
            return;
        }

        // 4) 实例化 PromotionDialog 预制体
        //    promotionDialogPrefab 是 MarketSceneManager 里挂好的字段
        GameObject dlgObj = Instantiate(promotionDialogPrefab, canvas.transform, false);
        // Resets position and scale so the dialog sits centred at its prefab size.
        dlgObj.transform.localPosition = Vector3.zero;
        dlgObj.transform.localScale = Vector3.one;

        // 5) 获取 PromotionDialog 组件并 Init
        var dialog = dlgObj.GetComponent<PromotionDialog>();
        // The dialog calls back with the chosen category, which is then applied below.
        if (dialog != null)
        {
            // onConfirm 回调：调用 ApplyTrendPromotion(selectedCategory)
            dialog.Init(ownedCats, (TradeItemCategory selectedCategory) =>
            {
                ApplyTrendPromotion(selectedCategory);
            });
        }
        else
        {
            Debug.LogError("[Promotion] PromotionDialog component missing on prefab!");
        }
    }

    // 把选中的类别应用为本港口的推广
    private void ApplyTrendPromotion(TradeItemCategory category)
    {
        // Passes a fixed 15 percent boost to GameManager. A false result means the category was
        // already promoted, and nothing else happens.
        int boostPercent = 15; // 基础推广幅度

        bool ok = GameManager.Instance.ApplyLocalTrendPromotion(category, boostPercent);
        if (!ok)
        {
            DialogueManager.Instance.ShowSystemMessage($"类别 {category} 已经使用过推广技能，无法再次使用！");
            return;
        }

        // 播放音效
        var successClip = Resources.Load<AudioClip>("Sounds/shine-193240");
        // The sound is optional; a failed load skips it silently.
        if (successClip != null) AudioManager.Instance.PlaySFX(successClip);

        DialogueManager.Instance.ShowSystemMessage(
            $"已推广 {category} 类商品，本港口出售价提升 {boostPercent}%！"
        );

        // 刷新一次 UI，让市场面板上显示新的 trendText
        RefreshUI();
    }



    /// <summary>
    /// Shows the remaining expansion uses as "label (n)". It is public, so code outside this class
    /// can refresh the label after changing the count.
    /// </summary>
    public void UpdateExpandButtonText()
    {
        if (expandProcurementButton == null) return;

        int remaining = GameManager.Instance.GetExpandRemaining();
        var text = expandProcurementButton.GetComponentInChildren<TMP_Text>();
        if (text != null)
        {
            string label = LocalizationSettings.StringDatabase.GetLocalizedString(
                tableName: "UITexts",
                entryKey: "ExpandProcurementButton"
            );
            text.text = $"{label} ({remaining})";
        }

        // Only allow click when in Buy mode and remaining > 0
        expandProcurementButton.interactable = remaining > 0 && currentMode == MarketMode.Buy;
    }
    /// <summary>
    /// Adds stock to every item in the current market once per use. The skill level scales each
    /// category's base amount by 1 + (level - 1) * 0.15. Example: at level 3 the multiplier is 1.3,
    /// so a Food base of 4 gives CeilToInt(5.2) = 6 more units.
    /// </summary>
    private void OnExpandProcurement()
    {
        if (GameManager.Instance.GetExpandRemaining() <= 0)
            return;

        int level = GameManager.Instance.GetSkillLevel("ExpandProcurement");

        // 每级 +15%
        float multiplier = 1f + (level - 1) * 0.15f;

        foreach (var mi in currentMarket.marketItems)
        {
            float baseExpand = GetBaseExpandAmount(mi.item); // 每种 item 的 baseAmount
            int finalExpand = Mathf.CeilToInt(baseExpand * multiplier);
            // Every item gains at least one unit, even with a fractional base or a small
            // multiplier.
            if (finalExpand < 1) finalExpand = 1;

            mi.supply += finalExpand;
            // Each new supply value is passed to GameManager as it changes, keyed by item key.
            GameManager.Instance.UpdateItemInventory(mi.item.itemKey, mi.supply);
        }

        // The use is spent only after stock has been added, then the label and list are redrawn.
        GameManager.Instance.UseExpandRemaining();
        UpdateExpandButtonText();
        RefreshUI();




        // 音效
        var successClip = Resources.Load<AudioClip>("Sounds/shine-193240");
        if (successClip != null) AudioManager.Instance.PlaySFX(successClip);

        DialogueManager.Instance.ShowSystemMessage("市场商品的库存量增加了！");
    }

    // 配表：等级 → 次数
    public static int GetExpandUsesByLevel(int level)
    {
        // Maps a skill level to expansion uses: 1 to 3 gives 1, 4 to 6 gives 2, 7 to 9 gives 3,
        // and 10 or more gives 4. Levels below 1 also give 1.
        if (level >= 10) return 4;
        if (level >= 7) return 3;
        if (level >= 4) return 2;
        return 1; // level 1–3
    }

    // 拓品基础库存量生成方式
    private float GetBaseExpandAmount(TradeItemData item)
    {
        // The int overload of Random.Range excludes its upper bound, so Food gives 3 to 5 and
        // Fiber 4 to 6. The fractional bases 0.2, 0.3 and 0.1 round up to 1 at level 1.
        switch (item.category)
        {
            case TradeItemCategory.Food:
                return UnityEngine.Random.Range(3, 6);
            case TradeItemCategory.Delicacy:
                return UnityEngine.Random.Range(1, 4);
            case TradeItemCategory.Luxury:
                return 1;
            case TradeItemCategory.Material:
                return UnityEngine.Random.Range(2, 6);
            case TradeItemCategory.Misc:
                return UnityEngine.Random.Range(2, 4);
            case TradeItemCategory.Mineral:
                return UnityEngine.Random.Range(1, 5);
            case TradeItemCategory.Industrial:
                return UnityEngine.Random.Range(1, 4);
            case TradeItemCategory.PreciousMetal:
                return 0.2f;
            case TradeItemCategory.Alcohol:
                return UnityEngine.Random.Range(2, 5);
            case TradeItemCategory.Art:
                return 0.3f;
            case TradeItemCategory.Firearm:
                return UnityEngine.Random.Range(1, 4);
            case TradeItemCategory.Weapon:
                return UnityEngine.Random.Range(1, 4);
            case TradeItemCategory.Livestock:
                return UnityEngine.Random.Range(2, 4);
            case TradeItemCategory.Textile:
                return UnityEngine.Random.Range(3, 6);
            case TradeItemCategory.Fiber:
                return UnityEngine.Random.Range(4, 7);
            case TradeItemCategory.Spice:
                return UnityEngine.Random.Range(2, 4);
            case TradeItemCategory.Herb:
                return UnityEngine.Random.Range(1, 3);
            case TradeItemCategory.Medicine:
                return UnityEngine.Random.Range(1, 3);
            case TradeItemCategory.Gemstone:
                return 0.1f;
            default:
                return 1;
        }
    }


    // 工具方法：读取 购物车里 这个物品已有数量
    private int GetCartQuantityForItem(TradeItemData item)
    {
        // Matches by item reference and returns 0 when the item has no cart line.
        var e = shoppingCart.Find(c => c.item == item);
        return (e != null) ? e.quantity : 0;
    }

    public PortMarketData GetCurrentMarket()
    {
        // Returns the working copy, including any stock changes made this visit.
        return currentMarket;
    }
    private int CalculateCurrentCargoLoad()
    {
        // Sums quantities across every cargo entry. currentCargoLoad calls this again on each
        // read, so it always reflects the latest cargo.
        int total = 0;
        foreach (var kvp in GameManager.Instance.cargo)
        {
            total += kvp.Value.quantity;
        }
        return total;
    }

    // 用于计算购物车中物品的总数
    private int GetCartTotalQuantity()
    {
        // Counts units across all cart lines, used with currentCargoLoad to find the remaining
        // hold space.
        int total = 0;
        foreach (var cartItem in shoppingCart)
        {
            total += cartItem.quantity;
        }
        return total;
    }

    private int GetCartTotalPrice()
    {
        int total = 0;
        foreach (var ci in shoppingCart)
        {
            // Uses each line's own unitPrice, so haggled discounts lower the money committed to
            // the cart.
            total += ci.unitPrice * ci.quantity;
        }
        return total;
    }

    public void RefreshCargoUI()
    {
        // Counts owned cargo only; the cart's units appear in cartCargoText instead.
        int current = CalculateCurrentCargoLoad();
        cargoText.text = string.Format(
       LocalizationSettings.StringDatabase.GetLocalizedString("UITexts", "CargoValue"),
       current,
       MaxCargoCapacity
   );
    }

    /// <summary>
    /// Rebuilds the whole item list for the current mode and refreshes the money, cargo and trend
    /// texts. Buy mode lists the market's items by baseCost, highest first, showing supply left
    /// after the cart. Sell mode lists held cargo by one-unit sell price, highest first. Cargo keys
    /// with no TradeItemData under the goods path are skipped.
    /// </summary>
    public void RefreshUI()
    {
        var gm = GameManager.Instance;
        moneyText.text = string.Format(
       LocalizationSettings.StringDatabase.GetLocalizedString("UITexts", "MoneyValue"),
       gm.money
   );


        RefreshCargoUI();

        if (trendText != null && currentMarket != null)
        {
            string label = LocalizationSettings.StringDatabase.GetLocalizedString("UITexts", "Trend");
            int val = currentMarket.marketTrend;
            trendText.text = $"{label} {val}%";

            // Below 100 is green, exactly 100 is yellow, and above 100 is red.
            if (val < 100)      trendText.color = new Color(0.2f, 0.8f, 0.2f); // 绿
            else if (val == 100) trendText.color = new Color(1f, 0.9f, 0.2f);   // 黄
            else                 trendText.color = new Color(0.9f, 0.2f, 0.2f); // 红
        }

        // Old entries are destroyed and the key map cleared, so itemEntries only refers to the
        // entries created below.
        foreach (Transform child in itemListParent) Destroy(child.gameObject);
        itemEntries.Clear();

        if (currentMode == MarketMode.Buy)
        {
            foreach (var mi in currentMarket.marketItems
                             .OrderByDescending(m => m.item.baseCost))
            {
                int inCart = GetCartQuantityForItem(mi.item);
                // Example: supply 10 with 3 already in the cart shows 7. The floor at 0 covers a
                // cart that holds more than the current supply.
                int available = Mathf.Max(0, mi.supply - inCart);  // 减去购物车中的数量
                CreateItemEntry(mi.item, available, mi.item.baseCost, false);
            }

            // 一定要确保更新按钮状态
            UpdateBuyAllButtonState();
        }

        else if (currentMode == MarketMode.Sell)
        {
            // 获取玩家当前所有货物
            // 缓存卖出价格，避免重复计算和排序

            cachedSellPrices.Clear();

            // 先缓存所有物品的卖出价格
            var sellItems = new List<TradeItemData>();
            foreach (var kvp in gm.cargo)
            {
                string key = kvp.Key;
                TradeItemData data = Resources.Load<TradeItemData>("Data/Goods/" + key);
                if (data != null)
                {
                    // Prices a single unit at this market and sea region, rounds it to an int, and
                    // caches it for sorting and for the sell dialogs.
                    int singlePrice = Mathf.RoundToInt(GameManager.Instance.CalculateSellPrice(data, 1, currentMarket, currentMarket.seaRegion));
                    cachedSellPrices[data] = singlePrice;
                    sellItems.Add(data);
                }
            }

            // 根据缓存的价格排序（降序）
            sellItems.Sort((a, b) => cachedSellPrices[b].CompareTo(cachedSellPrices[a]));

            // 按排序后的顺序创建条目
            foreach (var data in sellItems)
            {
                // Shows the full cargo count; OnSellCartChangedHandler later replaces it with the
                // count not yet in the sell cart.
                int amount = gm.GetCargoCount(data.itemKey);
                int singlePrice = cachedSellPrices[data];
                CreateItemEntry(data, amount, singlePrice, true);
            }

            // The promotion stays clickable until it has been used at this port.
            if (promotionButton != null)
                promotionButton.interactable = !GameManager.Instance.HasUsedTrendPromotionThisPort();

        }

        // Disables the add-all button outside Buy mode and recomputes it inside Buy mode.
        UpdateAddAllToCartButtonState();

    }

    /// <summary>
    /// Builds one list entry from the prefab. It expects children named Name, Price, Supply and
    /// Icon, and it records the entry in itemEntries under the item key. Entries outside the
    /// whitelist are dimmed to 0.45 alpha, stop blocking raycasts and return before any listener is
    /// attached. Sell entries open the sell dialog and an add-to-sell-cart dialog. Buy entries open
    /// OnItemClicked for the matching market item.
    /// </summary>
    private void CreateItemEntry(TradeItemData item, int quantity, int price, bool isSell)
    {
        // 1. 实例化
        var entryGO = Instantiate(itemEntryPrefab, itemListParent);
        var nameText = entryGO.transform.Find("Name")
                                   .GetComponent<TMP_Text>();
        nameText.text = item.itemName.GetLocalizedString();

        var priceText = entryGO.transform.Find("Price")
                                   .GetComponent<TMP_Text>();

        // define two labels up front
        string label_Price = LocalizationSettings.StringDatabase
            .GetLocalizedString("UITexts", "Price");
        string label_Supply = isSell ?
        LocalizationSettings.StringDatabase.GetLocalizedString("UITexts", "Owned") :   // 卖出模式用 "owned"
        LocalizationSettings.StringDatabase.GetLocalizedString("UITexts", "Supply");       // 买入模式用 "supply"

        priceText.text = $"{label_Price} {price}";
        var supplyText = entryGO.transform.Find("Supply")
                                   .GetComponent<TMP_Text>();
        supplyText.text = $"{label_Supply} {quantity}";
        var icon = entryGO.transform.Find("Icon").GetComponent<Image>();
        // Clears the icon sprite when the item has none.
        icon.sprite = item.icon != null ? item.icon : null;


        var btn = entryGO.GetComponent<Button>();
        // A later entry with the same key replaces the earlier one in the map.
        itemEntries[item.itemKey] = entryGO;


        // With the restriction off, every entry is allowed.
        bool isAllowed = !itemRestrictionEnabled || allowedItemKeys.Contains(item.itemKey);
        var grp = entryGO.GetComponent<CanvasGroup>();
        // Adds a CanvasGroup when the prefab has none, since the dimming here and later code read
        // it.
        if (grp == null) grp = entryGO.AddComponent<CanvasGroup>();
        grp.alpha = isAllowed ? 1f : 0.45f;
        grp.blocksRaycasts = isAllowed;
        if (!isAllowed)
        {
            if (btn != null) btn.interactable = false;
            return;
        }

        // 3. 如果是卖出模式，绑定点击事件
        if (isSell)
        {
            // 卖出弹窗
            if (btn != null)
                btn.onClick.AddListener(() => OnSellItemClicked(item));

            // “加入卖出车”按钮
            var cartBtn = entryGO.transform.Find("AddToSellCartButton")?.GetComponent<Button>();
            if (cartBtn != null)
            {
                // The price shown when the entry was drawn is the price the sell cart receives.
                int capturedPrice = price;
                // Clears runtime listeners on the child button before binding this one.
                cartBtn.onClick.RemoveAllListeners();
                cartBtn.onClick.AddListener(() =>
                {
                    // The cargo count is read when clicked, so it reflects sales made since the
                    // list was drawn.
                    int maxAmount = GameManager.Instance.GetCargoCount(item.itemKey);
                    ShowTradeDialog(
                        item,
                        currentValue: 0,
                        maxValue: maxAmount,
                        mode: TradeMode.Sell,
                        onConfirm: amount =>
                        {
                            if (SellCartManager.Instance != null)
                                SellCartManager.Instance.AddToSellCart(item, amount, capturedPrice);
                            else
                                Debug.LogWarning("SellCartManager.Instance 为 null，无法加入卖出车。");
                        },
                        unitPrice: capturedPrice
                    );
                });
                cartBtn.interactable = isAllowed;
            }
        }
        else
        {
            // 3. 买入模式：按钮打开 TradeDialog
            btn.onClick.AddListener(() =>
            {
                // ① 在 currentMarket.marketItems 里找到对应的 MarketItem
                PortMarketData.MarketItem mi = Array.Find(
                    currentMarket.marketItems,
                    x => ReferenceEquals(x.item, item)
                );
                // ② 用 mi 调用 OnItemClicked，让 ShowTradeDialog 里能正确计算 maxValue（减去购物车中已有数量）
                if (mi != null)
                {
                    // The market item is found when clicked, so OnItemClicked sees the current
                    // supply and cart contents.
                    OnItemClicked(mi);
                }
            });
        }


    }

    /// <summary>
    /// Reports whether any line is priced below baseCost, which only haggling causes. A haggled
    /// line merged with baseCost units can stay below. For example, 2 at 80 plus 2 at 100 averages
    /// to 90.
    /// </summary>
    private bool HasNegotiatedPrices()
    {
        foreach (var ci in shoppingCart)
        {
            if (ci.unitPrice < ci.item.baseCost)
            {
                return true;
            }
        }
        return false;
    }

    public void OnBuyButtonClicked()
    {
        SetMarketMode(MarketMode.Buy);
    }

    /// <summary>
    /// With haggled prices in the cart, asks before leaving. Yes loads PortScene directly. No
    /// resets every line to baseCost and keeps the cart. Without haggled prices it returns to the
    /// tracked previous scene, or to PortScene when that is empty or BootScene.
    /// </summary>
    public void OnBackButtonClicked()
    {
        if (HasNegotiatedPrices())
        {
            DialogueManager.Instance.ShowSystemChoiceWithCustomButtonText(
                LocalizationSettings.StringDatabase.GetLocalizedString("Market", "LeaveWithoutBuying"),
                LocalizationSettings.StringDatabase.GetLocalizedString("UITexts", "Yes"),
                LocalizationSettings.StringDatabase.GetLocalizedString("UITexts", "No"),
                onYes: () => SceneManager.LoadScene("PortScene"),
                onNo: () =>
                {
                    foreach (var ci in shoppingCart)
                    {
                        // Resetting to baseCost drops the haggle discount, while the spent
                        // attempts stay spent.
                        ci.unitPrice = ci.item.baseCost;
                    }
                    RefreshCartUI();
                }
            );
        }

        else
        {
            string prevScene = SceneTracker.Instance.lastScene;

            if (!string.IsNullOrEmpty(prevScene) && prevScene != "BootScene")
            {
                SceneTracker.Instance.ReturnToLastScene(); // 自动返回上一个场景
            }
            else
            {
                SceneManager.LoadScene("PortScene"); // 默认或 fallback 返回 PortScene
            }
        }


    }

    public void OnSellButtonClicked()
    {
        // Applies the same confirmation as leaving, since switching to Sell empties the buy cart.
        // Yes switches; No only restores base prices.
        if (currentMode == MarketMode.Buy && HasNegotiatedPrices())
        {
            DialogueManager.Instance.ShowSystemChoiceWithCustomButtonText(
                LocalizationSettings.StringDatabase.GetLocalizedString("Market", "LeaveWithoutBuying"),
                LocalizationSettings.StringDatabase.GetLocalizedString("UITexts", "Yes"),
                LocalizationSettings.StringDatabase.GetLocalizedString("UITexts", "No"),
                onYes: () =>
                {
                    SetMarketMode(MarketMode.Sell);
                },
                onNo: () =>
                {
                    foreach (var ci in shoppingCart)
                    {
                        ci.unitPrice = ci.item.baseCost;
                    }
                    RefreshCartUI();
                }
            );
        }
        else
        {
            SetMarketMode(MarketMode.Sell);
        }
    }

    /// <summary>
    /// Public check that returns to Buy mode with a sold-out message once no cargo entry has a
    /// positive quantity. It does nothing outside Sell mode.
    /// </summary>
    public void CheckSellModeEmpty()
    {
        if (currentMode != MarketMode.Sell) return;

        bool hasAnyCargo = false;
        foreach (var kvp in GameManager.Instance.cargo)
        {
            if (kvp.Value.quantity > 0)
            {
                hasAnyCargo = true;
                break;
            }
        }

        if (!hasAnyCargo)
        {
            // 1. 强制切回 Buy 模式
            SetMarketMode(MarketMode.Buy);
            // 2. 查询本地化
            string message = msgSoldOut.GetLocalizedString();
            // 3. 推入剧本对话框
            DialogueManager.Instance.ShowSystemMessage(message);
            return;
        }
    }

    // 点击某个物资条目弹窗输入购买数量
    private void OnItemClicked(PortMarketData.MarketItem mi)
    {
        // The buy dialog's maximum is the smallest of three limits. Example: supply 10 with 2 in
        // the cart gives 8. Capacity 50 with a load of 30 and 5 cart units gives 15. Money 1000
        // with 400 committed at baseCost 70 gives 600 / 70 = 8. The maximum is therefore 8.
        int inCart = GetCartQuantityForItem(mi.item);
        int supplyMax = Mathf.Max(0, mi.supply - inCart);          // 本港可供给量

        int remainingCapacity = MaxCargoCapacity - (currentCargoLoad + GetCartTotalQuantity());      // 船仓余量

        int currentMoney = GameManager.Instance.money - GetCartTotalPrice();
        // New units are budgeted at baseCost, since that is the price they enter the cart at.
        int moneyMax = currentMoney / mi.item.baseCost;  // 玩家预算可购买量

        int trueMax = Mathf.Min(supplyMax, remainingCapacity, moneyMax);

        // 如果最大可购买量小于等于 0，提示原因；否则弹出购买对话框
        if (trueMax <= 0)
        {
            // 比如：钱不够买1件
            if (currentMoney < mi.item.baseCost)
            {
                // Reasons are checked in the order money, hold space, stock, so only the first
                // limit reached is reported.
                DialogueManager.Instance.ShowSystemMessage(
                    LocalizationSettings.StringDatabase.GetLocalizedString("Market", "Buy_NotEnoughMoney")
                );
            }
            // 舱位已满
            else if (remainingCapacity <= 0)
            {
                DialogueManager.Instance.ShowSystemMessage(
                    LocalizationSettings.StringDatabase.GetLocalizedString("Market", "Buy_CargoFull")
                );
            }
            // 港口库存不足
            else if (supplyMax <= 0)
            {
                DialogueManager.Instance.ShowSystemMessage(
                    LocalizationSettings.StringDatabase.GetLocalizedString("Market", "Buy_StockEmpty")
                );
            }
            // 其他未预料的失败情况
            else
            {
                DialogueManager.Instance.ShowSystemMessage(
                    LocalizationSettings.StringDatabase.GetLocalizedString("Market", "Buy_CannotPurchase")
                );
            }

            return;
        }



        // 弹出 TradeDialog 让玩家选择购买数量
        ShowTradeDialog(
             mi.item,
             currentValue: 0,
             maxValue: trueMax,
             mode: TradeMode.Buy,
             onConfirm: (rawAmount) =>
             {
                 // 查找购物车里是否已有该物品
                 var existing = shoppingCart.Find(ci => ci.item == mi.item);
                 if (existing != null)
                 {
                     // Added units cost baseCost, so a haggled line takes the average unit price.
                     existing.AddUnits(rawAmount, mi.item.baseCost);
                 }
                 else
                 {
                     // A new line starts at the item's baseCost.
                     shoppingCart.Add(new CartItem { item = mi.item, quantity = rawAmount, unitPrice = mi.item.baseCost });
                 }


                 // 刷新 UI
                 RefreshCartUI();
                 // The cart is redrawn before the list so the list's available counts include the
                 // new units.
                 RefreshUI();   // 重新渲染市场列表 & 购物车按钮状态
             }
         );
    }

    /// <summary>
    /// 刷新右侧购物车 UI，显示每个条目、总价格和总货物量
    /// </summary>
    private void RefreshCartUI()
    {
        // 1) 清空旧的 UI 条目
        foreach (Transform t in cartListParent)
            Destroy(t.gameObject);

        int totalPrice = 0;    // 累加所有条目的总价
        int totalQty = 0;    // 累加所有条目的总货物量

        // 2) 遍历购物车中的每个条目
        foreach (var ci in shoppingCart)
        {
            // 2.1 实例化一个购物车条目 UI 预制体
            var go = Instantiate(cartItemPrefab, cartListParent);

            // 2.2 设置商品名称
            go.transform.Find("Name")
                .GetComponent<TMP_Text>()
                .text = ci.item.itemName.GetLocalizedString();

            // 2.3 设置购买数量
            go.transform.Find("Quantity")
                .GetComponent<TMP_Text>()
                .text = $"{ci.quantity}";

            // 2.4 设置购买价格（单价 × 数量）
            var priceTxt = go.transform.Find("Price")
                               .GetComponent<TMP_Text>();
            // Shows the line total, unit price times quantity.
            priceTxt.text= $"{ci.unitPrice * ci.quantity}";

            // 隐藏 Profit 显示
            var profitTxt = go.transform.Find("Profit");
            if (profitTxt != null)
            {
                // Cart rows never show profit.
                profitTxt.gameObject.SetActive(false);
            }

            // 2.5 低于原价时标绿
            int baseCostPerUnit = ci.item.baseCost;
            // Lines priced below baseCost after haggling are shown in green.
            if (ci.unitPrice < baseCostPerUnit)
            {
                // 绿色：明显低于原价，促销图标
                priceTxt.color = UIColors.SoftGreen;
            }
            else
            {
                // 白色：原价
                priceTxt.color = Color.white;
            }








            // 2.7 累加到总价和总货物量
            totalPrice += ci.unitPrice * ci.quantity;
            // These totals feed the summary texts below without calling GetCartTotalPrice again.
            totalQty += ci.quantity;

            // 2.8 绑定「移除」按钮：从购物车里删除此条目并刷新 UI
            go.transform.Find("RemoveButton")
              .GetComponent<Button>()
              .onClick.AddListener(() =>
              {
                  // Removes this exact CartItem, captured by the closure, and redraws both panels.
                  shoppingCart.Remove(ci);
                  RefreshCartUI();
                  RefreshUI();
              });

            // 2.9 绑定「编辑」按钮：打开 TradeDialog，让玩家调整这一条目购买数量
            go.transform.Find("EditButton")
              .GetComponent<Button>()
              .onClick.AddListener(() =>
              {
                  // 当前要编辑的条目，supply 从市场拿
                  var marketItem = Array.Find(currentMarket.marketItems, x => x.item == ci.item);
                  // The full market supply is the limit because the line's own units are being
                  // chosen again. If no market item matches, 9999 stands in as no supply limit.
                  int supplyMax = (marketItem != null) ? marketItem.supply : 9999;

                  // 本船余量扣除当前条目数量，再容纳
                  int otherQty = GetCartTotalQuantity() - ci.quantity;
                  // Frees the space this line already takes. Example: capacity 50, load 30, cart
                  // 12 with this line at 5 gives 50 - (30 + 7) = 13.
                  int capRaw = MaxCargoCapacity - (currentCargoLoad + otherQty);

                  // 预算量也基于当前单价计算
                  int moneyRaw = (GameManager.Instance.money
                                   - (GetCartTotalPrice() - ci.unitPrice * ci.quantity))
                                        / ci.unitPrice;

                  // The budget also frees this line's current cost and divides by its own unit
                  // price, so the edited amount keeps the haggled price. Example: money 1000, cart
                  // 600 with this line at 5 x 80 gives (1000 - 200) / 80 = 10.
                  int trueMax = Mathf.Min(supplyMax, capRaw, moneyRaw);

                  ShowTradeDialog(
                      ci.item,
                      currentValue: ci.quantity,
                      maxValue: trueMax,
                      mode: TradeMode.Buy,
                      onConfirm: (newAmount) =>
                      {
                          // Replaces the quantity and keeps unitPrice unchanged.
                          ci.quantity = newAmount;

                          RefreshCartUI();   // 刷新总价、总货量
                          RefreshUI();       // 刷新市场 + 购物车按钮（到此即可正确判断余量）
                      }
                  );
              });
        }

        // 3) 刷新购物车总价文本
        string formatTotalprice = LocalizationSettings.StringDatabase
           .GetLocalizedString("Market", "Cart_TotalPrice");

        // The localized format receives the cart total as {0}.
        cartTotalPriceText.text = string.Format(
           formatTotalprice,
          totalPrice
      );


        // 4) 刷新购物车货物量文本
        string formatCart = LocalizationSettings.StringDatabase
            .GetLocalizedString("Market", "Cart_Cargo");

        // 用它格式化两段数据
        cartCargoText.text = string.Format(
            formatCart,
            currentCargoLoad + totalQty,
            MaxCargoCapacity
        );




        // Turns red once owned cargo plus the cart reaches or passes capacity, so an exact fit
        // also shows red.
        if (currentCargoLoad + totalQty >= MaxCargoCapacity)
        {
            cartCargoText.color = UIColors.SoftRed; // 柔和红
        }

        else
        {
            cartCargoText.color = Color.white;

        }


        // 刷新“全部加入购物车”和“模式切换”按钮状态
        UpdateAddAllToCartButtonState();
        // The haggle button depends on the cart being non-empty, so it is rechecked after every
        // cart change.
        UpdateHaggleButtonText();

        UpdateShoppingCartClearButtonState();


    }

    private void UpdateShoppingCartClearButtonState()
    {
        // The cancel button is clickable only while the cart has lines.
        cancelCartButton.interactable = shoppingCart.Count > 0;
    }

    /// <summary>
    /// Opens the sell dialog for up to the whole held amount and adds the confirmed amount to the
    /// sell cart. A count of 0 opens nothing.
    /// </summary>
    private void OnSellItemClicked(TradeItemData item)
    {

        // 1. 从 GameManager 拿当前货舱里这个物品的数量
        int maxAmount = GameManager.Instance.GetCargoCount(item.itemKey);
        if (maxAmount <= 0) return;   // 没货就别弹窗了

        ShowTradeDialog(
            item,
            currentValue: 0,
            maxValue: maxAmount,
            mode: TradeMode.Sell,
            onConfirm: (amount) =>
            {
                if (amount <= 0) return;    // 如果玩家最终仍然输入0，则什么都不做

                // Uses the cached price when present and otherwise prices one unit again the same
                // way RefreshUI does.
                int singlePrice = cachedSellPrices.ContainsKey(item) ? cachedSellPrices[item] :
                                  Mathf.RoundToInt(GameManager.Instance.CalculateSellPrice(item, 1, currentMarket, currentMarket.seaRegion));
                SellCartManager.Instance.AddToSellCart(item, amount, singlePrice);
            },
            unitPrice: cachedSellPrices[item]
        );
    }

    private string GetHaggleSuccessLine(int index)
    {
        // OnHaggle passes an index of 0 to 2, so keys ending in 0, 1 and 2 are needed in the
        // Market table; the same holds for HaggleFail below.
        string key = $"HaggleSuccess{index}";
        return LocalizationSettings.StringDatabase.GetLocalizedString(
             tableName: "Market",
             entryKey: key
         );
    }

    private string GetHaggleFailLine(int index)
    {
        string key = $"HaggleFail{index}";
        return LocalizationSettings.StringDatabase.GetLocalizedString(
             tableName: "Market",
             entryKey: key
         );
    }

    /// <summary>
    /// One haggle attempt against the whole cart. The success chance is itself drawn between 60 and
    /// 90 percent. Success cuts every line's unit price by 5 to 20 percent and spends one attempt.
    /// Failure sets the remaining attempts to 0. Both outcomes are saved under the current port.
    /// </summary>
    private void OnHaggle()
    {
        // 如果购物车为空，直接不执行讨价逻辑
        if (shoppingCart.Count == 0)
        {
            return;
        }

        // 如果剩余次数为 0，也禁止讨价
        if (haggleRemaining <= 0)
        {
            return;
        }

        // 随机 60%–90% 的讨价成功概率
        float successRate = UnityEngine.Random.Range(0.6f, 0.9f);

        // Random.value is uniform in 0 to 1, so the attempt succeeds with exactly the drawn
        // probability.
        if (UnityEngine.Random.value < successRate)
        {
            // 讨价成功，降价 5%–20%
            float pct    = UnityEngine.Random.Range(0.05f, 0.2f);
            float factor = 1f - pct;
            foreach (var ci in shoppingCart)
            {
                // Rounds to the nearest int and never drops below 1. Example: 100 with a 12
                // percent cut becomes 88, and a second 10 percent cut gives 79. Repeated cuts
                // compound.
                ci.unitPrice = Mathf.Max(1, Mathf.RoundToInt(ci.unitPrice * factor));
            }
            // Saving right away means the reduced count survives leaving and coming back while
            // this port remains the last one visited.
            haggleRemaining = Mathf.Max(0, haggleRemaining - 1);
            GameManager.Instance.SaveHaggleRemaining(
                GameManager.Instance.currentPort, haggleRemaining);

            // 随机选择索引 0,1,2
            int msgIndex = UnityEngine.Random.Range(0, 3);
            // 查询对应的本地化字符串
            string successString = GetHaggleSuccessLine(msgIndex);
            // 推送系统消息
            DialogueManager.Instance.ShowSystemMessage(successString);

            // 额外播放金币音效
            AudioClip haggleSuccessClip = Resources.Load<AudioClip>("Sounds/shine-193240");
            if (haggleSuccessClip != null && AudioManager.Instance != null)
            {
                AudioManager.Instance.PlaySFX(haggleSuccessClip);
            }
            else
            {
                Debug.LogWarning("金币音效未找到或 AudioManager 未初始化！");
            }



            // The cart is redrawn so the green prices and new totals show.
            RefreshCartUI();
            UpdateHaggleButtonText();

        }
        else
        {
            // 讨价失败，立刻耗尽并禁用
            haggleRemaining = 0;
            // Zero is saved so returning to the port cannot restore attempts after a failure.
            GameManager.Instance.SaveHaggleRemaining(
                GameManager.Instance.currentPort, haggleRemaining);

            int msgIndex = UnityEngine.Random.Range(0, 3);
            string failString = GetHaggleFailLine(msgIndex);
            DialogueManager.Instance.ShowSystemMessage(failString);

            // 播放失败音效
            AudioClip haggleFailClip = Resources.Load<AudioClip>("Sounds/fail-234710");
            if (haggleFailClip != null && AudioManager.Instance != null)
            {
                AudioManager.Instance.PlaySFX(haggleFailClip);
            }
            else
            {
                Debug.LogWarning("金币音效未找到或 AudioManager 未初始化！");
            }

            UpdateHaggleButtonText();

            RefreshCartUI();

        }
    }

    /// <summary>
    /// 根据钱和舱位，更新「全部加入购物车」按钮是否可用
    /// </summary>
    private void UpdateAddAllToCartButtonState()
    {
        // Enabled only if the whole remaining supply of every item fits both the budget and the
        // free space. Example: 20 units worth 1500 against 1200 money disables it, even though
        // OnAddAllToCart would add a part.
        if (addAllToCartButton == null) return;
        if (currentMode != MarketMode.Buy)
        {
            addAllToCartButton.interactable = false;
            return;
        }

        // Budget and space subtract what the cart already commits.
        int money = GameManager.Instance.money - GetCartTotalPrice();
        // 剩余舱位
        int remaining = MaxCargoCapacity - (currentCargoLoad + GetCartTotalQuantity());

        int totalPriceAllExtra = 0;   // “全部”需要花费多少钱
        int totalQtyAllExtra = 0;   // “全部”需要多少舱位
        bool anyAvailable = false;   // 市场是否还有可购买物品
        foreach (var mi in currentMarket.marketItems)
        {
            int inCart = GetCartQuantityForItem(mi.item);
            int availableSupply = Mathf.Max(0, mi.supply - inCart);
            if (availableSupply > 0) anyAvailable = true;
            totalQtyAllExtra += availableSupply;
            // Units still on the market are priced at baseCost, as OnAddAllToCart would add them.
            totalPriceAllExtra += availableSupply * mi.item.baseCost;

        }

        // 如果市场里根本没货，也视为不可用
        if (!anyAvailable)
        {
            addAllToCartButton.interactable = false;
            return;
        }

        // With these limits met, OnAddAllToCart can take every remaining unit.
        bool isAvailable = (totalQtyAllExtra > 0 && totalQtyAllExtra <= remaining && totalPriceAllExtra <= money);

        addAllToCartButton.interactable = isAvailable;

    }

    /// <summary>
    /// “全部加入购物车”按钮的点击回调：在钱和舱位允许的范围内，把市场物品尽量全部加入购物车
    /// </summary>
    private void OnAddAllToCart()
    {
        // 1) 读最新的「玩家钱包」和「飞船剩余舱位」
        int playerMoney = GameManager.Instance.money - GetCartTotalPrice();
        // Fills the cart in the order of currentMarket.marketItems, not the displayed order. Each
        // item takes as many units as fit the remaining budget and space, and then both are
        // reduced.
        int remainingCapacity = MaxCargoCapacity - (currentCargoLoad + GetCartTotalQuantity());

        // 2) 逐项把市场 Supply（市场 - 已加购）加入购物车
        foreach (var mi in currentMarket.marketItems)
        {
            int inCart = GetCartQuantityForItem(mi.item);
            int availableSupply = Mathf.Max(0, mi.supply - inCart);

            // Units are counted and charged at baseCost even when an existing line for the item has
            // a lower haggled price; that line then takes the average unit price (rounded down).
            int moneyMax = playerMoney / mi.item.baseCost;

            // Example: 8 available, 20 space and 500 money at baseCost 70 gives min(8, 20, 7) = 7
            // units.
            int toAdd = Mathf.Min(availableSupply, remainingCapacity, moneyMax);
            if (toAdd <= 0)
                continue;

            var cartEntry = shoppingCart.Find(ci => ci.item == mi.item);
            if (cartEntry != null)
            {
                cartEntry.AddUnits(toAdd, mi.item.baseCost);
            }
            else
            {
                shoppingCart.Add(new CartItem
                {
                    item = mi.item,
                    quantity = toAdd,
                    unitPrice = mi.item.baseCost
                });
            }

            // The running budget and space shrink by what was just added, so later items only get
            // what is left.
            playerMoney -= toAdd * mi.item.baseCost;
            remainingCapacity -= toAdd;
        }





        // 3) 刷新右侧购物车和市场按钮区
        RefreshCartUI();
        RefreshUI();
    }


    // 结算购物车中的全部物品
    private void OnBuyAll()
    {
        // 1) 计算总价
        int totalCost = shoppingCart.Sum(ci => ci.unitPrice * ci.quantity);
        // Compares money with the total at the cart's own prices. If money or hold space falls
        // short, it only logs and keeps the cart.
        if (GameManager.Instance.money < totalCost)
        {
            Debug.Log("钱不够");
            return;
        }

        // 2) 检查舱位
        if (currentCargoLoad + GetCartTotalQuantity() > MaxCargoCapacity)
        {
            Debug.Log("船舱不够");
            return;
        }

        // 3) 正式结算
        GameManager.Instance.money -= totalCost;
        // Each line is added to cargo at its own unit price, taken off the working copy's supply,
        // and sent as a BuyItem story event with the item key.
        foreach (var ci in shoppingCart)
        {
            GameManager.Instance.AddCargo(ci.item.itemKey, ci.quantity, ci.unitPrice);
            var mi = Array.Find(currentMarket.marketItems, x => x.item == ci.item);
            // Lowering supply here lets the inventory save below store the reduced stock.
            if (mi != null) mi.supply -= ci.quantity;

            // 购买后触发剧情
            StoryEventManager.Instance.TriggerEvent("BuyItem:" + ci.item.itemKey);
           
        }




        // 4) 保存库存 （SavePortInventory 把市场 mi.supply 写回 GameManager，这样下次回来就是新的兑换剩余量）
        GameManager.Instance.SavePortInventory(
        GameManager.Instance.currentPort,
            currentMarket
        );

        // The coin sound is optional, and a warning is logged if it cannot play.
        AudioClip coinClip = Resources.Load<AudioClip>("Sounds/Coins");
        if (coinClip != null && AudioManager.Instance != null)
        {
            AudioManager.Instance.PlaySFX(coinClip);
        }
        else
        {
            Debug.LogWarning("金币音效未找到或 AudioManager 未初始化！");
        }



        // 5) 清空购物车
        shoppingCart.Clear();

        // 6) 刷新 UI
        RefreshCartUI();
        // The cart is already empty, so both redraws show no deductions.
        RefreshUI();
    }

    private void OnCancelCart()
    {
        // Empties the cart without touching money or stock. Haggled prices are lost with the
        // lines.
        shoppingCart.Clear();
        RefreshCartUI();
        RefreshUI();
    }

    /// <summary>
    /// Applies the whitelist to the existing entries without rebuilding them. Destroyed entries are
    /// skipped by Unity's null check.
    /// </summary>
    private void UpdateItemButtons()
    {
        foreach (var kvp in itemEntries)
        {
            string key = kvp.Key;
            GameObject entryGO = kvp.Value;
            if (entryGO == null) continue;

            var btn = entryGO.GetComponent<Button>();
            var cg = entryGO.GetComponent<CanvasGroup>();
            // Uses the same rule as CreateItemEntry: every entry is allowed while the restriction
            // is off.
            bool shouldEnable = !itemRestrictionEnabled
                                || allowedItemKeys.Contains(key);

            if (btn != null) btn.interactable = shouldEnable;
            if (cg != null)
            {
                cg.alpha = shouldEnable ? 1f : 0.45f;
                cg.blocksRaycasts = shouldEnable;
            }
        }
    }

    /// <summary>设置白名单</summary>
    public void SetItemRestriction(bool enabled, params string[] allowedItems)
    {
        // Replaces the whitelist. Keys are trimmed and blank ones dropped. Enabling with no keys
        // locks every item, and disabling also empties the set.
        itemRestrictionEnabled = enabled;
        allowedItemKeys.Clear();
        if (enabled && allowedItems != null)
        {
            foreach (var t in allowedItems)
            {
                if (!string.IsNullOrWhiteSpace(t))
                    allowedItemKeys.Add(t.Trim());
            }
        }
        // Updates the current entries, then rebuilds the list so new entries follow the same rule.
        UpdateItemButtons();
        RefreshUI();
    }

    /// <summary>全部锁定（只能看，不能买）</summary>
    public void LockAllItems() => SetItemRestriction(true);

    /// <summary>解除所有限制</summary>
    public void UnlockAllItems() => SetItemRestriction(false);

    /// <summary>只允许指定物品可买</summary>
    public void AllowOnlyItems(params string[] items) => SetItemRestriction(true, items);

    /// <summary>追加某个物品进白名单</summary>
    public void AllowItem(string itemKey)
    {
        // Also turns the restriction on, so when it was off before, only this key becomes allowed.
        // Example: unrestricted, then AllowItem with one key leaves just that item clickable.
        itemRestrictionEnabled = true;
        allowedItemKeys.Add(itemKey);
        UpdateItemButtons();
    }

    /// <summary>从白名单中去掉某个物品</summary>
    public void DisallowItem(string itemKey)
    {
        // Leaves the restriction flag as it is, so with the restriction off this has no visible
        // effect.
        allowedItemKeys.Remove(itemKey);
        UpdateItemButtons();
    }


    private string GetLocalizedMode(TradeMode mode)
    {
        // Picks the localized Trade_Buy or Trade_Sell title prefix.
        string key = mode == TradeMode.Buy ? "Trade_Buy" : "Trade_Sell";
        var localized = new LocalizedString("UITexts", key);
        return localized.GetLocalizedString();
    }


    /// <summary>
    /// 弹出交易数量选择弹窗（购买 / 出售）
    /// </summary>
    /// <param name="item">目标物品</param>
    /// <param name="currentValue">当前已加购数量</param>
    /// <param name="maxValue">最大允许数量</param>
    /// <param name="mode">弹窗模式（买入/卖出）</param>
    /// <param name="onConfirm">玩家点击确认后的回调</param>
    public void ShowTradeDialog(TradeItemData item, int currentValue, int maxValue, TradeMode mode, Action<int> onConfirm, int unitPrice = -1)
    {

        // Only one trade dialog exists at a time; opening another replaces it.
        if (tradeDialogInstance != null)
        {
            Destroy(tradeDialogInstance);
        }

        // The dialog is parented to the first Canvas found.
        var canvas = FindObjectOfType<Canvas>();
        if (canvas == null)
        {
            Debug.LogError("没有找到 Canvas，请在场景中放一个 Canvas！");
            return;
        }

        // The buy and sell prefabs differ, so the lookups below tolerate missing children.
        GameObject prefabToUse = mode == TradeMode.Buy ? buyDialogPrefab : sellDialogPrefab;
        tradeDialogInstance = Instantiate(prefabToUse, canvas.transform, false);
        var rect = tradeDialogInstance.GetComponent<RectTransform>();
        if (rect != null)
        {
            rect.anchoredPosition = Vector2.zero;
            rect.localScale = Vector3.one;
        }

        // Moves the dialog to the last sibling so it draws above the rest of the canvas.
        tradeDialogInstance.transform.SetAsLastSibling();

        // 可通用字段
        var titleText = tradeDialogInstance.transform.Find("Title")?.GetComponent<TMP_Text>();
        var descText = tradeDialogInstance.transform.Find("Desc")?.GetComponent<TMP_Text>();

        var catText = tradeDialogInstance.transform.Find("CategoryText")?.GetComponent<TMP_Text>();
        var input = tradeDialogInstance.transform.Find("QuantityInput")?.GetComponent<TMP_InputField>();
        var hintText = tradeDialogInstance.transform.Find("HintText")?.GetComponent<TMP_Text>();

        // 动作按钮兼容名称
        var allButtons = tradeDialogInstance.GetComponentsInChildren<Button>(true);


        Button actionBtn = null;
        Button sellAllButton = null;
        Button buyAllButton = null;
        Button cancelButton = null;


        // Buttons are matched by GameObject name, including inactive ones. BuyButton and
        // SellButton both serve as the confirm action.
        foreach (var b in allButtons)
        {
            if (b.name == "BuyButton" || b.name == "SellButton")
                actionBtn = b;
            else if (b.name == "BuyAllButton")
                buyAllButton = b;
            else if (b.name == "SellAllButton")
                sellAllButton = b;
            else if (b.name == "CancelButton")
                cancelButton = b;
        }



        // Initialize profit/gain preview references
        TMP_Text gainText = null;
        TMP_Text profitText = null;

        // Only in Sell mode, grab the two preview texts
        if (mode == TradeMode.Sell)
        {
            gainText = tradeDialogInstance.transform
                                          .Find("GainText")
                                          ?.GetComponent<TMP_Text>();
            profitText = tradeDialogInstance.transform
                                          .Find("ProfitText")
                                          ?.GetComponent<TMP_Text>();
            // Hide them initially
            if (gainText != null) gainText.gameObject.SetActive(false);
            if (profitText != null) profitText.gameObject.SetActive(false);
        }


        // ---- 填写文字
        if (titleText != null)
            titleText.text = GetLocalizedMode(mode) + " " + item.itemName.GetLocalizedString();

        if (descText != null)
            descText.text = item.description.GetLocalizedString();

        if (catText != null)
        {
            // The category enum name becomes a Category_ key in the Market table.
            string catKey = $"Category_{item.category}";// 动态构造 Key
            string localizedCat = LocalizationSettings.StringDatabase.GetLocalizedString(
               "Market", catKey);
            Debug.Log($"[TradeDialog] Category Key = {catKey}, Localized = {localizedCat}");

            catText.text = localizedCat;  // 用本地化后的文字来显示

        }

        // ---- 提示数量范围
        if (hintText != null)
        {
            var baseLoc = new LocalizedString("UITexts", "Trade_Range");
            // The hint always starts at 1 and ends at the caller's maximum.
            hintText.text = $"{baseLoc.GetLocalizedString()}: 1 - {maxValue}";
        }

        // ---- 初始化输入框数量
        if (input != null)
        {
            input.text = (currentValue > 0) ? currentValue.ToString() : "";
        }

        // ---- 动作按钮初始状态
        if (actionBtn != null)
        {
            // Confirm starts disabled; the input setup below can switch it on.
            actionBtn.interactable = false;
        }
        // gainText/profitText 可能是 null

        Action<int> updatePreview = null;
        // The preview exists only in Sell mode with a positive unit price, so a caller that leaves
        // the default of -1 gets no preview.
        if (mode == TradeMode.Sell && unitPrice > 0)
        {
            updatePreview = (qty) =>
            {
                int gainTotal = unitPrice * qty;                      // 实得金币
                // Profit is measured against the item's baseCost, not what the player paid.
                // Example: unit price 120, baseCost 100 and quantity 3 give a gain of 360 and a
                // profit of 60.
                int profit = gainTotal - item.baseCost * qty;      // 利润
                                                                   

                // —— 更新 “获得：” 文本 ——
                if (gainText != null)
                {
                    string gainFmt = LocalizationSettings.StringDatabase
                                          .GetLocalizedString("Market", "Trade_Gain");
                    gainText.text = string.Format(gainFmt, gainTotal);
                    gainText.gameObject.SetActive(true);
                    // 恢复白色
                    gainText.color = Color.white;
                }

                // —— 更新 “利润：” 文本 + 亏损时变红 ——
                if (profitText != null)
                {
                    string profFmt = LocalizationSettings.StringDatabase
                                          .GetLocalizedString("Market", "Trade_Profit");
                    profitText.text = string.Format(profFmt, profit);
                    profitText.gameObject.SetActive(true);
                    // 负数时设为红色
                    profitText.color = (profit < 0) ? ColorHelper.ProfitNegativeRed : Color.white;
                }
            };
        }

        if (input != null)
        {
            // The input opens at the current quantity (1 for a new line), capped at maxValue; with
            // maxValue 0 it opens at 0, and the action button is still switched on below even
            // though confirming will be refused.
            int initQty = Mathf.Clamp(Mathf.Max(1, currentValue), 1, maxValue);
            // Example: a new line with maxValue 8 opens at 1, and editing a line of 5 opens at 5.
            input.text = initQty.ToString();

            if (mode == TradeMode.Sell)
            {
                // The listener is attached only after the text is set, so the first preview is run
                // by hand.
                updatePreview?.Invoke(initQty);
            }

            // Clears runtime listeners left on the input before binding this dialog's validator.
            input.onValueChanged.RemoveAllListeners();
            input.onValueChanged.AddListener((s) =>
            {
                // Only whole numbers from 1 to maxValue enable confirm and refresh the preview;
                // anything else disables confirm and hides the preview texts.
                if (int.TryParse(s, out int val) && val > 0 && val <= maxValue)
                {
                    if (actionBtn != null) actionBtn.interactable = true;
                    if (mode == TradeMode.Sell)
                    {
                        updatePreview?.Invoke(val);
                    }
                }
                else
                {
                    if (actionBtn != null) actionBtn.interactable = false;
                    if (mode == TradeMode.Sell)
                    {
                        if (gainText != null) gainText.gameObject.SetActive(false);
                        if (profitText != null) profitText.gameObject.SetActive(false);
                    }
                }
            });

            if (actionBtn != null)
                actionBtn.interactable = true;
        }


        if (buyAllButton != null && mode == TradeMode.Buy)
        {
            buyAllButton.onClick.RemoveAllListeners();
            // The in-dialog buy-all confirms maxValue at once and closes, with no separate confirm
            // step.
            buyAllButton.onClick.AddListener(() =>
            {
                int qty = maxValue;
                if (qty > 0)
                {
                    onConfirm?.Invoke(qty);
                    Destroy(tradeDialogInstance);
                }
            });
        }

        // Allocate the SellAll listener for the sell prefab
        if (sellAllButton != null && mode == TradeMode.Sell)
        {
            sellAllButton.onClick.RemoveAllListeners();
            // The sell-all button only fills the input and preview; the player still has to press
            // confirm.
            sellAllButton.onClick.AddListener(() =>
            {
                int qty = maxValue;
                if (qty > 0 && input != null)
                {
                    input.text = qty.ToString();
                    if (actionBtn != null) actionBtn.interactable = true;
                    updatePreview?.Invoke(qty);
                }
            });

        }


        // ---- 确认按钮事件（可复用动态绑定）
        if (actionBtn != null)
        {
            actionBtn.onClick.RemoveAllListeners();
            actionBtn.onClick.AddListener(() =>
            {
                // Confirm checks the typed amount against the same 1 to maxValue range before
                // calling back and closing.
                if (input != null && int.TryParse(input.text, out int val) && val > 0 && val <= maxValue)
                {
                    onConfirm?.Invoke(val);
                    Destroy(tradeDialogInstance);
                }
                else
                {
                    Debug.Log("数量错误");
                }
            });
        }

        // ---- 取消按钮事件
        if (cancelButton != null)
        {
            cancelButton.onClick.RemoveAllListeners();
            cancelButton.onClick.AddListener(() =>
            {
                // Cancel closes the dialog without calling onConfirm.
                Destroy(tradeDialogInstance);
            });
        }

        // Activated last, after all texts and listeners are set.
        tradeDialogInstance.SetActive(true);
    }



}
