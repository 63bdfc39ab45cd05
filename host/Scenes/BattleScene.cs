using UnityEngine;

namespace GameHost
{
    /// <summary>BattleScene (area F).</summary>
    public static class BattleScene
    {
        public static void Build() { }
    }
}
