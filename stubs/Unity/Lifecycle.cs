// Stand-in for the Unity engine: the object registry and the lifecycle messages (Awake, OnEnable, OnDisable, OnDestroy), Destroy and Instantiate.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Lifecycle
    {
        internal static readonly List<GameObject> objects = new List<GameObject>(); // live objects, in creation order
        internal static int deferDepth; // above 0 while a scene is built or a copy is made: no messages yet
        private static readonly List<(Object obj, float due)> doomed = new List<(Object, float)>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        internal static bool InPrefabSpace(GameObject go)
        {
            for (var t = go.transform; t != null; t = t.parentT)
                if (t.gameObject.prefab) return true;
            return false;
        }

        internal static List<GameObject> SceneObjects() => objects.Where(go => !InPrefabSpace(go)).ToList();

        internal static List<Behaviour> SceneBehaviours() => SceneObjects().SelectMany(go => go.components).OfType<Behaviour>().ToList();

        internal static void Guard(Action action)
        {
            try { action(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        /// <summary>Calls the message method (public or not, any declaring class) if the behaviour has one.</summary>
        internal static void Send(Behaviour b, string message)
        {
            var key = (b.GetType(), message);
            if (!methods.TryGetValue(key, out var method))
            {
                for (var t = b.GetType(); method == null && t != null; t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[key] = method;
            }
            if (method == null) return;
            Guard(() =>
            {
                // Any message returning an IEnumerator is started as a coroutine here, though
                // Unity does not run Awake, OnEnable, OnDisable or OnDestroy as coroutines.
                if (method.Invoke(b, null) is System.Collections.IEnumerator routine && b is MonoBehaviour mb) mb.StartCoroutine(routine);
            });
        }

        /// <summary>Awake (once) then OnEnable, for a behaviour whose object is active in a scene.</summary>
        internal static void Wake(Behaviour b)
        {
            if (deferDepth > 0 || b.destroyed || !b.gameObject.activeInHierarchy || InPrefabSpace(b.gameObject)) return;
            if (!b.awoken)
            {
                b.awoken = true;
                Send(b, "Awake");
            }
            Refresh(b);
        }

        internal static void Wake(GameObject go)
        {
            foreach (var b in go.components.OfType<Behaviour>().ToList()) Wake(b);
        }

        /// <summary>Sends OnEnable or OnDisable when the behaviour's enabled-and-active state changed.</summary>
        internal static void Refresh(Behaviour b)
        {
            bool on = b.awoken && !b.destroyed && b.enabled && b.gameObject.activeInHierarchy;
            if (on == b.live) return;
            b.live = on;
            Send(b, on ? "OnEnable" : "OnDisable");
        }

        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            if (go.activeInHierarchy == wasActive) return;
            foreach (var t in go.transform.Walk().ToList())
            {
                if (wasActive)
                {
                    foreach (var b in t.gameObject.components.OfType<Behaviour>().ToList()) Refresh(b);
                    Coroutines.StopOwnedBy(t.gameObject);
                }
                else Wake(t.gameObject);
            }
        }

        internal static void Destroy(Object obj, float delay)
        {
            if (!Object.IsNull(obj)) doomed.Add((obj, Time.time + delay));
        }

        /// <summary>End of frame: destroys what is due.</summary>
        internal static void DestroyDue()
        {
            for (int i; (i = doomed.FindIndex(d => d.due <= Time.time)) >= 0;)
            {
                var obj = doomed[i].obj;
                doomed.RemoveAt(i);
                DestroyNow(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj)) return;
            if (obj is GameObject go)
            {
                var all = go.transform.Walk().Select(t => t.gameObject).ToList();
                foreach (var b in all.SelectMany(g => g.components).OfType<Behaviour>().ToList()) Disable(b);
                foreach (var c in all.SelectMany(g => g.components).ToList()) Finish(c);
                foreach (var g in all)
                {
                    g.destroyed = true;
                    objects.Remove(g);
                }
                go.transform.parentT?.children.Remove(go.transform);
            }
            else if (obj is Component c)
            {
                // Destroying a Transform is silently ignored here, while Unity logs an error and
                // leaves it in place.
                if (c is Transform) return;
                if (c is Behaviour b) Disable(b);
                Finish(c);
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        private static void Disable(Behaviour b)
        {
            if (!b.live) return;
            b.live = false;
            Send(b, "OnDisable");
        }

        private static void Finish(Component c)
        {
            if (c is Behaviour b && b.awoken) Send(b, "OnDestroy");
            c.destroyed = true;
            Coroutines.StopOwnedBy(c);
        }

        internal static void Clear()
        {
            foreach (var go in objects.Where(g => g.transform.parentT == null).ToList()) DestroyNow(go);
            objects.Clear();
            doomed.Clear();
            deferDepth = 0;
        }

        /// <summary>Instantiate: a ScriptableObject is copied field by field; a GameObject copies the whole tree, points references inside it at the copies, then messages the copies.</summary>
        internal static T Clone<T>(T original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion rotation) where T : Object
        {
            if (original is ScriptableObject asset)
            {
                var assetCopy = (ScriptableObject)Activator.CreateInstance(asset.GetType(), true);
                Serialization.CopyFields(asset, assetCopy, new Dictionary<Object, Object>());
                assetCopy.name = asset.name + "(Clone)";
                return (T)(Object)assetCopy;
            }
            GameObject source = original as GameObject ?? (original as Component)?.gameObject
                ?? throw new ArgumentException("Instantiate: only GameObjects and components can be copied");
            var map = new Dictionary<Object, Object>();
            GameObject copy;
            deferDepth++;
            try
            {
                copy = CopyTree(source, map);
                copy.name = source.name + "(Clone)";
                foreach (var pair in map.Where(p => p.Key is Component).ToList())
                    Serialization.CopyFields(pair.Key, pair.Value, map);
                if (parent != null) copy.transform.SetParent(parent, worldPositionStays);
                if (position.HasValue)
                {
                    copy.transform.position = position.Value;
                    copy.transform.rotation = rotation;
                }
            }
            finally { deferDepth--; }
            foreach (var t in copy.transform.Walk().ToList()) Wake(t.gameObject);
            return (T)map[original];
        }

        private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name) { activeSelfValue = source.activeSelfValue };
            if (source.transform is RectTransform) Transform.MakeRect(go);
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (var c in source.components.Skip(1))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.gameObject = go;
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.transform)
                CopyTree(child.gameObject, map).transform.SetParent(go.transform, false);
            return go;
        }
    }
}
