// Stand-in for the Unity engine: Resources (assets from EngineHost.ResourcesRoot: ScriptableObjects from JSON, text, placeholder sprites and sounds, registered prefabs) and the asset types.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        internal static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        private static readonly Dictionary<string, List<Object>> loaded = new Dictionary<string, List<Object>>();

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        /// <summary>Every asset of type T directly in the folder, by file name.</summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            string dir = Path.Combine(EngineHost.ResourcesRoot, path);
            if (!Directory.Exists(dir)) return new T[0];
            return Directory.GetFiles(dir).Select(Path.GetFileNameWithoutExtension).Distinct().OrderBy(n => n, StringComparer.Ordinal)
                .Select(n => Load(path + "/" + n, typeof(T))).OfType<T>().ToArray();
        }

        /// <summary>The same path and type give the same instance every time.</summary>
        internal static Object Load(string path, Type type)
        {
            if (prefabs.TryGetValue(path, out var prefab) && type.IsAssignableFrom(typeof(GameObject))) return prefab;
            if (!loaded.TryGetValue(path, out var assets)) loaded[path] = assets = new List<Object>();
            var cached = assets.FirstOrDefault(type.IsInstanceOfType);
            if (cached != null) return cached;

            string dir = Path.GetDirectoryName(Path.Combine(EngineHost.ResourcesRoot, path));
            string[] files = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*") : new string[0];
            string json = files.FirstOrDefault(f => f.EndsWith(".json"));
            string text = files.FirstOrDefault(f => f.EndsWith(".json") || f.EndsWith(".txt"));
            string any = files.FirstOrDefault(f => f != json) ?? json;
            Object asset = null;
            // Unity stores ScriptableObjects as .asset files. Here they come from a .json file of
            // the same name, read by Serialization.ReadAsset after the asset is cached.
            if (json != null && typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract) asset = (Object)Activator.CreateInstance(type, true);
            else if (text != null && type.IsAssignableFrom(typeof(TextAsset))) asset = new TextAsset(File.ReadAllText(text));
            else if (any != null && type == typeof(Sprite)) asset = new Sprite();
            else if (any != null && type == typeof(AudioClip)) asset = new AudioClip(WavSeconds(any));
            if (asset == null) return null;
            asset.name = Path.GetFileName(path);
            assets.Add(asset); // cached before it is filled, so an asset may name itself
            if (asset is ScriptableObject) Serialization.ReadAsset(asset, File.ReadAllText(json));
            return asset;
        }

        /// <summary>The length of a WAV file from its header; any other file counts as one second.</summary>
        private static float WavSeconds(string file)
        {
            // Unity decodes the whole clip. Here the length comes only from the WAV header's byte
            // rate and data chunk size.
            byte[] b = File.ReadAllBytes(file);
            if (b.Length < 12 || System.Text.Encoding.ASCII.GetString(b, 0, 4) != "RIFF") return 1f;
            int byteRate = 0;
            for (int at = 12; at + 8 <= b.Length; at += 8 + BitConverter.ToInt32(b, at + 4))
            {
                string id = System.Text.Encoding.ASCII.GetString(b, at, 4);
                if (id == "fmt ") byteRate = BitConverter.ToInt32(b, at + 16);
                if (id == "data" && byteRate > 0) return (float)BitConverter.ToInt32(b, at + 4) / byteRate;
            }
            return 1f;
        }

        internal static void Clear()
        {
            prefabs.Clear();
            loaded.Clear();
        }
    }

    public class TextAsset : Object
    {
        internal TextAsset(string text) => this.text = text;
        public string text { get; }
    }

    public class Sprite : Object { }

    public class Texture : Object { }

    public class Texture2D : Texture
    {
        public static Texture2D whiteTexture { get; } = new Texture2D();
        public static Texture2D blackTexture { get; } = new Texture2D();
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { }
        public static RenderTexture active { get; set; }
    }
}
