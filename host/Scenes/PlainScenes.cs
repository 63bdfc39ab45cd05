using UnityEngine;

namespace GameHost
{
    /// <summary>ShipyardScene, TavernScene and CopyrightScene: no game code runs there, only SceneController buttons (area E).</summary>
    public static class PlainScenes
    {
        public static void Shipyard() => Plain("船厂", "PortScene");
        public static void Tavern() => Plain("酒馆", "PortScene");
        public static void Copyright() => Plain("版权声明", "BootScene");

        /// <summary>A title and a Back button wired to SceneController.LoadScene(back).</summary>
        private static void Plain(string title, string back)
        {
            var canvas = Make.Canvas();
            var controller = canvas.gameObject.AddComponent<SceneController>();
            Make.Text("Title", canvas, title);
            Make.LabelButton("backButton", canvas, "返回").onClick.AddListener(() => controller.LoadScene(back));
        }
    }
}
