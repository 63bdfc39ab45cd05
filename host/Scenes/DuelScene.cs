using UnityEngine;

namespace GameHost
{
    /// <summary>DuelScene (area F).</summary>
    public static class DuelScene
    {
        public static void Build() { }
    }
}
