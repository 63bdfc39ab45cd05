// Stand-in for the Unity engine: EngineHost, what the Unity player does (scene and prefab registration, the frame loop, input, reset).
using System;
using System.IO;

namespace UnityEngine
{
    public static class EngineHost
    {
        public static string ResourcesRoot = Path.Combine(AppContext.BaseDirectory, "Assets", "Resources");

        public static bool QuitRequested { get; internal set; }

        /// <summary>build() creates the scene's objects; their Awake/OnEnable wait until it returns.</summary>
        public static void RegisterScene(string name, Action build) => SceneManagement.SceneManager.builders[name] = build;

        /// <summary>Resources.Load&lt;GameObject&gt;(resourcesPath) gives this prefab.</summary>
        public static void RegisterPrefab(string resourcesPath, GameObject prefab) => Resources.prefabs[resourcesPath] = prefab;

        /// <summary>An object in prefab space: no messages, not found by Find/FindObjectOfType, kept over scene loads.</summary>
        public static GameObject CreatePrefab(string name, Transform parent = null)
        {
            var go = new GameObject(name) { prefab = true };
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        public static bool IsPrefab(GameObject go) => Lifecycle.InPrefabSpace(go);

        /// <summary>Builds the scene at once; Start runs on the first Step.</summary>
        public static void LoadFirstScene(string name) => SceneManagement.SceneManager.Load(name);

        /// <summary>One frame: scene load asked for, Start, Update, coroutines, LateUpdate, then the end-of-frame Destroy.</summary>
        public static void Step(float deltaTime = 1f / 60f)
        {
            Time.Advance(deltaTime);
            Input.BeginFrame();
            SceneManagement.SceneManager.LoadPending();
            foreach (var b in Lifecycle.SceneBehaviours())
            {
                if (!b.live || b.started) continue;
                b.started = true;
                Lifecycle.Send(b, "Start");
            }
            SendToStarted("Update");
            Coroutines.Tick();
            SendToStarted("LateUpdate");
            Lifecycle.DestroyDue();
            Input.EndFrame();
        }

        private static void SendToStarted(string message)
        {
            foreach (var b in Lifecycle.SceneBehaviours())
                if (b.started && b.live) Lifecycle.Send(b, message);
        }

        /// <summary>Steps until that much unscaled time has passed.</summary>
        public static void Run(float seconds, float deltaTime = 1f / 60f)
        {
            for (int i = (int)Math.Ceiling(seconds / deltaTime - 1e-4); i > 0; i--) Step(deltaTime);
        }

        /// <summary>GetKeyDown(key) is true during the next frame only.</summary>
        public static void PressKey(KeyCode key) => Input.pendingKeys.Add(key);

        /// <summary>mousePosition is set, and mouse button 0 goes down and up, during the next frame only.</summary>
        public static void ClickMouse(Vector3 screenPosition)
        {
            Input.pendingClick = true;
            Input.pendingMousePosition = screenPosition;
        }

        /// <summary>For tests: destroys every object at once and forgets scenes, prefabs, loaded assets, handlers, time, input and locale.</summary>
        public static void Reset()
        {
            Lifecycle.Clear();
            Coroutines.running.Clear();
            SceneManagement.SceneManager.Clear();
            Resources.Clear();
            Time.Reset();
            Input.Reset();
            QuitRequested = false;
            Localization.Settings.LocalizationSettings.Reset();
        }
    }
}
