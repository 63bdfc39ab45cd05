/*
 * Drives the player ship on the sea map. A click sets a target point, and Update turns toward it
 * and moves along the bow at a speed built from fleet, crew and debuffs. While movement is locked,
 * a double click can unlock it. LateUpdate opens PortUI when the ship sits inside an available
 * port's circle collider.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// 海上玩家旗舰：点击海面驶向该点；剧情、港口与事件可锁定移动。自动航行时由 ShipAutoNavigator 驱动。
/// </summary>
public class ShipController : MonoBehaviour
{
    /// <summary>
    /// Set in every Awake, so the last ship to wake wins; not kept across scenes.
    /// </summary>
    public static ShipController Instance;

    [Header("航行参数")]
    public float baseSpeed = 3f;
    public float rotationSpeed = 180f;
    public float doubleClickTime = 0.3f;

    [Header("漂字")]
    public Transform textSpawnPoint;
    public GameObject expUpTextPrefab;

    [HideInInspector] public bool allowDoubleClickUnlock = true;
    [HideInInspector] public bool autoSailing;

    /// <summary>
    /// 自动航行的起点：离船最近的海上航点（港口航点只作终点）。
    /// </summary>
    public SeaWaypoint currentWaypoint => WaypointManager.GetAll().Where(w => w.GetComponent<Port>() == null)
        .OrderBy(w => Vector2.Distance(w.transform.position, transform.position)).FirstOrDefault();

    private bool canMove = true;
    /// <summary>
    /// Null means no destination.
    /// </summary>
    private Vector3? moveTarget;
    /// <summary>
    /// Starting at -1 means the first click can never count as a double click.
    /// </summary>
    private float lastClickTime = -1f;
    private readonly HashSet<string> debuffs = new HashSet<string>();

    // 减益 → 速度倍率
    private static readonly Dictionary<string, float> debuffSpeedFactors = new Dictionary<string, float> { { "LowSan", 0.7f } };

    /// <summary>
    /// 可操控或自动航行中：WorldFlowManager 只在此时流逝海上时间。
    /// </summary>
    public bool IsSailing => canMove || autoSailing;

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Clearing the target stops the ship from resuming the old course when movement is re-enabled.
    /// </summary>
    public void DisableMovement()
    {
        canMove = false;
        moveTarget = null;
    }

    public void EnableMovement() => canMove = true;

    public void AddDebuff(string debuffName) => debuffs.Add(debuffName);

    public void RemoveDebuff(string debuffName) => debuffs.Remove(debuffName);

    /// <summary>
    /// 船队按最慢船的帆速航行（帆速 20 = baseSpeed），缺员降速（无人时半速），每个减益再乘其倍率。
    /// </summary>
    public float CalculateCurrentSpeed()
    {
        // Example: baseSpeed 3 and slowest sail 16 give 2.4; 15 of 30 sailors gives a factor of
        // 0.75 for 1.8; LowSan multiplies by 0.7 for 1.26.
        var gm = GameManager.Instance;
        float speed = baseSpeed;
        if (gm.ownedShips.Count > 0)
            speed *= gm.ownedShips.Min(s => s.data.sailSpeed) / 20f;
        int maxSailors = gm.GetTotalFleetMaxSailors();
        // With no ships, maxSailors is 0 and the crew factor is skipped. The clamp keeps over-full
        // crews at the full factor.
        if (maxSailors > 0)
            speed *= 0.5f + 0.5f * Mathf.Clamp01((float)gm.currentSailors / maxSailors);
        foreach (var d in debuffs)
            if (debuffSpeedFactors.TryGetValue(d, out float f)) speed *= f;
        return speed;
    }

    void Update()
    {
        // The click time is recorded even while locked, so double clicks can be detected then.
        bool clicked = Input.GetMouseButtonDown(0);
        if (clicked)
        {
            // 被锁定时双击解锁（港口、海盗面板打开时不允许）
            bool doubleClick = lastClickTime >= 0f && Time.time - lastClickTime <= doubleClickTime;
            lastClickTime = Time.time;
            // After unlocking, the same click carries on below and also sets a target.
            if (!canMove && allowDoubleClickUnlock && doubleClick && !autoSailing) EnableMovement();
        }
        if (!canMove || autoSailing) return;

        if (clicked)
        {
            Vector3 p = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            // Zeroing z keeps the target on the 2D plane.
            p.z = 0f;
            moveTarget = p;
        }
        if (moveTarget == null) return;

        // 转向目标点，沿船头（up）前进，与 ShipAutoNavigator 相同；到达后停下
        Vector3 dir = moveTarget.Value - transform.position;
        // Within 0.1 units the target is cleared and the ship stops.
        if (dir.magnitude < 0.1f) { moveTarget = null; return; }
        // Using Vector3.forward as forward and dir as up turns the ship's up axis toward the
        // target.
        Quaternion targetRot = Quaternion.LookRotation(Vector3.forward, dir);
        transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRot, rotationSpeed * Time.deltaTime);
        // Moves only once nearly facing the target (under 3°). The step is capped at the remaining
        // distance, so the ship does not overshoot.
        if (Quaternion.Angle(transform.rotation, targetRot) < 3f)
            transform.position += transform.up * Mathf.Min(CalculateCurrentSpeed() * Time.deltaTime, dir.magnitude);
    }

    /// <summary>
    /// 驶入未锁定、不在冷却中的港口的碰撞范围即打开 PortUI。
    /// </summary>
    void LateUpdate()
    {
        // Checks every Port each frame; the first one found that overlaps opens and ends the scan.
        if (!canMove || autoSailing || PortUI.Instance == null) return;
        foreach (var port in FindObjectsOfType<Port>())
        {
            var area = port.GetComponent<CircleCollider2D>();
            // A port needs a CircleCollider2D to be entered. Ports on cooldown or in lockedPorts
            // are ignored.
            if (area != null && area.OverlapPoint(transform.position) && !PortUI.Instance.IsPortOnCooldown(port)
                && !GameManager.Instance.lockedPorts.Contains(port.PortKey))
            {
                PortUI.Instance.Show(port, this);
                return;
            }
        }
    }
}
