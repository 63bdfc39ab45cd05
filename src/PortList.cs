/*
 * Scene registry mapping port names to their Transforms, reached through the static Instance set
 * in Awake.
 */
using System.Collections.Generic;
using UnityEngine;

public class PortList : MonoBehaviour
{
    public static PortList Instance;

    private void Awake()
    {
        Instance = this;
    }
    [System.Serializable]
    public class PortEntry
    {
        public string portName;
        public Transform target; // 场景中的港口物体 Transform
    }

    public List<PortEntry> ports = new List<PortEntry>();

    /// <summary>
    /// Linear search that returns the first matching entry's target, or null when none match.
    /// </summary>
    public Transform GetPort(string name)
    {
        foreach (var p in ports)
        {
            if (p.portName == name)
                return p.target;
        }
        return null;
    }
}
