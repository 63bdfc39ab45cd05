// Stand-in for the Unity engine: Input (keys and mouse the host sets for one frame) and KeyCode.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Return = 13, Space = 32,
        Alpha1 = 49, Alpha2, Alpha3, Alpha4, Alpha5,
    }

    public static class Input
    {
        internal static HashSet<KeyCode> pendingKeys = new HashSet<KeyCode>();
        private static HashSet<KeyCode> keys = new HashSet<KeyCode>();
        internal static bool pendingClick;
        private static bool click;
        internal static Vector3 pendingMousePosition;

        public static Vector3 mousePosition { get; private set; }

        public static bool GetKeyDown(KeyCode key) => keys.Contains(key);
        /// <summary>A host click presses and releases button 0 within one frame.</summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && click;
        public static bool GetMouseButtonUp(int button) => button == 0 && click;

        internal static void BeginFrame()
        {
            keys = pendingKeys;
            pendingKeys = new HashSet<KeyCode>();
            click = pendingClick;
            pendingClick = false;
            // The mouse position changes only on a frame with a host click, unlike Unity, where it
            // follows the pointer every frame.
            if (click) mousePosition = pendingMousePosition;
        }

        internal static void EndFrame()
        {
            keys.Clear();
            click = false;
        }

        internal static void Reset()
        {
            pendingKeys.Clear();
            EndFrame();
            pendingClick = false;
            mousePosition = Vector3.zero;
        }
    }
}
