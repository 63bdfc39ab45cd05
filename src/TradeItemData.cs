/*
 * Data for trade goods. Each asset holds a logic key, a localized name and description, a
 * category, an icon, a base cost, origin regions, five grade multipliers and per-port price
 * factors, which are read through GetPortMultiplier.
 */
using UnityEngine;
using UnityEngine.Localization;
using System.Collections.Generic;
using System;

[Serializable]
public class PortPriceEntry
{
    public string portKey;
    public float priceFactor = 1.0f;
}

[CreateAssetMenu(fileName = "NewTradeItem", menuName = "Trade/TradeItem")]
public class TradeItemData : ScriptableObject
{
    [Header("唯一 ID（逻辑用，不本地化）")]
    public string itemKey;

    [Header("本地化字段")]
    public LocalizedString itemName;
    public LocalizedString description;
    public TradeItemCategory category;
    [Header("商品图标")]
    public Sprite icon;
    /// <summary>
    /// SellCartManager subtracts this from the sell price to get per-unit profit.
    /// </summary>
    [Header("成本价 (进货价)")]
    public int baseCost;
    [Header("文化圈设置")]
    public bool isCultureSpecific;
    public SeaRegion[] originRegions;        // 原产海域列表
    /// <summary>
    /// Searches portPriceFactors in order using ordinal string equality. If keys repeat, the first
    /// match wins; a port with no entry gets 1.0.
    /// </summary>
    public float GetPortMultiplier(string portKey)
    {
        var entry = portPriceFactors.Find(e => e.portKey == portKey);
        if (entry == null)
            return 1.0f; // 未找到则默认系数为 1.0
        return entry.priceFactor;
    }
    [Header("等级系数 (1~5星)")]
    public float grade1Multiplier = 1.2f;
    public float grade2Multiplier = 1.5f;
    public float grade3Multiplier = 2.0f;
    public float grade4Multiplier = 3.0f;
    public float grade5Multiplier = 5.0f;

    [Header("港口价格系数 (可自定义每个港口的售价)")]
    public List<PortPriceEntry> portPriceFactors = new List<PortPriceEntry>();
}
