// Stand-in for Unity's JsonUtility, with Unity's rules: the public fields and [SerializeField] private fields
// of [Serializable] classes and structs (and Unity's own structs such as Vector3 and Color), never
// properties; nested serializable types, arrays and List<T> of them; enums as numbers; null strings as "" and
// null lists as []. Malformed text makes FromJson throw ArgumentException. System.Text.Json does the text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        const int MaxDepth = 10;

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            // An engine object other than a MonoBehaviour or ScriptableObject is serialized here
            // like any other class, unlike Unity, whose ToJson throws ArgumentException because it
            // does not support engine types.
            using var stream = new MemoryStream();
            using (var w = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = prettyPrint, IndentSize = 4, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, SkipValidation = true }))
                WriteObject(w, obj, 0);
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            // Null, empty or whitespace text gives a new default instance when the type is a value
            // type. Unity returns null for null or empty text whatever the type.
            if (string.IsNullOrWhiteSpace(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            // Only UnityEngine.Object types are rejected here. Unity also throws this
            // ArgumentException for an abstract type.
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException($"Cannot deserialize JSON to new instances of type '{type.Name}.'");
            using var doc = Parse(json);
            var obj = New(type);
            return ReadObject(doc.RootElement, obj, type, 0);
        }

        static JsonDocument Parse(string json)
        {
            JsonDocument doc;
            try { doc = JsonDocument.Parse(json); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
            if (doc.RootElement.ValueKind != JsonValueKind.Object) { doc.Dispose(); throw new ArgumentException("JSON must represent an object type."); }
            return doc;
        }

        // ---------- which fields ----------
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        static FieldInfo[] Fields(Type type)
        {
            lock (fieldCache)
            {
                if (fieldCache.TryGetValue(type, out var cached)) return cached;
                var chain = new List<Type>();
                for (var t = type; t != null && t != typeof(object) && t != typeof(ValueType) && t != typeof(Object) && t != typeof(Component)
                     && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType) chain.Insert(0, t);
                var list = new List<FieldInfo>();
                foreach (var t in chain)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || f.IsDefined(typeof(CompilerGeneratedAttribute))) continue;
                        if (!f.IsPublic && !f.IsDefined(typeof(SerializeField))) continue;
                        if (!Serializable(f.FieldType)) continue;
                        list.Add(f);
                    }
                return fieldCache[type] = list.ToArray();
            }
        }
        static bool Leaf(Type t) => t.IsPrimitive || t == typeof(string) || t.IsEnum;
        static bool Composite(Type t) =>
            !t.IsAbstract && !t.IsInterface && !typeof(Object).IsAssignableFrom(t) && !t.IsPrimitive && !t.IsEnum && t != typeof(string)
            && (t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t) && !typeof(IEnumerable).IsAssignableFrom(t)
                || t.IsValueType && t.Namespace == "UnityEngine");
        static bool Element(Type t) => Leaf(t) || Composite(t) || typeof(Object).IsAssignableFrom(t);
        static Type ListElement(Type t) =>
            t.IsArray && t.GetArrayRank() == 1 ? t.GetElementType()
            : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
        static bool Serializable(Type t)
        {
            var e = ListElement(t);
            return e != null ? Element(e) && ListElement(e) == null : Element(t);
        }

        static object New(Type t)
        {
            if (t.IsValueType) return Activator.CreateInstance(t);
            var ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
        }

        // ---------- writing ----------
        static void WriteObject(Utf8JsonWriter w, object obj, int depth)
        {
            w.WriteStartObject();
            foreach (var f in Fields(obj.GetType()))
            {
                var e = ListElement(f.FieldType);
                if (e == null && Composite(f.FieldType) && !f.FieldType.IsValueType && depth >= MaxDepth) continue;
                w.WritePropertyName(f.Name);
                WriteValue(w, f.GetValue(obj), f.FieldType, depth);
            }
            w.WriteEndObject();
        }

        static void WriteValue(Utf8JsonWriter w, object v, Type t, int depth)
        {
            var e = ListElement(t);
            if (e != null)
            {
                w.WriteStartArray();
                if (v != null)
                    foreach (var item in (IEnumerable)v)
                    {
                        if (Composite(e) && !e.IsValueType && depth + 1 >= MaxDepth) break;
                        WriteValue(w, item, e, depth + 1);
                    }
                w.WriteEndArray();
                return;
            }
            if (t == typeof(string)) { w.WriteStringValue((string)v ?? ""); return; }
            if (t == typeof(bool)) { w.WriteBooleanValue((bool)v); return; }
            if (t.IsEnum) { w.WriteNumberValue(Convert.ToInt64(v)); return; }
            if (t == typeof(float) || t == typeof(double))
            {
                double d = Convert.ToDouble(v);
                if (double.IsNaN(d) || double.IsInfinity(d)) w.WriteRawValue(double.IsNaN(d) ? "NaN" : d > 0 ? "Infinity" : "-Infinity", true);
                else if (t == typeof(float)) w.WriteNumberValue((float)v);
                else w.WriteNumberValue(d);
                return;
            }
            if (t == typeof(char)) { w.WriteNumberValue((char)v); return; }
            if (t == typeof(ulong)) { w.WriteNumberValue((ulong)v); return; }
            if (t.IsPrimitive) { w.WriteNumberValue(Convert.ToInt64(v)); return; }
            if (typeof(Object).IsAssignableFrom(t))
            {
                w.WriteStartObject();
                w.WriteNumber("instanceID", v is Object o && o != null ? o.GetInstanceID() : 0);
                w.WriteEndObject();
                return;
            }
            WriteObject(w, v ?? New(t), depth + 1);
        }

        // ---------- reading ----------
        static object ReadObject(JsonElement json, object target, Type type, int depth)
        {
            foreach (var f in Fields(type))
            {
                if (!json.TryGetProperty(f.Name, out var value)) continue;
                if (TryRead(value, f.FieldType, f.GetValue(target), depth, out var result)) f.SetValue(target, result);
            }
            return target;
        }

        static bool TryRead(JsonElement json, Type t, object existing, int depth, out object result)
        {
            result = null;
            var e = ListElement(t);
            if (e != null)
            {
                if (json.ValueKind != JsonValueKind.Array) return false;
                var items = new List<object>();
                foreach (var item in json.EnumerateArray())
                    items.Add(TryRead(item, e, null, depth + 1, out var r) ? r : e.IsValueType ? Activator.CreateInstance(e) : Composite(e) ? New(e) : null);
                if (t.IsArray)
                {
                    var arr = Array.CreateInstance(e, items.Count);
                    for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i);
                    result = arr;
                }
                else
                {
                    var list = (IList)Activator.CreateInstance(t);
                    foreach (var item in items) list.Add(item);
                    result = list;
                }
                return true;
            }
            switch (json.ValueKind)
            {
                case JsonValueKind.String:
                    if (t == typeof(string)) { result = json.GetString(); return true; }
                    if (t.IsEnum && Enum.TryParse(t, json.GetString(), out var en)) { result = en; return true; }
                    return false;
                case JsonValueKind.True:
                case JsonValueKind.False:
                    if (t != typeof(bool)) return false;
                    result = json.GetBoolean(); return true;
                case JsonValueKind.Number:
                    if (t.IsEnum) { result = Enum.ToObject(t, json.TryGetInt64(out var l) ? l : (long)json.GetDouble()); return true; }
                    if (t == typeof(float)) { result = (float)json.GetDouble(); return true; }
                    if (t == typeof(double)) { result = json.GetDouble(); return true; }
                    if (t == typeof(bool)) { result = json.GetDouble() != 0; return true; }
                    if (t == typeof(ulong)) { result = json.TryGetUInt64(out var u) ? u : (ulong)json.GetDouble(); return true; }
                    if (t.IsPrimitive) { result = Convert.ChangeType(json.TryGetInt64(out var n) ? n : (long)json.GetDouble(), t); return true; }
                    return false;
                case JsonValueKind.Object:
                    if (!Composite(t) || depth >= MaxDepth) return false;
                    result = ReadObject(json, existing ?? New(t), t, depth + 1);
                    return true;
                default:
                    return false;
            }
        }
    }
}
