/*
 * Builds the defeat screen prefab, called once from Host.Setup and registered under
 * Prefabs/DuelDefeatUI: a root Canvas with DuelDefeatUI and its background, message and two
 * buttons as children, the buttons left without listeners.
 */
using UnityEngine;

namespace GameHost
{
    /// <summary>The DuelDefeatUI prefab, loaded from Resources/Prefabs (area F): message, Reload and Restart buttons.</summary>
    public static class DuelDefeat
    {
        public static GameObject Create()
        {
            var root = EngineHost.CreatePrefab("DuelDefeatUI");
            root.AddComponent<Canvas>();
            var ui = root.AddComponent<DuelDefeatUI>();
            ui.background = Make.Image("Background", root.transform);
            ui.messageText = Make.Text("MessageText", root.transform);
            ui.reloadButton = Make.Button("reloadButton", root.transform);
            ui.restartButton = Make.Button("restartButton", root.transform);
            return root;
        }
    }
}
