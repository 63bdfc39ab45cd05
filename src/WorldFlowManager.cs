/*
 * Moves the in-game calendar on while the ship is sailing. Update adds up frame time, and every
 * secondsPerDay it calls PassDay, which advances the date, eats supply, lowers sanity, refreshes
 * the HUD and the LowSan debuff, and starts a mutiny duel at zero sanity. FreezeAll and ResumeAll
 * stop both this clock and the ship, while LockSanDecay stops only the sanity loss.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// 航海时间流（跨场景常驻）：海上天数、补给、理智衰减与暴乱；战斗与剧情期间冻结，部分剧情锁定理智衰减。
/// </summary>
public class WorldFlowManager : PersistentSingleton<WorldFlowManager>
{
    [Header("时间")]
    public float secondsPerDay = 2f;         // 航行中每过这么多秒为一天

    [Header("补给与理智")]
    public int sailorsPerSupply = 10;        // 每 10 名水手每天吃 1 份补给（向上取整）
    public float sanDecayPerDay = 2f;        // 补给断绝时加倍
    public float lowSanRatio = 0.3f;         // 理智低于上限的 30% 时挂上 LowSan 减益

    private bool frozen;
    private bool sanDecayLocked;
    /// <summary>
    /// Freezing does not reset this, so a partly counted day carries on after ResumeAll.
    /// </summary>
    private float dayTimer;

    /// <summary>
    /// 停船、停时间、停海上事件（SeaEventManager 在船未启用时不计时）。
    /// </summary>
    public void FreezeAll()
    {
        frozen = true;
        if (ShipController.Instance != null) ShipController.Instance.enabled = false;
    }

    public void ResumeAll()
    {
        frozen = false;
        if (ShipController.Instance != null) ShipController.Instance.enabled = true;
    }

    public void LockSanDecay(bool locked) => sanDecayLocked = locked;

    void Update()
    {
        ShipController ship = ShipController.Instance;
        if (frozen || ship == null || !ship.IsSailing) return;

        dayTimer += Time.deltaTime;
        if (dayTimer < secondsPerDay) return;
        // Subtracting keeps the overshoot: with secondsPerDay 2, a timer of 2.5 passes one day and
        // leaves 0.5. At most one day passes per frame.
        dayTimer -= secondsPerDay;
        PassDay(ship);
    }

    private void PassDay(ShipController ship)
    {
        GameManager gm = GameManager.Instance;
        // The stored date is clamped first: year and day at least 1, month 1–12. DateTime then
        // handles rollover, so 31 December becomes 1 January of the next year.
        var date = new System.DateTime(Mathf.Max(gm.year, 1), Mathf.Clamp(gm.month, 1, 12), Mathf.Max(gm.day, 1)).AddDays(1);
        gm.year = date.Year;
        gm.month = date.Month;
        gm.day = date.Day;
        gm.daysAtSea++;

        // Example: 25 sailors at 10 per supply eat 3. With supply 2 the crew is starving, supply
        // drops to 0 and sanity loses 4.
        int eaten = Mathf.CeilToInt((float)gm.currentSailors / sailorsPerSupply);
        bool starving = gm.supply < eaten;
        gm.supply = Mathf.Max(0, gm.supply - eaten);

        // A lock also suppresses the doubled loss from starving.
        if (!sanDecayLocked) gm.AddSan(-sanDecayPerDay * (starving ? 2f : 1f));

        float ratio = gm.sanValue / gm.sanMax;
        if (UI_SailingHUD.Instance != null) UI_SailingHUD.Instance.UpdateSan(ratio);
        // Checked every day, so the debuff follows the ratio as it crosses lowSanRatio in either
        // direction.
        if (ratio < lowSanRatio) ship.AddDebuff("LowSan");
        else ship.RemoveDebuff("LowSan");

        // 理智归零：船员暴乱，进入决斗（DuelManager 结算后清除 mutinyTriggered）
        if (gm.sanValue <= 0f && !gm.mutinyTriggered)
        {
            // Set before loading so that later days cannot start the duel again while sanity stays
            // at zero.
            gm.mutinyTriggered = true;
            SceneManager.LoadScene("DuelScene");
        }
    }
}
