/*
 * Converts a positive trade profit into hero trade experience along a curve that grows more slowly
 * than the profit itself.
 */
using UnityEngine;

public static class ExpHelper
{
    // 调整经验曲线参数
    private const float ExpPower = 0.7f;  // 利润幂次 (0<power<1 更平缓)
    private const float ExpScale = 0.1f;  // 经验缩放系数

    public static void AddTradeExpByProfit(int profit)
    {
        if (HeroManager.Instance == null)
        {

            return;
        }

        if (profit <= 0)
        {

            return;
        }

        // 平衡公式：指数缩放 + 系数压缩
        int exp = Mathf.Clamp(
            Mathf.RoundToInt(Mathf.Pow(profit, ExpPower) * ExpScale),
            1, 9999
        );
        // Example: a profit of 10000 gives 10000^0.7 ≈ 631, and multiplied by 0.1 that rounds to
        // 63 exp. Tiny profits still give at least 1, and results are capped at 9999.
        HeroManager.Instance.AddTradeExp(exp);
    }
}
