// Stand-in for the Unity engine: Transform (hierarchy, sibling order, local/world position, rotation, scale) and RectTransform.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        [SerializeField] private Vector3 m_LocalPosition;
        [SerializeField] private Quaternion m_LocalRotation = Quaternion.identity;
        [SerializeField] private Vector3 m_LocalScale = Vector3.one;
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
        public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value; }
        public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }
        public Transform root => parentT == null ? this : parentT.root;

        public Vector3 position
        {
            get => parentT == null ? m_LocalPosition : parentT.LocalToWorld(m_LocalPosition);
            set => m_LocalPosition = parentT == null ? value : parentT.WorldToLocal(value);
        }

        public Quaternion rotation
        {
            get => parentT == null ? m_LocalRotation : parentT.rotation * m_LocalRotation;
            set => m_LocalRotation = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
        }

        public Vector3 lossyScale => parentT == null ? m_LocalScale : Vector3.Scale(parentT.lossyScale, m_LocalScale);
        public Vector3 up => rotation * Vector3.up;

        // A point in this transform's local space, in world space, and back.
        private Vector3 LocalToWorld(Vector3 p)
        {
            Vector3 q = m_LocalPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, p);
            return parentT == null ? q : parentT.LocalToWorld(q);
        }

        private Vector3 WorldToLocal(Vector3 p)
        {
            Vector3 q = (parentT == null ? p : parentT.WorldToLocal(p)) - m_LocalPosition;
            q = Quaternion.Inverse(m_LocalRotation) * q;
            return new Vector3(q.x / m_LocalScale.x, q.y / m_LocalScale.y, q.z / m_LocalScale.z);
        }

        public void SetParent(Transform parent, bool worldPositionStays = true)
        {
            bool wasActive = gameObject.activeInHierarchy;
            Vector3 worldPosition = position, worldScale = lossyScale;
            Quaternion worldRotation = rotation;
            parentT?.children.Remove(this);
            parentT = parent;
            parent?.children.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                Vector3 s = parent == null ? Vector3.one : parent.lossyScale;
                m_LocalScale = new Vector3(worldScale.x / s.x, worldScale.y / s.y, worldScale.z / s.z);
            }
            Lifecycle.ActiveChanged(gameObject, wasActive);
        }

        public void SetAsLastSibling()
        {
            // Unity also reorders root objects within the scene. Here a root transform keeps its
            // place.
            if (parentT == null) return;
            parentT.children.Remove(this);
            parentT.children.Add(this);
        }

        /// <summary>A child by name, or a descendant by path ("A/B"); inactive ones too.</summary>
        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                current = current.children.FirstOrDefault(c => c.name == part);
                if (current == null) return null;
            }
            return current;
        }

        /// <summary>Enumerates the children as they are when the loop starts.</summary>
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        internal IEnumerable<Transform> Walk() => new[] { this }.Concat(children.ToList().SelectMany(c => c.Walk()));

        /// <summary>Swaps a GameObject's Transform for a RectTransform, as adding a UI component does.</summary>
        internal static void MakeRect(GameObject go)
        {
            Transform old = go.transform;
            if (old is RectTransform) return;
            var rect = new RectTransform { gameObject = go, m_LocalPosition = old.m_LocalPosition, m_LocalRotation = old.m_LocalRotation, m_LocalScale = old.m_LocalScale, parentT = old.parentT };
            rect.children.AddRange(old.children);
            foreach (var child in rect.children) child.parentT = rect;
            if (old.parentT != null) old.parentT.children[old.parentT.children.IndexOf(old)] = rect;
            go.transform = rect;
            go.components[0] = rect;
        }
    }

    public class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }

        public Vector2 sizeDelta = new Vector2(100f, 100f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f);
        /// <summary>
        /// These are plain fields here. In Unity they are derived from sizeDelta and
        /// anchoredPosition, and setting them changes those two.
        /// </summary>
        public Vector2 offsetMin, offsetMax;

        /// <summary>Kept as the local position's x and y.</summary>
        public Vector2 anchoredPosition
        {
            // Unity measures anchoredPosition from the anchors' reference point. This stub makes
            // it always equal to localPosition.
            get => localPosition;
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            // Unity takes the anchors' spread into account. Here sizeDelta takes the size whatever
            // the anchors are.
            if (axis == Axis.Horizontal) sizeDelta.x = size; else sizeDelta.y = size;
        }
    }
}
