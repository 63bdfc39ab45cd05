/*
 * Shows one goods row on the victory loot screen. It looks up the goods asset by key to get the
 * name and icon, shows the count, and shows only one of its two buttons. A click passes the row's
 * key and full count back to the parent VictoryLootUI. The parent moves the goods and then
 * rebuilds every row, so a row keeps no state beyond a single Setup call.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class VictoryLootEntry : MonoBehaviour
{
    [Header("UI 元素")]
    public Image iconImage;
    public TextMeshProUGUI nameText;
    public TextMeshProUGUI qtyText;
    public Button addButton;
    public Button removeButton;

    private string itemKey;
    private int quantity;
    private bool isLoot;
    private VictoryLootUI parent;

    /// <summary>
    /// 初始化货物条目 UI
    /// </summary>
    /// <param name="key">货物 key</param>
    /// <param name="qty">数量</param>
    /// <param name="loot">true = 战利品；false = 已有货物</param>
    /// <param name="parentUI">父级 UI 控制器</param>
    public void Setup(string key, int qty, bool loot, VictoryLootUI parentUI)
    {
        itemKey = key;
        quantity = qty;
        isLoot = loot;
        parent = parentUI;

        // Load data asset
        var itemData = Resources.Load<TradeItemData>("Data/Goods/" + key);
        // If no asset exists at that Resources path, the raw key is shown instead and the icon is
        // left empty.
        if (itemData != null)
        {
            nameText.text = itemData.itemName.GetLocalizedString();
            iconImage.sprite = itemData.icon;
        }
        else
        {
            nameText.text = key; // 回退
            iconImage.sprite = null;
        }

        qtyText.text = qty.ToString();

        addButton.gameObject.SetActive(isLoot);
        removeButton.gameObject.SetActive(!isLoot);

        // Clearing the listeners first stops a second Setup on the same row from adding a second
        // callback.
        addButton.onClick.RemoveAllListeners();
        removeButton.onClick.RemoveAllListeners();

        if (isLoot)
            addButton.onClick.AddListener(() => parent.TryAddItem(key, quantity));
        else
            removeButton.onClick.AddListener(() => parent.RemoveItem(key, quantity));
    }
}
