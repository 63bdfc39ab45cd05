/*
 * Waypoints form a graph through their neighbor lists. WaypointManager collects the active ones,
 * and SeaPathfinder runs Dijkstra over straight-line distances between transform positions to
 * return an ordered path.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 海图航点：neighbors 为可直达的相邻航点。港口航点与港口同名，挂在同一物体上。
/// </summary>
public class SeaWaypoint : MonoBehaviour
{
    /// <summary>
    /// Links are one-way, so a route back needs the neighbor to list this waypoint too.
    /// </summary>
    public List<SeaWaypoint> neighbors = new List<SeaWaypoint>();
}

public static class WaypointManager
{
    /// <summary>
    /// 当前场景中所有激活的航点。
    /// </summary>
    public static SeaWaypoint[] GetAll() => Object.FindObjectsOfType<SeaWaypoint>();
}

public static class SeaPathfinder
{
    /// <summary>
    /// Dijkstra：按航点间直线距离求 start 到 target 的最短航线（含两端）；不可达时返回 null。
    /// </summary>
    public static List<SeaWaypoint> FindPath(SeaWaypoint start, SeaWaypoint target)
    {
        // Only start has a distance; a waypoint missing from dist counts as not yet reached.
        var dist = new Dictionary<SeaWaypoint, float> { [start] = 0f };
        var prev = new Dictionary<SeaWaypoint, SeaWaypoint>();
        var open = new List<SeaWaypoint> { start };

        while (open.Count > 0)
        {
            // A linear scan picks the open waypoint with the smallest distance.
            SeaWaypoint cur = open[0];
            foreach (var w in open)
                if (dist[w] < dist[cur]) cur = w;
            open.Remove(cur);

            // With non-negative distances, the target's distance is final once picked; if start
            // equals target, the path is just start.
            if (cur == target)
            {
                // Walks prev back to start, which has no entry, building the path front to back.
                var path = new List<SeaWaypoint> { target };
                while (prev.TryGetValue(path[0], out var p)) path.Insert(0, p);
                return path;
            }

            foreach (var n in cur.neighbors)
            {
                if (n == null) continue;
                float d = dist[cur] + Vector3.Distance(cur.transform.position, n.transform.position);
                // Updates only on a strictly shorter route.
                if (dist.TryGetValue(n, out float old) && old <= d) continue;
                dist[n] = d;
                prev[n] = cur;
                if (!open.Contains(n)) open.Add(n);
            }
        }
        // Reached when the open list empties without the target.
        return null;
    }
}
