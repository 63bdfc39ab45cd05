/*
 * Scene-wide singleton that grants a batch of looted items and then shows them one popup at a
 * time. Co_ShowItems first adds every item to GameManager. It then creates one popup per entry
 * under an overlay canvas, waiting interval between them, waits popupDisplayTime after the last
 * one and finally calls onComplete. Items are granted before any popup appears, so the inventory
 * changes even if popups cannot be shown.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class LootPopupManager : MonoBehaviour
{
    public static LootPopupManager Instance;

    [Header("Prefab: 单个道具弹窗（包含图片 & 右下数量）")]
    public GameObject itemPopupPrefab;

    [Header("弹窗配置")]
    public float interval = 0.6f;
    public float popupDisplayTime = 1.2f;

    void Awake()
    {
        // A duplicate instance destroys its own GameObject and leaves the first one as Instance.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    /// <summary>
    /// 逐个显示道具弹窗 —— 每个弹窗包含道具图片、名称（可选）和右下数量
    /// </summary>
    /// <param name="items">itemKey -> 数量</param>
    public void ShowItemLootSequential(Dictionary<string, int> items, Action onComplete = null)
    {
        // Null or empty input completes at once without starting the coroutine, so onComplete
        // still runs.
        if (items == null || items.Count == 0)
        {
            onComplete?.Invoke();
            return;
        }

        StartCoroutine(Co_ShowItems(items, onComplete));
    }

    IEnumerator Co_ShowItems(Dictionary<string, int> items, Action onComplete)
    {
        // === 先将物品添加到 GameManager（仅由此方法负责）===
        foreach (var kv in items)
        {
            // Items are granted here; callers should not add them to GameManager themselves as
            // well.
            AddItemToGameManager(kv.Key, kv.Value);
        }

        // === 然后逐一生成弹窗 ===
        foreach (var kv in items)
        {
            // A missing prefab still waits interval for each entry, so the sequence keeps its
            // timing and still reaches onComplete.
            if (itemPopupPrefab == null)
            {
                Debug.LogError("LootPopupManager: itemPopupPrefab 未绑定！");
                yield return new WaitForSeconds(interval);
                continue;
            }

            // 实例化
            GameObject go = Instantiate(itemPopupPrefab);

            // 确保挂在 Canvas 下（优先使用已存在的 Canvas）
            Canvas canvas = FindMainCanvas();
            // The canvas is looked up again for each popup. The fallback canvas created after a
            // failed lookup is an overlay canvas, so later lookups find it.
            if (canvas != null)
            {
                // UI 常用做法：保留 localTransform 局部数值（重要）
                go.transform.SetParent(canvas.transform, false);
            }

            // 保证弹窗局部朝向/尺寸不受 prefab 在顶级时的世界变换影响
            go.transform.localRotation = Quaternion.identity;
            // Reset after parenting so the popup's local rotation and scale are identity whatever
            // values the prefab root has.
            go.transform.localScale = Vector3.one;

            // 调用弹窗内部的 Setup（弹窗负责图片、名称、数量显示与动画）
            var popup = go.GetComponent<ItemLootPopup>();
            if (popup != null)
            {
                popup.Setup(kv.Key, kv.Value);
            }
            else
            {
                // 如果没有挂脚本，给个警告（但仍然会实例化）
                Debug.LogWarning("itemPopupPrefab 上未找到 ItemLootPopup 脚本组件！");
            }

            // With the defaults, three items take 3 × 0.6 + 1.2 = 3.0 s before onComplete. Each
            // popup lives about 1.22 s, so neighbouring popups are on screen together.
            yield return new WaitForSeconds(interval);
        }

        // === 等待最后一个弹窗至少显示完一段（给玩家看清） ===
        yield return new WaitForSeconds(popupDisplayTime);

        onComplete?.Invoke();
    }

    /// <summary>
    /// Returns the first screen-space overlay canvas found. If several exist, which one is returned
    /// is not defined. If none exists, it builds an overlay canvas that survives scene loads.
    /// </summary>
    private Canvas FindMainCanvas()
    {
        // 优先找一个 ScreenSpaceOverlay 模式的 Canvas，通常场景里主 UI 会是这种
        var allCanvases = FindObjectsOfType<Canvas>();
        foreach (var c in allCanvases)
        {
            if (c.renderMode == RenderMode.ScreenSpaceOverlay)
                return c;
        }

        // 没有符合条件的主 Canvas —— 自动创建一个 overlay 的简易 canvas（保证弹窗能够显示）
        GameObject cgo = new GameObject("LootPopupCanvas");
        Canvas newCanvas = cgo.AddComponent<Canvas>();
        newCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
        cgo.AddComponent<CanvasScaler>();
        cgo.AddComponent<GraphicRaycaster>();

        DontDestroyOnLoad(cgo);
        return newCanvas;
    }

    /// <summary>
    /// Errors are logged rather than rethrown, so one failing item does not stop the remaining
    /// grants or the popups.
    /// </summary>
    private void AddItemToGameManager(string key, int qty)
    {
        if (GameManager.Instance == null)
        {
            Debug.LogWarning($"[LootPopupManager] GameManager.Instance 为空，无法添加道具 {key} x{qty}");
            return;
        }

        try
        {
            GameManager.Instance.AddItem(key, qty);
        }
        catch (Exception e)
        {
            Debug.LogError($"[LootPopupManager] 调用 GameManager.AddItem 出错：{e.Message}");
        }
    }
}
