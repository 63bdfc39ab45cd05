/*
 * Asset describing one port's market: its key, commerce level, region and background, the goods
 * offered (item, grades, price modifier, supply), and an overall trend value defaulting to 100.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "NewPortMarket", menuName = "Trade/PortMarket")]
public class PortMarketData : ScriptableObject
{
    public string portKey; // 港口英文唯一标识
    public int commerceLevel; // 商业等级（1~5）
    public SeaRegion seaRegion; // 海域
    public Sprite background;

    [Serializable]
    public class MarketItem
    {
        public TradeItemData item; // 该商品的完整数据
        public int[] baseGrades;    // 基础等级
        public float priceModifier;
        public int supply; // 供应量
    }


    public MarketItem[] marketItems; // 场景中商品列表
    public int marketTrend = 100; // 市场整体趋势（供大于求/供不应求）
}
