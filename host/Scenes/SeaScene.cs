using UnityEngine;

namespace GameHost
{
    /// <summary>SeaScene (area D).</summary>
    public static class SeaScene
    {
        public static void Build() { }
    }
}
