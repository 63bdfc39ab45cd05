// Stand-in for the Unity engine: Object (fake null, Destroy, Instantiate, DontDestroyOnLoad, FindObjectsOfType) and ScriptableObject.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        private string objectName;

        public virtual string name { get => objectName; set => objectName = value; }

        // Unity's fake null: a destroyed object compares equal to null and tests false.
        internal static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static implicit operator bool(Object o) => !IsNull(o);
        public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);

        /// <summary>Takes effect at the end of the frame (or after t seconds of game time).</summary>
        public static void Destroy(Object obj, float t = 0f) => Lifecycle.Destroy(obj, t);

        /// <summary>Marks the object; a scene load keeps every object whose root is marked.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.keptOnLoad = true;
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        /// <summary>Components on live scene objects that are active in the hierarchy, in creation order.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object =>
            Lifecycle.SceneObjects().Where(go => go.activeInHierarchy).SelectMany(go => go.components).OfType<T>().ToArray();

        public static T Instantiate<T>(T original) where T : Object => Lifecycle.Clone(original, null, true, null, default);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Lifecycle.Clone(original, parent, false, null, default);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            Lifecycle.Clone(original, parent, worldPositionStays, null, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Lifecycle.Clone(original, null, true, position, rotation);
    }

    /// <summary>Data asset; Resources.Load fills it from a JSON file.</summary>
    public class ScriptableObject : Object { }
}
