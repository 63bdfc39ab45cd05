/*
 * Steers the ship along a list of sea waypoints without player input, working toward one target at
 * a time in Update. It turns first and moves only when the ship nearly faces the target.
 * NavigateToPort finds the destination waypoint by object name, picks a start (the ship's current
 * waypoint or the nearest one), asks SeaPathfinder for a route and hands it to StartAutoNavigate.
 * While a trip runs, the ship's autoSailing flag is set and a persistent label is shown;
 * StopAutoNavigate clears both. The arrival callback fires on passing the last waypoint or on
 * coming within a port's collider radius.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(ShipController))]
public class ShipAutoNavigator : MonoBehaviour
{
    /// <summary>
    /// Trip state; StartAutoNavigate overwrites all of it, so a new call replaces a trip in
    /// progress, and the old callback never fires.
    /// </summary>
    private bool isNavigating = false;
    private List<SeaWaypoint> path;
    private int currentIndex = 0;
    private System.Action onArrive;

    private ShipController ship;
    public static ShipAutoNavigator Instance { get; private set; }

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        ship = GetComponent<ShipController>();
        if (ship == null)
            Debug.LogError("[ShipAutoNavigator] 找不到 ShipController！");
    }

    public bool IsAutoNavigating()
    {
        return isNavigating;
    }

    public void StartAutoNavigate(List<SeaWaypoint> waypoints, System.Action onArriveCallback = null)
    {
        // A null or empty route is ignored without calling the callback, unlike the failure paths
        // in NavigateToPort.
        if (waypoints == null || waypoints.Count == 0) return;

        path = waypoints;
        currentIndex = 0;
        isNavigating = true;
        onArrive = onArriveCallback;

        // 开浮动文字
        Vector3 offset = new Vector3(0, 60, 0);
        ship.autoSailing = true;
        // Shows a persistent autoSail label that follows the ship 60 units up; if that key already
        // has a live label, Show leaves the existing one.
        FloatingText.Show("autoSail", "自动航行中···", ship.transform, null, false, 5f, offset, true);
    }

    public void NavigateToPort(string portName, System.Action onArriveCallback = null)
    {
        if (string.IsNullOrEmpty(portName))
        {
            Debug.LogError("[ShipAutoNavigator] NavigateToPort 传入了空的港口名！");
            return;
        }

        // 在 WaypointManager 里找到 portName 对应的 SeaWaypoint
        SeaWaypoint target = null;
        // Matches the waypoint's GameObject name exactly, and the first match wins.
        foreach (var w in WaypointManager.GetAll())
        {
            if (w.name == portName)
            {
                target = w;
                break;
            }
        }

        if (target == null)
        {
            Debug.LogError($"[ShipAutoNavigator] 无法找到名为 {portName} 的 SeaWaypoint！（请确认它在 CityPorts 下）");
            onArriveCallback?.Invoke(); // 到不了也要回调，调用方的后续流程（恢复移动、完成事件）照常进行
            return;
        }

        // 找出自动航海的起点 waypoint
        SeaWaypoint startWaypoint = ship.currentWaypoint ?? FindNearestWaypoint(ship.transform.position);
        if (startWaypoint == null)
        {
            Debug.LogError("[ShipAutoNavigator] 找不到起点 Waypoint！");
            onArriveCallback?.Invoke();
            return;
        }

        // 计算路径
        var path = SeaPathfinder.FindPath(startWaypoint, target);
        if (path == null || path.Count == 0)
        {
            Debug.LogError($"[ShipAutoNavigator] 无法找到到达 {portName} 的路径！");
            onArriveCallback?.Invoke();
            return;
        }

        // 自动航行（到达目标后执行 onArriveCallback）
        StartAutoNavigate(path, onArriveCallback);
    }

    private SeaWaypoint FindNearestWaypoint(Vector3 pos)
    {
        SeaWaypoint nearest = null;
        // Waypoints 9999 or more units away are never chosen, so a ship that far from all of them
        // gets null.
        float minDist = 9999f;

        foreach (var w in WaypointManager.GetAll())
        {
            float d = Vector3.Distance(pos, w.transform.position);
            if (d < minDist)
            {
                minDist = d;
                nearest = w;
            }
        }
        return nearest;
    }

    void Update()
    {
        // Does nothing unless a trip is active and the index still points inside the route.
        if (!isNavigating || path == null || currentIndex >= path.Count) return;

        // 空检查，防止 Missing 引用
        if (path[currentIndex] == null)
        {
            // A destroyed waypoint ends the trip without calling onArrive.
            StopAutoNavigate();
            return;
        }

        Transform target = path[currentIndex].transform;
        Vector3 dir = target.position - transform.position;

        // 判断是否是 Port 点，进入靠岸逻辑
        Port port = target.GetComponent<Port>();
        if (port != null)
        {
            // Port arrival uses the port's CircleCollider2D radius and is checked on any waypoint
            // that has a Port, so the trip ends at the first port on the route.
            float arrivalDistance = port.GetComponent<CircleCollider2D>().radius;
            if (Vector2.Distance(transform.position, target.position) <= arrivalDistance)
            {
                StopAutoNavigate();
                // StopAutoNavigate runs before the port UI and the callback, so both see the ship
                // as no longer auto-sailing.
                PortUI.Instance.Show(port, ship);
                onArrive?.Invoke();
                return;
            }
        }
        else
        {
            // 普通航海点退出逻辑
            float arrivalThreshold = (currentIndex == path.Count - 1) ? 1f : 0.3f;
            // Intermediate waypoints count as reached within 0.3 units and the last one within 1
            // unit; 0.5 units from a middle waypoint keeps the ship steering toward it.
            if (dir.magnitude < arrivalThreshold)
            {
                currentIndex++;

                if (currentIndex >= path.Count)
                {
                    StopAutoNavigate();
                    onArrive?.Invoke();
                }
                // Ends this frame after advancing; steering toward the next waypoint starts on the
                // next Update.
                return;
            }
        }

        // 转向
        dir.Normalize();
        // Forward stays on +Z and dir becomes the up axis, so the rotation stays in the 2D plane
        // with the ship's up pointing at the target.
        Quaternion targetRot = Quaternion.LookRotation(Vector3.forward, dir);
        float angleDiff = Quaternion.Angle(transform.rotation, targetRot);

        // Turns at most rotationSpeed degrees per second.
        transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRot, ship.rotationSpeed * Time.deltaTime);

        // 移动（角度差小于 3 度才移动）
        if (angleDiff < 3f)
        {
            // angleDiff was measured before this frame's turn; the ship moves along its up axis at
            // the speed ShipController calculates.
            float speed = ship.CalculateCurrentSpeed();
            transform.position += transform.up * speed * Time.deltaTime;
        }
    }
    /// <summary>
    /// Leaves path, currentIndex and onArrive in place; clearing isNavigating alone makes Update
    /// stop.
    /// </summary>
    public void StopAutoNavigate()
    {
        isNavigating = false;
        ship.autoSailing = false;
        FloatingText.StopRepeat("autoSail");
    }
}
