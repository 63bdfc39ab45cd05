using UnityEngine;

namespace GameHost
{
    /// <summary>MarketScene with its dialogs and entry prefabs (area E).</summary>
    public static class MarketScene
    {
        public static void Build() { }
    }
}
