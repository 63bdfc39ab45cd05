// Stand-in for the Unity engine: uGUI (Canvas, CanvasGroup, Image, RawImage, Button, Slider, layout) as plain state.
using UnityEngine.Events;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay }

    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public int sortingOrder;
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool blocksRaycasts = true;
    }

    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => cam == null ? worldPoint : cam.WorldToScreenPoint(worldPoint);
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }

    [RequireComponent(typeof(RectTransform))]
    public class Selectable : Behaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        public UnityEvent onClick = new UnityEvent();
    }

    public class Slider : Selectable
    {
        public float minValue, maxValue = 1f;
        [SerializeField] private float m_Value;

        public float value
        {
            get => m_Value;
            // Unity also rounds when wholeNumbers is set and raises onValueChanged. This stub only
            // clamps.
            set => m_Value = Mathf.Clamp(value, minValue, maxValue);
        }
    }

    public class CanvasScaler : Behaviour { }
    public class GraphicRaycaster : Behaviour { }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// This is empty, so unlike Unity no layout is recalculated.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}
