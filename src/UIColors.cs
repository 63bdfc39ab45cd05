using UnityEngine;

/// <summary>
/// 界面提示用的柔和色。
/// </summary>
public static class UIColors
{
    public static readonly Color SoftGreen = new Color(0.6f, 0.9f, 0.6f); // 柔和绿
    public static readonly Color SoftRed   = new Color(1f, 0.55f, 0.55f); // 柔和红
}
