using UnityEngine;

namespace GameHost
{
    /// <summary>ShipyardScene, TavernScene and CopyrightScene: no game code runs there, only SceneController buttons (area E).</summary>
    public static class PlainScenes
    {
        public static void Shipyard() { }
        public static void Tavern() { }
        public static void Copyright() { }
    }
}
