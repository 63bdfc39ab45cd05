using UnityEngine;

namespace GameHost
{
    /// <summary>The SystemUI prefab (pages) and the tooltip prefab (area G).</summary>
    public static class SystemUI
    {
        public static GameObject Create() => EngineHost.CreatePrefab("SystemUI");
        public static GameObject Tooltip() => EngineHost.CreatePrefab("TooltipManager");
    }
}
