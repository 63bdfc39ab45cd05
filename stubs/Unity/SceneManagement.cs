// Stand-in for the Unity engine: SceneManager (scenes built by the host's registered builders, loaded at the start of the next frame).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    /// <summary>
    /// Unity also has Additive. This stub offers only Single, so every load replaces the scene.
    /// </summary>
    public enum LoadSceneMode { Single }

    public static class SceneManager
    {
        internal static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        private static string activeScene = "", pendingScene;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>
        /// Unity's Scene also carries a build index and path. Here only the name is set.
        /// </summary>
        public static Scene GetActiveScene() => new Scene { name = activeScene };

        /// <summary>Takes effect at the start of the next frame.</summary>
        public static void LoadScene(string sceneName)
        {
            if (Known(sceneName)) pendingScene = sceneName;
        }

        private static bool Known(string sceneName)
        {
            if (builders.ContainsKey(sceneName)) return true;
            Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
            return false;
        }

        internal static void LoadPending()
        {
            string name = pendingScene;
            pendingScene = null;
            if (name != null) Load(name);
        }

        /// <summary>Destroys the scene's objects (not DontDestroyOnLoad ones), builds the new one, then Awake/OnEnable, then sceneLoaded.</summary>
        internal static void Load(string name)
        {
            if (!Known(name)) return;
            activeScene = name;
            foreach (var go in Lifecycle.SceneObjects().Where(g => g.transform.parentT == null && !g.keptOnLoad))
                Lifecycle.DestroyNow(go);
            Lifecycle.deferDepth++;
            try { Lifecycle.Guard(builders[name]); }
            finally { Lifecycle.deferDepth--; }
            foreach (var go in Lifecycle.SceneObjects()) Lifecycle.Wake(go);
            var scene = GetActiveScene();
            foreach (UnityAction<Scene, LoadSceneMode> handler in sceneLoaded?.GetInvocationList() ?? new Delegate[0])
                Lifecycle.Guard(() => handler(scene, LoadSceneMode.Single));
        }

        internal static void Clear()
        {
            builders.Clear();
            activeScene = "";
            pendingScene = null;
            sceneLoaded = null;
        }
    }
}
