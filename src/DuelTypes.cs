using UnityEngine;

/// <summary>
/// T does nothing inside the class; it only separates the loot lists by item kind.
/// </summary>
[System.Serializable]
public class LootEntry<T>
{
    public string id;                // Trade item 或 SO_Item 的 ScriptableObject ID
    public int maxQuantity;          // 最大掉落数量
    [Range(0f, 1f)]
    public float probability;        // 掉落概率（0~1）
}

/// <summary>
/// Closed subclasses exist because Unity cannot serialize an open generic type.
/// </summary>
[System.Serializable] public class TradeItemLoot : LootEntry<TradeItemData> { }
[System.Serializable] public class ItemLoot : LootEntry<ItemData> { }
