using UnityEngine;

namespace GameHost
{
    /// <summary>The DuelDefeatUI prefab, loaded from Resources/Prefabs (area F).</summary>
    public static class DuelDefeat
    {
        public static GameObject Create() => EngineHost.CreatePrefab("DuelDefeatUI");
    }
}
