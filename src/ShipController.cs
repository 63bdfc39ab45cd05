using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 海上玩家旗舰：点击海面驶向该点；剧情、港口与事件可锁定移动。自动航行时由 ShipAutoNavigator 驱动。
/// </summary>
public class ShipController : MonoBehaviour
{
    public static ShipController Instance;

    [Header("航行参数")]
    public float baseSpeed = 3f;
    public float rotationSpeed = 180f;

    [Header("漂字")]
    public Transform textSpawnPoint;
    public GameObject expUpTextPrefab;

    [HideInInspector] public bool allowDoubleClickUnlock = true;
    [HideInInspector] public bool autoSailing;
    [HideInInspector] public SeaWaypoint currentWaypoint;

    private bool canMove = true;
    private Vector3? moveTarget;
    private readonly HashSet<string> debuffs = new HashSet<string>();

    void Awake()
    {
        Instance = this;
    }

    public void DisableMovement()
    {
        canMove = false;
        moveTarget = null;
    }

    public void EnableMovement() => canMove = true;

    public void RemoveDebuff(string debuffName) => debuffs.Remove(debuffName);

    public float CalculateCurrentSpeed() => baseSpeed;

    void Update()
    {
        if (!canMove || autoSailing) return;

        if (Input.GetMouseButtonDown(0))
        {
            Vector3 p = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            p.z = 0f;
            moveTarget = p;
        }
        if (moveTarget == null) return;

        // 转向目标点并前进，到达后停下
        Vector3 dir = moveTarget.Value - transform.position;
        if (dir.magnitude < 0.1f) { moveTarget = null; return; }
        transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(Vector3.forward, dir), rotationSpeed * Time.deltaTime);
        transform.position += dir.normalized * Mathf.Min(CalculateCurrentSpeed() * Time.deltaTime, dir.magnitude);
    }
}
