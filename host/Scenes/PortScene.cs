using UnityEngine;

namespace GameHost
{
    /// <summary>PortScene (area E).</summary>
    public static class PortScene
    {
        public static void Build() { }
    }
}
