using UnityEngine;

namespace GameHost
{
    /// <summary>ChapterSelectScene (area B).</summary>
    public static class ChapterSelectScene
    {
        public static void Build() { }
    }
}
