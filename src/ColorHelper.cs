/*
 * Shared palette of read-only Unity colors grouped by use: item rarity, trade profit, coin metals,
 * UI feedback, text and backgrounds. Each field is static readonly, so it is built once when the
 * class is first used, and callers share that value but cannot reassign it. Components use Unity's
 * 0–1 range, and the three-argument Color constructor sets alpha to 1.
 */
using UnityEngine;

public static class ColorHelper
{
    // ===== 物品稀有度 =====
    public static readonly Color Common    = new Color(0.9f, 0.9f, 0.9f);
    public static readonly Color Rare      = new Color(0.5f, 0.7f, 1f);
    public static readonly Color Epic      = new Color(0.75f, 0.5f, 1f);
    public static readonly Color Legendary = new Color(1f, 0.75f, 0.3f);

    // ===== 交易利润 =====
    public static readonly Color ProfitPositiveGreen   = new Color(0.8f, 1f, 0.8f);
    /// <summary>
    /// Uses the same RGB as Common and BackgroundLight, so neutral profit text looks exactly like
    /// common-rarity item text.
    /// </summary>
    public static readonly Color ProfitNeutralGrayWhite = new Color(0.9f, 0.9f, 0.9f);
    public static readonly Color ProfitNegativeRed     = new Color(0.9f, 0.35f, 0.35f);

    /// <summary>
    /// Shares its exact RGB with Warning below.
    /// </summary>
    public static readonly Color ProfitPositiveOrange  = new Color(1f, 0.5f, 0.3f);

    // ===== 金银铜 =====
    public static readonly Color Gold   = new Color(1f, 0.84f, 0f);
    public static readonly Color Silver = new Color(0.8f, 0.8f, 0.85f);

    // ===== UI反馈 =====
    public static readonly Color Warning = new Color(1f, 0.5f, 0.3f);  // 亮橙，警告
    public static readonly Color Success = new Color(0.5f, 1f, 0.5f); // 绿色，成功
    public static readonly Color Info    = new Color(0.5f, 0.75f, 1f); // 蓝色，系统提示

    // ===== 文本颜色 =====
    public static readonly Color TextNormal = new Color(0.95f, 0.95f, 0.95f); // 白色
    public static readonly Color TextDim    = new Color(0.7f, 0.7f, 0.7f);    // 灰色

    // ===== 背景/容器 =====
    public static readonly Color BackgroundDark  = new Color(0.1f, 0.1f, 0.1f);
    public static readonly Color BackgroundLight = new Color(0.9f, 0.9f, 0.9f);
}
