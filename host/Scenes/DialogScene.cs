using UnityEngine;

namespace GameHost
{
    /// <summary>DialogScene, the first scene of chapter 2 (area C).</summary>
    public static class DialogScene
    {
        public static void Build() { }
    }
}
