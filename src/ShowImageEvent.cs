/*
 * Shows the assigned sprite through ImageHelper, passing only its name, and completes the event
 * when the image closes. If the sprite or ImageHelper is missing, it logs a warning and completes
 * at once, so every path calls Complete.
 */
using UnityEngine;

/// <summary>
/// 展示图片（通过 ImageHelper）
/// </summary>
[CreateAssetMenu(menuName = "SeaEvents/ShowImageEvent")]
public class ShowImageEvent : SeaEvent
{
    [Header("要展示的图片")]
    public Sprite image;

    public override void TriggerEvent(SeaEventManager manager)
    {
        if (image != null)
        {
            // 调用 ImageHelper 的公共方法
            if (ImageHelper.Instance != null)
            {
                ImageHelper.Instance.ShowImage(image.name, () =>
                {
                    Complete(); // 图片关闭后再完成事件
                });
            }
            else
            {
                Debug.LogWarning("❌ ImageHelper.Instance 不存在");
                Complete();
            }
        }
        else
        {
            Debug.LogWarning("⚠️ ShowImageEvent: 没有设置图片");
            Complete(); // 如果没图片，直接完成
        }
    }
}
