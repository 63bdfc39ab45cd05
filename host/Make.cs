using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace GameHost
{
    /// <summary>
    /// What the editor does when a scene or prefab is laid out: named objects under a parent, UI parts,
    /// buttons wired to the public methods the scene would call. Under a prefab parent the object is made
    /// in prefab space too.
    /// </summary>
    public static class Make
    {
        public static GameObject Obj(string name, Transform parent = null)
        {
            if (parent != null && EngineHost.IsPrefab(parent.gameObject))
                return EngineHost.CreatePrefab(name, parent);
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        public static T Add<T>(string name, Transform parent = null) where T : Component =>
            Obj(name, parent).AddComponent<T>();

        public static TextMeshProUGUI Text(string name, Transform parent, string text = "")
        {
            var tmp = Add<TextMeshProUGUI>(name, parent);
            tmp.text = text;
            return tmp;
        }

        public static Image Image(string name, Transform parent) => Add<Image>(name, parent);

        public static Button Button(string name, Transform parent, UnityAction onClick = null)
        {
            var button = Add<Button>(name, parent);
            if (onClick != null) button.onClick.AddListener(onClick);
            return button;
        }

        public static Transform Canvas(string name = "Canvas", Transform parent = null) =>
            Add<Canvas>(name, parent).transform;

        /// <summary>A button with a "Label" text child, as the code reads a button's caption.</summary>
        public static Button LabelButton(string name, Transform parent, string label)
        {
            var button = Button(name, parent);
            Text("Label", button.transform, label);
            return button;
        }

        /// <summary>Sets a field the inspector shows, private [SerializeField] ones too.</summary>
        public static void SetField(Object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
    }
}
