// Stand-in for the Unity engine: JsonUtility, and Unity's serialisation rules (which fields are kept), also used to fill defaults and to copy on Instantiate.
using System;
using System.Buffers;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj, bool prettyPrint = false)
        {
            var buffer = new ArrayBufferWriter<byte>();
            using (var writer = new Utf8JsonWriter(buffer, new JsonWriterOptions { Indented = prettyPrint, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                Serialization.Write(writer, obj, obj.GetType());
            return Encoding.UTF8.GetString(buffer.WrittenSpan);
        }

        /// <summary>The default constructor runs first (when there is one), so fields missing from the JSON keep their initialisers.</summary>
        public static T FromJson<T>(string json)
        {
            object obj = Serialization.Read(JsonNode.Parse(json), typeof(T), null);
            Serialization.FillDefaults(obj);
            return (T)obj;
        }
    }

    internal static class Serialization
    {
        private static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        /// <summary>Public or [SerializeField] instance fields, not [NonSerialized], not readonly, of a serialisable type; base class fields first.</summary>
        internal static FieldInfo[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var fields)) return fields;
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(Object) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType) chain.Insert(0, t);
            return fieldCache[type] = chain
                .SelectMany(t => t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly && Serializable(f.FieldType))
                .ToArray();
        }

        private static Type ElementType(Type t) =>
            t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

        /// <summary>Primitives, enums, strings, engine objects (as references), [Serializable] classes and structs, and lists/arrays of those; no dictionaries, no object.</summary>
        private static bool Serializable(Type t)
        {
            var e = ElementType(t);
            if (e != null) return ElementType(e) == null && Serializable(e);
            return !Composite(t) || (t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract
                && !typeof(Delegate).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System"));
        }

        private static bool Composite(Type t) => !(t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t));

        /// <summary>With the default constructor when there is one, else uninitialised.</summary>
        private static object Create(Type t) =>
            t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);

        private static IList MakeList(Type t, Type element, object[] items)
        {
            IList list = t.IsArray ? Array.CreateInstance(element, items.Length) : (IList)Activator.CreateInstance(t);
            for (int i = 0; i < items.Length; i++)
                if (t.IsArray) list[i] = items[i]; else list.Add(items[i]);
            return list;
        }

        /// <summary>Enums as numbers, engine object references as null, a null string as "", a null list as [].</summary>
        internal static void Write(Utf8JsonWriter w, object value, Type t)
        {
            if (t == typeof(string)) w.WriteStringValue((string)value ?? "");
            else if (t == typeof(bool)) w.WriteBooleanValue((bool)value);
            else if (value is float f) w.WriteNumberValue(f);
            else if (value is double d) w.WriteNumberValue(d);
            else if (t.IsPrimitive || t.IsEnum) w.WriteNumberValue(Convert.ToInt64(value));
            else if (!Composite(t)) w.WriteNullValue();
            else if (ElementType(t) is Type e)
            {
                w.WriteStartArray();
                foreach (var item in (IEnumerable)value ?? new object[0]) Write(w, item, e);
                w.WriteEndArray();
            }
            else
            {
                value ??= Create(t);
                w.WriteStartObject();
                foreach (var field in Fields(t))
                {
                    w.WritePropertyName(field.Name);
                    Write(w, field.GetValue(value), field.FieldType);
                }
                w.WriteEndObject();
            }
        }

        /// <summary>Fills a loaded ScriptableObject from its JSON file.</summary>
        internal static void ReadAsset(Object asset, string json)
        {
            ReadFields(JsonNode.Parse(json), asset);
            FillDefaults(asset);
        }

        /// <summary>An engine object field holds the Resources path of the asset it refers to.</summary>
        internal static object Read(JsonNode node, Type t, object current)
        {
            if (typeof(Object).IsAssignableFrom(t))
                return node is JsonValue v && v.TryGetValue(out string path) && path != "" ? Resources.Load(path, t) : null;
            if (node == null) return t.IsValueType ? current : null;
            if (t == typeof(string)) return node.GetValue<string>();
            if (t == typeof(bool)) return node.GetValue<bool>();
            if (t.IsEnum) return Enum.ToObject(t, (long)node.GetValue<double>());
            if (t.IsPrimitive) return Convert.ChangeType(node.GetValue<double>(), t, CultureInfo.InvariantCulture);
            if (ElementType(t) is Type e) return MakeList(t, e, node.AsArray().Select(n => Read(n, e, null)).ToArray());
            return ReadFields(node, current ?? Create(t));
        }

        private static object ReadFields(JsonNode node, object obj)
        {
            foreach (var field in Fields(obj.GetType()))
                if (node.AsObject().TryGetPropertyValue(field.Name, out var child))
                    field.SetValue(obj, Read(child, field.FieldType, field.GetValue(obj)));
            return obj;
        }

        /// <summary>As Unity's serialiser leaves them: null strings "", null lists empty, null [Serializable] objects created.</summary>
        internal static void FillDefaults(object obj, int depth = 0)
        {
            // Nesting is filled only down to depth 7 here, while Unity's serialiser goes ten
            // levels deep.
            if (depth > 7) return;
            foreach (var field in Fields(obj.GetType()))
            {
                Type t = field.FieldType;
                if (!Composite(t) && t != typeof(string)) continue;
                object value = field.GetValue(obj);
                if (value == null)
                    field.SetValue(obj, value = t == typeof(string) ? "" : ElementType(t) is Type e ? MakeList(t, e, new object[0]) : Create(t));
                if (ElementType(t) is Type element)
                {
                    if (Composite(element))
                        foreach (var item in (IEnumerable)value) if (item != null) FillDefaults(item, depth + 1);
                }
                else if (t != typeof(string))
                {
                    FillDefaults(value, depth + 1);
                    if (t.IsValueType) field.SetValue(obj, value);
                }
            }
        }

        /// <summary>Instantiate: serialised fields copied; references to objects in the copied tree go to the copies.</summary>
        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (var field in Fields(from.GetType()))
                field.SetValue(to, Copy(field.GetValue(from), field.FieldType, map));
        }

        private static object Copy(object value, Type t, Dictionary<Object, Object> map)
        {
            if (value == null || !Composite(t)) return value is Object o && map.TryGetValue(o, out var copy) ? copy : value;
            if (ElementType(t) is Type e) return MakeList(t, e, ((IEnumerable)value).Cast<object>().Select(v => Copy(v, e, map)).ToArray());
            object result = Create(t);
            CopyFields(value, result, map);
            return result;
        }
    }
}
