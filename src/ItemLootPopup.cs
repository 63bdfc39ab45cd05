/*
 * One looted item's popup, which removes itself. Setup fills in the icon, name and count, places
 * the popup above screen center and starts a coroutine. That coroutine scales and fades the popup
 * in, holds it, shrinks and fades it out, and then destroys its GameObject. Awake makes sure a
 * CanvasGroup exists, because the fades drive its alpha.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ItemLootPopup : MonoBehaviour
{
    [Header("UI 元素")]
    public Image iconImage;           // 显示道具图标（图片）
    public TextMeshProUGUI qtyText;   // 右下角显示数量（x3 等）
    public TextMeshProUGUI nameText;  // 可选：展示道具名

    [Header("动画配置")]
    public float appearDuration = 0.12f;
    public float stayDuration = 0.9f;
    public float disappearDuration = 0.2f;
    public Vector3 appearScale = new Vector3(1f, 1f, 1f);
    public Vector3 startScale = new Vector3(0.2f, 0.2f, 0.2f);

    private CanvasGroup canvasGroup;

    void Awake()
    {
        canvasGroup = gameObject.GetComponent<CanvasGroup>();
        if (canvasGroup == null) canvasGroup = gameObject.AddComponent<CanvasGroup>();
    }

    /// <summary>
    /// 设置并开始播放完整的弹出动画序列：放大 -> 停留 -> 缩小并消失
    /// 设计为 Manager 在实例化后调用
    /// </summary>
    public void Setup(string key, int qty)
    {
        // 确保 prefab 播放动画的相对中心
        transform.localRotation = Quaternion.identity;
        transform.localScale = Vector3.one;

        // 从 Resources 加载 ItemData（参考 ItemDetailPanel 的用法）
        var itemData = Resources.Load<ItemData>("Data/Items/" + key);
        // If the asset is missing, the raw key is shown as the name and the icon is cleared.
        if (itemData != null)
        {
            if (iconImage != null)
                iconImage.sprite = itemData.icon;

            if (nameText != null)
                nameText.text = itemData.itemName.GetLocalizedString();
        }
        else
        {
            // 未找到 itemData 时保持兼容性：使用 key 作为显示名并清空图标（如果有需要可以改）
            if (iconImage != null)
                iconImage.sprite = null;

            if (nameText != null)
                nameText.text = key;
        }

        // 数量显示：只有数量>1 时显示
        if (qtyText != null)
            qtyText.text = qty > 1 ? qty.ToString() : "";

        // 可选：如果你要求 prefab 起始出现在某个固定屏幕位置（例如角色上方），在这里修正 RectTransform.anchoredPosition
        RectTransform rt = GetComponent<RectTransform>();
        // Anchored position is fixed at (0, 120), so every popup appears at the same spot.
        if (rt != null)
        {
            // 把弹窗放置在屏幕中心上方
            rt.anchoredPosition = new Vector2(0, 120);
        }

        // 播放序列
        StartCoroutine(Co_PlaySequence());
    }

    IEnumerator Co_PlaySequence()
    {
        transform.localScale = startScale;
        // Starting invisible at startScale means the popup is never drawn at full size before the
        // grow-in begins.
        canvasGroup.alpha = 0f;

        // 第一阶段：出现动画
        float t = 0f;
        while (t < appearDuration)
        {
            t += Time.deltaTime;
            // The clamp makes the final frame land exactly on appearScale and alpha 1 even when t
            // overshoots; for example, a duration of 0.12 with t at 0.13 gives p = 1.
            float p = Mathf.Clamp01(t / appearDuration);
            //使用SmoothStep而不是线性 p进行插值
            transform.localScale = Vector3.Lerp(startScale, appearScale, Mathf.SmoothStep(0f, 1f, p));
            canvasGroup.alpha = p;
            yield return null;
        }

        // 停留
        yield return new WaitForSeconds(stayDuration);

        // 第三阶段：缩小并消失
        t = 0f;
        // Shrinks from the scale actually reached; after the clamped appear phase this equals
        // appearScale.
        Vector3 fromScale = transform.localScale;
        while (t < disappearDuration)
        {
            t += Time.deltaTime;
            float p = Mathf.Clamp01(t / disappearDuration);
            transform.localScale = Vector3.Lerp(fromScale, startScale, Mathf.SmoothStep(0f, 1f, p));
            canvasGroup.alpha = 1f - p;
            yield return null;
        }

        // Because the popup destroys itself, the manager never has to clean it up.
        Destroy(gameObject);
    }
}
