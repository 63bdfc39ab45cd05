/*
 * Scene component for a port. Its properties take values from the attached PortData when there is
 * one, and otherwise from the legacy fields. When PortData is set, it listens for "UnlockPort:"
 * and "LockPort:" story events carrying its own key, then updates GameManager's locked list and
 * toggles its renderer and collider.
 */
using UnityEngine;

public class Port : MonoBehaviour
{
    [Header("兼容老数据")]
    public string portName;
    public int prosperity; // 繁荣度
    public float latitude;
    public float longitude;

    [Header("新数据源")]
    public PortData portData;
    /// <summary>
    /// Empty when no PortData is set, which also makes the event names end with just the colon.
    /// </summary>
    public string PortKey =>
        portData != null ? portData.portKey : "";
    public string PortName =>
        portData != null ? portData.portName.GetLocalizedString() : portName;
    public string Description =>
        portData != null ? portData.description.GetLocalizedString() : "";
    public int Prosperity =>
        portData != null ? portData.prosperity : prosperity;
    public float Latitude =>
        portData != null ? portData.latitude : latitude;
    public float Longitude =>
        portData != null ? portData.longitude : longitude;

    private void Start()
    {
        // Without PortData no subscription is made, so lock and unlock events never reach this
        // port.
        if (portData == null)
        {
            Debug.Log($"❌ [Port] {name} 缺少 PortData！已跳过初始化。");
            return;
        }

        if (StoryEventManager.Instance != null)
        {
            StoryEventManager.Instance.OnEvent += OnStoryEvent;
        }
    }

    private void OnDestroy()
    {
        // Removing a handler that was never added to a C# event is a no-op, so this is harmless
        // for ports skipped in Start.
        if (StoryEventManager.Instance != null)
        {
            StoryEventManager.Instance.OnEvent -= OnStoryEvent;
        }
    }

    // 唯一的事件监听逻辑：监听自己的 key 事件
    private void OnStoryEvent(string evt)
    {
        // The comparison is exact and case-sensitive. For key "K" only "UnlockPort:K" or
        // "LockPort:K" match.
        if (evt == $"UnlockPort:{PortKey}")
            Unlock();
        else if (evt == $"LockPort:{PortKey}")
            Lock();
    }

    public void Lock()
    {
        // The key is added only when absent, so repeated Lock calls don't add it again.
        if (!GameManager.Instance.lockedPorts.Contains(PortKey))
            GameManager.Instance.lockedPorts.Add(PortKey);

        // The renderer is searched on this object and its children, while the collider is taken
        // only from this object.
        Renderer renderer = GetComponentInChildren<Renderer>();
        if (renderer != null) renderer.enabled = false;

        Collider collider = GetComponent<Collider>();
        if (collider != null) collider.enabled = false;
    }

    public void Unlock()
    {
        GameManager.Instance.lockedPorts.Remove(PortKey);

        Renderer renderer = GetComponentInChildren<Renderer>();
        if (renderer != null) renderer.enabled = true;

        Collider collider = GetComponent<Collider>();
        if (collider != null) collider.enabled = true;
    }
}
