using UnityEngine;

namespace GameHost
{
    /// <summary>ChapterSelectScene (area B): a Canvas with ChapterSelectManager, the list its chapter buttons go under, and the button prefab.</summary>
    public static class ChapterSelectScene
    {
        public static void Build()
        {
            var canvas = Make.Canvas();
            var manager = canvas.gameObject.AddComponent<ChapterSelectManager>();
            manager.buttonContainer = Make.Obj("ChapterList", canvas).transform;
            var buttonPrefab = EngineHost.CreatePrefab("ChapterButton");
            manager.chapterButtonPrefab = buttonPrefab.AddComponent<UnityEngine.UI.Button>();
            Make.Text("Label", buttonPrefab.transform);
        }
    }
}
