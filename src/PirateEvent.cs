/*
 * Holds a pirate encounter's ransom range, fleet list and drop tables. Triggering it defaults the
 * response to Fight and opens PirateEventUI, which may change the response; the fleet composition
 * and rolled loot are built on request.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 海盗遭遇：弹出 PirateEventUI 让玩家逃跑、交赎金或迎战；编制与战利品交给战斗场景。
/// </summary>
public class PirateEvent : SeaEvent
{
    public enum PirateResponse { Run, Negotiate, Fight }

    [System.Serializable]
    public class FleetEntry
    {
        public string shipId;   // ShipData.shipId
        public int count;
    }

    [Header("赎金范围")]
    public int minRansom;
    public int maxRansom;

    [Header("舰队编制")]
    public List<FleetEntry> fleet = new List<FleetEntry>();

    [Header("战利品")]
    public List<TradeItemLoot> tradeItemLoots = new List<TradeItemLoot>();
    public List<ItemLoot> itemLoots = new List<ItemLoot>();

    /// <summary>
    /// 玩家的应对；逃跑成功时由 PirateEventUI 设为 Run，Close 据此完成事件。
    /// </summary>
    [HideInInspector] public PirateResponse response;

    public override void TriggerEvent(SeaEventManager manager)
    {
        // The default is Fight; the UI may change it to Run before Close reads it.
        response = PirateResponse.Fight;
        FindObjectOfType<PirateEventUI>().Show(this);
    }

    /// <summary>
    /// ShipData.shipId → 数量。
    /// </summary>
    public Dictionary<string, int> GetFleetComposition()
    {
        var comp = new Dictionary<string, int>();
        // Entries with the same shipId are summed.
        foreach (var f in fleet) comp[f.shipId] = comp.GetValueOrDefault(f.shipId) + f.count;
        return comp;
    }

    /// <summary>
    /// 每条掉落按 probability 判定，命中则掉 1~maxQuantity 个。
    /// </summary>
    public LootResult GenerateLoot()
    {
        var loot = new LootResult();
        Roll(tradeItemLoots, loot.goods);
        Roll(itemLoots, loot.items);
        return loot;
    }

    /// <summary>
    /// A probability of 1 always hits. The integer Random.Range excludes its upper bound, so adding
    /// 1 makes maxQuantity reachable: a max of 3 yields 1, 2 or 3. Repeated ids add up.
    /// </summary>
    private static void Roll<T>(IEnumerable<LootEntry<T>> entries, Dictionary<string, int> into)
    {
        foreach (var e in entries)
            if (Random.value <= e.probability)
                into[e.id] = into.GetValueOrDefault(e.id) + Random.Range(1, e.maxQuantity + 1);
    }
}
