using UnityEngine;

namespace GameHost
{
    /// <summary>DialogScene, the first scene of chapter 2 (area C): a backdrop for the chapter's opening story, which leaves it.</summary>
    public static class DialogScene
    {
        public static void Build()
        {
            Make.Image("Background", Make.Canvas());
        }
    }
}
