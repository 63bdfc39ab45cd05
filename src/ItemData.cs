/*
 * Defines the item asset that is created in the editor, plus a serializable inventory record.
 * ItemData holds fixed per-item settings: localized text, icon, category, stacking and first-click
 * dialogue. ItemEntry stores a key, a quantity and the time the item was acquired.
 */
using UnityEngine;
using System;
using UnityEngine.Localization;

//=============== 分类枚举 ===============
public enum ItemCategory
{
    Consumable,     // 消耗品
    Material,       // 材料 / 杂物
    Key,            // 剧情关键物品
    Misc,            // 其他类
    Other
}


[CreateAssetMenu(fileName = "NewItem", menuName = "Item/ItemData")]
public class ItemData : ScriptableObject
{
    [Header("基本信息")]
    public string itemKey;
    public LocalizedString itemName;
    public LocalizedString description;
    public Sprite icon;
    public bool stackable;
    [Header("剧情相关")]
    public bool isQuestItem;

    [Header("首次点击（首次查看时触发的特殊事件）")]
    [Tooltip("如果为 true，则第一次点击此物品时会触发 firstUseDialogueText 或其他指定动作")]
    public bool triggerFirstUse = false;

    [Tooltip("首次读取要读出的文本")]
    public LocalizedString firstUseDialogueText;

    [Header("分类与堆叠")]
    public ItemCategory category = ItemCategory.Other;
    public int maxStack = 1; // maximum quantity per stacked entry (1 for non-stackable)


    [Tooltip("如果非空，则会用这个角色的头像/名字逐行读出 firstUseDialogueText（可以在文本中用换行分段）")]
    public string firstUseSpeakerId = "";

    [Tooltip("是否在首次对话结束后自动打开 ItemDetailPanel（通常为 true）")]
    public bool openDetailAfterFirstUse = true;
}

[System.Serializable]
public class ItemEntry
{
    public string itemKey;
    public int quantity;
    public long acquiredTime;

    public ItemEntry(string key, int qty = 1)
    {
        itemKey = key;
        quantity = qty;
        // Stored as Unix seconds in UTC, taken at the moment of construction.
        acquiredTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }
}
