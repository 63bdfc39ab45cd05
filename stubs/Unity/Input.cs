// Stand-in for the Unity engine: Input (keys and mouse the host sets for one frame) and KeyCode.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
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
