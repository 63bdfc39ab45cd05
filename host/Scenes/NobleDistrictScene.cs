using UnityEngine;

namespace GameHost
{
    /// <summary>NobleDistrictScene (area C).</summary>
    public static class NobleDistrictScene
    {
        public static void Build() { }
    }
}
