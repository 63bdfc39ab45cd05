/*
 * Keeps the sell cart for the current market. Each entry holds an item, a quantity capped at the
 * cargo held, and the unit price captured when the item was added. Every change to the list
 * re-sorts it by descending profit, rebuilds the panel through RefreshUI and raises
 * OnSellCartChanged. ConfirmSell sells each entry against current cargo, adds the proceeds to
 * money, grants experience by profit and empties the cart. GameManager.Instance must exist before
 * any of this runs, including Awake.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Localization.Settings;

/// <summary>
/// One cart line: the line total is unitPrice times quantity, and profit subtracts the item's
/// baseCost per unit.
/// </summary>
[Serializable]
public class SellCartItem
{
    public TradeItemData item;
    public int quantity;
    public int unitPrice; // 加入时的即时价格
}

public class SellCartManager : MonoBehaviour
{
    /// <summary>
    /// Set by the most recent Awake; other scripts reach the cart through it.
    /// </summary>
    public static SellCartManager Instance;
    /// <summary>
    /// Holds at most one entry per item asset, because AddToSellCart merges by reference; it is
    /// re-sorted by profit after each change.
    /// </summary>
    private List<SellCartItem> sellCart = new List<SellCartItem>();

    [Header("卖出车面板的元素")]
    public Transform sellCartListParent;       // 卖出车列表的父物体（Content）
    public GameObject sellCartItemPrefab;      // 卖出车条目的预制体（SellCartItemUI预制体）
    public TMP_Text sellCartTotalText;         // 卖出车总价的文本
    public TMP_Text sellCartProfitText;        // 卖出车预估收益的文本
    public TMP_Text sellCartCargoText;         // 卖出车预估货物的文本
    public Button addAllToCartButton;          // 添加全部商品到卖出车按钮
    public Button confirmSellButton;           // 确认交易按钮
    public Button clearCartButton;           // 清除所有条目按钮
    /// <summary>
    /// The argument is the changed item, or null after a sale or a full clear.
    /// </summary>
    public static event Action<TradeItemData> OnSellCartChanged; // 卖出车状态改变时触发

    /// <summary>
    /// Wires the buttons once. The add-all state check reads GameManager.Instance, so that object
    /// must already be set when this runs.
    /// </summary>
    void Awake()
    {
        Instance = this;

        if (confirmSellButton != null)
        {
            confirmSellButton.onClick.AddListener(ConfirmSell);
            UpdateConfirmSellButtonState();
        }

        if (addAllToCartButton != null)
        {
            addAllToCartButton.onClick.AddListener(AddAllToCart);
            UpdateAddAllToCartButtonState();
        }

        if (clearCartButton != null)
        {
            clearCartButton.onClick.AddListener(ClearCart);
        }
    }

/// <summary>
/// Orders entries by total profit, (unitPrice - baseCost) * quantity, highest first. Price 120,
/// cost 100, qty 5 gives 100; price 90, cost 80, qty 20 gives 200, so the second entry sorts first.
/// List.Sort is unstable, so entries with equal profit may swap places.
/// </summary>
private void SortSellCartByProfit()
{
    sellCart.Sort((a, b) =>
    {
        int profitA = (a.unitPrice - a.item.baseCost) * a.quantity;
        int profitB = (b.unitPrice - b.item.baseCost) * b.quantity;
        return profitB.CompareTo(profitA); // 降序
    });
}
    /// <summary>
    /// Puts every held good into the cart at its full cargo quantity. Each cargo key must match an
    /// asset name under Resources/Data/Goods; missing assets and zero quantities are skipped with a
    /// log. Goods already in the cart are topped up only to the held amount, so pressing twice adds
    /// nothing more, though it does refresh their price.
    /// </summary>
    public void AddAllToCart()
    {
        if (GameManager.Instance == null)
        {
            Debug.LogError("GameManager.Instance is null!");
            return;
        }

        if (MarketSceneManager.Instance == null)
        {
            Debug.LogError("MarketSceneManager.Instance is null!");
            return;
        }
        foreach (var kvp in GameManager.Instance.cargo)
        {
            var itemDataKey = kvp.Key;
            var cargoEntry = kvp.Value;

            // 加载对应的 TradeItemData
            TradeItemData itemData = Resources.Load<TradeItemData>($"Data/Goods/{itemDataKey}");
            if (itemData == null)
            {
                Debug.LogWarning($"TradeItemData not found for key: {itemDataKey}");
                continue;
            }

            if (cargoEntry.quantity <= 0)
            {
                Debug.Log($"Skipping {itemDataKey}, quantity <= 0");
                continue;
            }

            // Fetched once per good; if it is null, every good is skipped with an error.
            var market = MarketSceneManager.Instance.GetCurrentMarket();
            if (market == null)
            {
                Debug.LogError("CurrentMarket is null!");
                continue;
            }

            // The price is computed for one unit and rounded with Mathf.RoundToInt, which rounds
            // halves to even (12.5 becomes 12). The cart multiplies by quantity itself.
            int unitPrice = Mathf.RoundToInt(GameManager.Instance.CalculateSellPrice(itemData, 1, market, market.seaRegion));
            AddToSellCart(itemData, cargoEntry.quantity, unitPrice);
        }
    }

    // 核心：按配置的卖出价格 & 当前持有数量检查
    public void AddToSellCart(TradeItemData item, int qty, int unitPrice)
    {
        // Silently ignores null items, non-positive quantities and goods that aren't held. Holding
        // is looked up by itemKey, while the cart match below is by asset reference.
        if (item == null || qty <= 0) return;

        int hold = GameManager.Instance.GetCargoCount(item.itemKey);
        if (hold <= 0) return;

        var existing = sellCart.Find(x => x.item == item);
        if (existing != null)
        {
            // The merged quantity is capped at the holding: 3 in the cart plus 4 added, with 5
            // held, gives 5. The newer price replaces the stored one.
            existing.quantity = Mathf.Min(existing.quantity + qty, hold);
            existing.unitPrice = unitPrice;
        }
        else
        {
            sellCart.Add(new SellCartItem
            {
                item = item,
                quantity = Mathf.Min(qty, hold),
                unitPrice = unitPrice
            });
        }
        // Sort, rebuild and notify run on every add, even when a capped merge left the quantity
        // unchanged.
        SortSellCartByProfit();
        RefreshUI();
        OnSellCartChanged?.Invoke(item);
    }
    public SellCartItem GetSellCartItem(TradeItemData item)
    {
        // Returns null when the item has no entry.
        return sellCart.Find(x => x.item == item);
    }

    public void RemoveFromSellCart(SellCartItem ci)
    {
        if (ci == null) return;
        sellCart.Remove(ci);
        SortSellCartByProfit();
        RefreshUI();
        // The removed entry still carries its item, so listeners learn which good changed.
        OnSellCartChanged?.Invoke(ci.item);
    }

    public void UpdateQuantity(SellCartItem ci, int newQty)
    {
        if (ci == null) return;
        int hold = GameManager.Instance.GetCargoCount(ci.item.itemKey);
        // Clamped to 0..held: with 8 held, 12 becomes 8 and -1 becomes 0, and zero removes the
        // entry. If ci isn't in the cart, its quantity still changes but the removal does nothing.
        ci.quantity = Mathf.Clamp(newQty, 0, hold);
        if (ci.quantity <= 0)
            sellCart.Remove(ci);
        SortSellCartByProfit();

        RefreshUI();
        OnSellCartChanged?.Invoke(ci.item);
    }
    /// <summary>
    /// Clear and confirm are enabled only while the cart has entries; add-all depends on whether
    /// any cargo is held. RefreshUI calls all three at its end.
    /// </summary>
    public void UpdateSellCartClearButtonState()
    {
        clearCartButton.interactable = sellCart.Count > 0;
    }
    public void UpdateAddAllToCartButtonState()
    {
        addAllToCartButton.interactable = GameManager.Instance.HasAnyCargo();
    }
    public void UpdateConfirmSellButtonState()
    {
        confirmSellButton.interactable = sellCart.Count > 0;
    }

    public void RefreshUI()
    {
        // Without a list parent or row prefab, it returns before the totals and button states are
        // updated.
        if (sellCartListParent == null || sellCartItemPrefab == null) return;
        // 清空面板上的当前条目
        foreach (Transform child in sellCartListParent)
            Destroy(child.gameObject);

        int totalSellPrice = 0, totalProfit = 0, totalQty = 0;
        int cargoQty = 0;

        // 遍历卖出车列表
        foreach (var ci in sellCart)
        {
            // Creates one fresh row per entry. Children are looked up by the names Name, Quantity,
            // Price, Profit, RemoveButton and EditButton, and any that are missing are skipped.
            var go = Instantiate(sellCartItemPrefab, sellCartListParent);
            var nameText = go.transform.Find("Name")?.GetComponent<TMP_Text>();
            var qtyText = go.transform.Find("Quantity")?.GetComponent<TMP_Text>();
            var priceText = go.transform.Find("Price")?.GetComponent<TMP_Text>();
            var profitText = go.transform.Find("Profit")?.GetComponent<TMP_Text>();
            if (nameText != null)
                nameText.text = ci.item.itemName.GetLocalizedString();
            if (qtyText != null)
                qtyText.text = ci.quantity.ToString();
            int lineTotal = ci.unitPrice * ci.quantity;

            if (priceText != null)
            {
                priceText.text = lineTotal.ToString();

                // Markup over base cost picks the price color. On cost 100, price 90 is -0.1
                // (red), 150 is 0.5 (white) and 200 is 1.0 (gold). With baseCost 0, a positive
                // price gives infinity (gold) and a price of 0 gives NaN, which fails both tests
                // and stays white.
                float markup = ((float)ci.unitPrice - ci.item.baseCost) / ci.item.baseCost;

                if (markup < 0)
                    priceText.color = ColorHelper.ProfitNegativeRed;
                else if (markup >= 1f)
                    priceText.color = ColorHelper.Gold;
                else
                    priceText.color = Color.white;
            }

            if (profitText != null)
            {
                int profitPerUnit = ci.unitPrice - ci.item.baseCost;
                int itemProfit = profitPerUnit * ci.quantity;

                // Zero shows as +0; negatives already carry their minus sign.
                profitText.text = (itemProfit >= 0 ? "+" : "") + itemProfit.ToString();

                if (itemProfit < 0)
                    profitText.color = ColorHelper.ProfitNegativeRed; // 红色
                else if (itemProfit > 0)
                    profitText.color = ColorHelper.Gold;            // 金色
                else
                    profitText.color = Color.white;                 // 白色
            }
            totalSellPrice += lineTotal;
            totalProfit += (ci.unitPrice - ci.item.baseCost) * ci.quantity;
            totalQty += ci.quantity;
            // Sums the held amount of only the goods in the cart, not of all cargo; this fills the
            // second slot of the cargo text.
            cargoQty = cargoQty + GameManager.Instance.GetCargoCount(ci.item.itemKey);

            var removeButton = go.transform.Find("RemoveButton")?.GetComponent<Button>();
            if (removeButton != null)
            {
                // Captures this entry, so the button removes exactly it.
                removeButton.onClick.AddListener(() => RemoveFromSellCart(ci));
            }
            var editButton = go.transform.Find("EditButton")?.GetComponent<Button>();
            if (editButton != null)
            {
                editButton.onClick.AddListener(() =>
                {
                    // Read at click time, so the dialog's maximum reflects current cargo. The
                    // result still goes through UpdateQuantity, which clamps again.
                    int hold =  GameManager.Instance.GetCargoCount(ci.item.itemKey);
                    // 弹窗让用户修改数量，回调使用 UpdateQuantity
                    MarketSceneManager.Instance.ShowTradeDialog(
                        ci.item,
                        ci.quantity,        // 当前条目的卖出数量
                        hold,             // maxQty 限制不能超过库存
                        MarketSceneManager.TradeMode.Sell,
                        (int newAmount) =>
                        {
                            UpdateQuantity(ci, newAmount);
                        },
                        ci.unitPrice
                    );
                });
            }

        }
        // 显示底部总价等信息
        if (sellCartTotalText != null)
        {
            // Templates come from the Market string table; the total and profit templates take one
            // argument each, the cargo template two.
            string totalTemplate = UnityEngine.Localization.Settings.LocalizationSettings.StringDatabase.GetLocalizedString("Market", "SellCart_Total");
            sellCartTotalText.text = string.Format(totalTemplate, totalSellPrice);
        }
        if (sellCartProfitText != null)
        {
            string profitTemplate = UnityEngine.Localization.Settings.LocalizationSettings.StringDatabase.GetLocalizedString("Market", "SellCart_Profit");
            sellCartProfitText.text = string.Format(profitTemplate, totalProfit);
        }
        if (sellCartCargoText != null)
        {
            string cargoTemplate = UnityEngine.Localization.Settings.LocalizationSettings.StringDatabase.GetLocalizedString("Market", "SellCart_Cargo");
            sellCartCargoText.text = string.Format(cargoTemplate, totalQty, cargoQty);  //totalQty是购物车数量，cargoQty是总共数量
        }

        UpdateConfirmSellButtonState();
        UpdateSellCartClearButtonState();
        UpdateAddAllToCartButtonState();
    }

    public void ConfirmSell()
    {
        // An empty cart does nothing: no money, no experience and no refresh.
        if (sellCart.Count == 0) return;

        int totalValue = 0;
        int totalProfit = 0;
        // 遍历副本，确保修改 sellCart 时不会引起枚举冲突
        foreach (var ci in new List<SellCartItem>(sellCart))
        {
            var available = GameManager.Instance.GetCargoCount(ci.item.itemKey);
            // Sells no more than is held now, so cargo that shrank after adding sells less. Profit
            // uses the price captured at add time and the item's baseCost.
            var count = Mathf.Min(ci.quantity, available);
            if (count > 0)
            {
                int unitPrice = ci.unitPrice;
                int unitCost = ci.item.baseCost;
                int valueForItem = unitPrice * count;
                int profitForItem = (unitPrice - unitCost) * count;
                totalValue += valueForItem;
                totalProfit += profitForItem;

                // 调用 GameManager 的 RemoveCargo 方法移除货物
                GameManager.Instance.RemoveCargo(ci.item.itemKey, count);
                // Loaded and played once per sold entry, so three goods play the coin sound three
                // times; the warning also repeats per entry.
                AudioClip coinSFX = Resources.Load<AudioClip>("Sounds/Coins");
                if (coinSFX != null && AudioManager.Instance != null)
                {
                    AudioManager.Instance.PlaySFX(coinSFX, 1f);
                }
                else
                {
                    Debug.LogWarning("金币音效未找到或 AudioManager 未初始化！");
                }
                if (StoryEventManager.Instance != null)
                {
                    // Fires one story event per sold good, named SellItem: followed by its key.
                    StoryEventManager.Instance.TriggerEvent($"SellItem:{ci.item.itemKey}");
                }
            }
        }

        if (totalValue > 0)
        {
            // Money is added only when the total is positive; the experience call below uses total
            // profit whatever its sign.
            GameManager.Instance.money += totalValue;
        }
        ExpHelper.AddTradeExpByProfit(totalProfit);
        // The whole cart empties, even entries that sold nothing because their cargo ran out.
        sellCart.Clear();
        RefreshUI();
        // Market scene panels refresh only if that manager exists; the cart's own panel was
        // already rebuilt above.
        if (MarketSceneManager.Instance != null)
        {
            MarketSceneManager.Instance.RefreshUI();
            MarketSceneManager.Instance.RefreshCargoUI();
            // 调用空货检测
            MarketSceneManager.Instance.CheckSellModeEmpty();
        }
        // Null tells listeners that every entry changed at once.
        OnSellCartChanged?.Invoke(null);
    }
    /// <summary>
    /// Drops all entries without touching cargo or money.
    /// </summary>
    public void ClearCart()
    {
        sellCart.Clear();
        RefreshUI();
        OnSellCartChanged?.Invoke(null);
    }
    /// <summary>
    /// Shows or hides the profit text and the three action buttons; the list and the total text
    /// stay as they are.
    /// </summary>
    public void SetSellModeActive(bool active)
    {
        Debug.LogWarning($"SetSellModeActive {active}");
        // 确保有对应的 UI 元素在卖出模式下启用
        if (sellCartProfitText != null)
            sellCartProfitText.gameObject.SetActive(active);
        if (addAllToCartButton != null)
            addAllToCartButton.gameObject.SetActive(active);
        if (confirmSellButton != null)
            confirmSellButton.gameObject.SetActive(active);
        if (clearCartButton != null)
            clearCartButton.gameObject.SetActive(active);
    }
}
