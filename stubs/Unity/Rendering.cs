// Stand-in for the Unity engine: Camera (world and screen are the same), renderers, GL and GUI (draw nothing).
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        /// <summary>The first active camera named "MainCamera" or "Main Camera", else the first active camera.</summary>
        public static Camera main
        {
            get
            {
                var cameras = FindObjectsOfType<Camera>().Where(c => c.enabled).ToList();
                return cameras.FirstOrDefault(c => c.name == "MainCamera" || c.name == "Main Camera") ?? cameras.FirstOrDefault();
            }
        }

        public Vector3 WorldToScreenPoint(Vector3 position) => position;
        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
        public Vector3 WorldToViewportPoint(Vector3 position) => new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);
    }

    public class Renderer : Behaviour { }

    public class SpriteRenderer : Renderer
    {
        public Color color = Color.white;

        /// <summary>A one-unit sprite under the object's scale.</summary>
        public Bounds bounds => new Bounds(transform.position, transform.lossyScale);
    }

    public static class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
    }

    public static class GUI
    {
        public static Color color { get; set; }
        public static void DrawTexture(Rect position, Texture image) { }
        public static void Box(Rect position, string text) { }
    }
}
