/*
 * Rebuilds the cargo list each time the page is enabled. Old rows are destroyed, then one row is
 * instantiated for each entry in the game manager's cargo dictionary and filled from a
 * TradeItemData asset loaded from Resources by the entry's item key. Entries whose asset fails to
 * load get no row and add nothing to the totals. The footer shows the summed quantity against the
 * fleet's cargo capacity, and the summed cost, through localized format strings.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;

public class CargoPageManager : MonoBehaviour
{
    public Transform contentParent;            // 货物显示的内容区域容器
    public GameObject cargoEntryPrefab;        // 单个货物条目的预制体
    public TMP_Text totalQuantityText;         // 总数量文本
    public TMP_Text totalCostText;             // 总成本文本

    void OnEnable()
    {
        Refresh();
    }

    public void Refresh()
    {
        // 清除已有条目
        foreach (Transform child in contentParent)
        {
            Destroy(child.gameObject);
        }

        int totalQty = 0;
        int totalCost = 0;

        // 遍历所有货物
        foreach (var cargoEntry in GameManager.Instance.cargo.Values)
        {
            // 通过名称加载 TradeItemData 数据资产
            var itemData = Resources.Load<TradeItemData>("Data/Goods/"+cargoEntry.itemKey);
            if (itemData == null) continue;

            // 实例化预制体
            GameObject entry = Instantiate(cargoEntryPrefab, contentParent);

            // 设置显示内容
            entry.transform.Find("Name").GetComponent<TMP_Text>().text = itemData.itemName.GetLocalizedString();
            // N0 adds group separators for the current culture, so 12345 shows as "12,345".
            entry.transform.Find("Quantity").GetComponent<TMP_Text>().text = cargoEntry.quantity.ToString("N0");
            entry.transform.Find("AvgPrice").GetComponent<TMP_Text>().text = cargoEntry.AveragePrice.ToString("F0");
            entry.transform.Find("Total").GetComponent<TMP_Text>().text = (cargoEntry.AveragePrice * cargoEntry.quantity).ToString("F0");

            // 设置图标
            var icon = entry.transform.Find("Icon").GetComponent<UnityEngine.UI.Image>();
            if (itemData.icon != null)
            {
                icon.sprite = itemData.icon;
            }

            // 累加总计
            totalQty += cargoEntry.quantity;
            // Each row's cost is truncated to int before it is added, while the row text rounds it
            // with F0. An average of 12.6 times 3 shows 38 on the row but adds 37 to the total.
            totalCost += (int)(cargoEntry.AveragePrice * cargoEntry.quantity);
        }

        // 船队最大载货数量
        int maxCargo = GameManager.Instance.GetTotalFleetCargoCapacity();
        // The Cargo_TotalQuantity pattern receives the carried quantity as {0} and the fleet
        // capacity as {1}.
        totalQuantityText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UITexts","Cargo_TotalQuantity"),
            totalQty,maxCargo);
        totalCostText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UITexts","Cargo_TotalCost"),
            totalCost);
    }
}
