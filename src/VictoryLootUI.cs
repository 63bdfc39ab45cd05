/*
 * Runs the post-battle loot screen, where the player splits goods between the fleet's hold and a
 * loot pile before committing. Setup copies the GameManager cargo counts and the loot goods into
 * two working dictionaries. Add and Remove clicks from VictoryLootEntry rows, plus Take All and
 * Discard All, only move counts between those copies, and every change rebuilds both lists through
 * RefreshUI. Nothing reaches GameManager until OnConfirm replaces its cargo, resumes the world
 * flow and loads the sea scene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;

using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

public class VictoryLootUI : MonoBehaviour
{
    [Header("UI 元素")]
    public Transform existingCargoContainer; // 已有货物容器 Content
    public Transform lootContainer;          // 战利品容器 Content
    public TextMeshProUGUI capacityText;     // 显示剩余容量
    public Button confirmButton;
    public Button takeAllButton;
    public Button discardAllButton;

    [Header("Prefab 引用")]
    public GameObject lootEntryPrefab; // 带 VictoryLootEntry 脚本的 Prefab

    /// <summary>
    /// Both dictionaries map a goods key to a count. An entry is removed when a move brings it to
    /// zero, so no empty rows appear.
    /// </summary>
    private Dictionary<string, int> tempCargo = new Dictionary<string, int>(); // 已有货物
    private Dictionary<string, int> tempLoot = new Dictionary<string, int>();  // 战利品
    private LootResult lootData;

    /// <summary>
    /// 初始化战利品 UI
    /// </summary>
    public void Setup(LootResult loot)
    {
        lootData = loot;

        // 复制玩家已有货物
        tempCargo = new Dictionary<string, int>();
        // Only each entry's quantity is copied, so changes on this screen leave GameManager's
        // cargo alone until OnConfirm.
        foreach (var entry in GameManager.Instance.cargo)
            tempCargo[entry.Key] = entry.Value.quantity;

        // 复制战利品
        tempLoot = new Dictionary<string, int>();
        foreach (var g in loot.goods)
            tempLoot[g.Key] = g.Value;

        RefreshUI();

        // 按钮事件
        confirmButton.onClick.RemoveAllListeners();
        confirmButton.onClick.AddListener(OnConfirm);

        takeAllButton.onClick.RemoveAllListeners();
        takeAllButton.onClick.AddListener(OnTakeAll);

        discardAllButton.onClick.RemoveAllListeners();
        discardAllButton.onClick.AddListener(OnDiscardAll);
    }

    /// <summary>
    /// 刷新 UI，同时显示已有货物和战利品
    /// </summary>
    private void RefreshUI()
    {
        // Rows are rebuilt from scratch each time because they hold no link to the dictionaries.
        // Destroy takes effect at the end of the frame, so the old rows still exist while the new
        // ones are added.
        ClearContainer(existingCargoContainer);
        ClearContainer(lootContainer);

        int totalCapacity = GameManager.Instance.GetTotalFleetCargoCapacity();
        int totalCargo = GetTotalCargoQuantity(tempCargo);
        // This value goes negative when the held cargo already exceeds capacity, and it is shown
        // as it is.
        int freeSpace = totalCapacity - totalCargo;
        capacityText.text = $"容量：{totalCargo}/{totalCapacity}（剩余 {freeSpace}）";

        // 显示已有货物
        foreach (var kvp in tempCargo)
            CreateCargoEntry(existingCargoContainer, kvp.Key, kvp.Value, false);

        // 显示战利品
        foreach (var kvp in tempLoot)
            CreateCargoEntry(lootContainer, kvp.Key, kvp.Value, true);
    }

    /// <summary>
    /// 创建条目 UI，isLoot = true 显示 Add 按钮，false 显示 Remove 按钮
    /// </summary>
    private void CreateCargoEntry(Transform parent, string key, int qty, bool isLoot)
    {
        GameObject obj = Instantiate(lootEntryPrefab, parent);
        VictoryLootEntry entryUI = obj.GetComponent<VictoryLootEntry>();
        entryUI.Setup(key, qty, isLoot, this);
    }

    /// <summary>
    /// 计算货物总数
    /// </summary>
    private int GetTotalCargoQuantity(Dictionary<string, int> dict)
    {
        int total = 0;
        foreach (var kvp in dict) total += kvp.Value;
        return total;
    }

    /// <summary>
    /// 将战利品加入已有货物（Add 按钮）
    /// </summary>
    public bool TryAddItem(string key, int qty)
    {
        int totalCapacity = GameManager.Instance.GetTotalFleetCargoCapacity();
        int existingTotal = GetTotalCargoQuantity(tempCargo);
        int freeSpace = totalCapacity - existingTotal;
        if (freeSpace <= 0)
        {
            Debug.LogWarning("⚠️ 仓库已满！");
            return false;
        }

        // Only what fits is taken. With capacity 50 and 45 already held, a loot row of 8 gives
        // freeSpace 5, so 5 move into the hold and 3 stay as loot.
        int addQty = Mathf.Min(qty, freeSpace);

        // 减少战利品
        if (tempLoot.ContainsKey(key))
        {
            tempLoot[key] -= addQty;
            if (tempLoot[key] <= 0) tempLoot.Remove(key);
        }

        // 增加已有货物
        if (!tempCargo.ContainsKey(key))
            tempCargo[key] = 0;
        tempCargo[key] += addQty;

        if (addQty < qty)
            Debug.Log($"⚠️ 只能拾取 {addQty}/{qty} 个，仓库已满。");

        RefreshUI();
        return true;
    }

    /// <summary>
    /// 丢弃部分货物（Remove 按钮）
    /// </summary>
    public void RemoveItem(string key, int qty)
    {
        if (!tempCargo.ContainsKey(key)) return;

        // Removal is capped at the held amount. The removed goods return to the loot pile, so they
        // can be taken again before confirming.
        int removeQty = Mathf.Min(qty, tempCargo[key]);
        tempCargo[key] -= removeQty;
        if (tempCargo[key] <= 0) tempCargo.Remove(key);

        // 返回战利品区
        if (!tempLoot.ContainsKey(key))
            tempLoot[key] = 0;
        tempLoot[key] += removeQty;

        RefreshUI();
    }

    /// <summary>
    /// 全部拾取（Take All）
    /// </summary>
    private void OnTakeAll()
    {
        int totalCapacity = GameManager.Instance.GetTotalFleetCargoCapacity();
        int existingTotal = GetTotalCargoQuantity(tempCargo);
        int freeSpace = totalCapacity - existingTotal;
        if (freeSpace <= 0)
        {
            Debug.LogWarning("⚠️ 仓库已满！");
            return;
        }

        foreach (var key in new List<string>(tempLoot.Keys)) // 遍历副本，避免修改原字典报错
        {
            if (!tempLoot.ContainsKey(key)) continue;

            int qty = tempLoot[key];
            // freeSpace is shared across keys, and loot is taken in the dictionary's enumeration
            // order until it runs out. For example, with 10 free and loot A=6, B=7, all 6 A and 4
            // B are taken, leaving B=3.
            int addQty = Mathf.Min(qty, freeSpace);
            freeSpace -= addQty;

            if (addQty > 0)
            {
                if (!tempCargo.ContainsKey(key)) tempCargo[key] = 0;
                tempCargo[key] += addQty;

                // 更新战利品
                tempLoot[key] -= addQty;
                if (tempLoot[key] <= 0) tempLoot.Remove(key);
            }

            if (freeSpace <= 0)
            {
                Debug.LogWarning("⚠️ 仓库已满！");
                break;
            }
        }

        RefreshUI();
    }

    /// <summary>
    /// 全部丢弃（Discard All）
    /// </summary>
    private void OnDiscardAll()
    {
        // Every held item moves into the loot pile, including cargo held before the battle.
        foreach (var kvp in tempCargo)
        {
            if (!tempLoot.ContainsKey(kvp.Key)) tempLoot[kvp.Key] = 0;
            tempLoot[kvp.Key] += kvp.Value;
        }
        tempCargo.Clear();
        RefreshUI();
    }

    /// <summary>
    /// 确认拾取，将货物写入 GameManager 并加载场景
    /// </summary>
    private void OnConfirm()
    {
        // The hold is replaced as a whole by the working copy, so anything still in the loot pile
        // is dropped here.
        GameManager.Instance.cargo.Clear();
        foreach (var kvp in tempCargo)
        {
            GameManager.Instance.cargo[kvp.Key] = new CargoEntry
            {
                itemKey = kvp.Key,
                quantity = kvp.Value
            };
        }

        // 恢复全局阻塞状态
        WorldFlowManager.Instance.ResumeAll();

        SceneManager.LoadScene("SeaScene");
    }

    /// <summary>
    /// 清空容器中的所有子物体
    /// </summary>
    private void ClearContainer(Transform t)
    {
        foreach (Transform child in t)
            Destroy(child.gameObject);
    }
}
