// Stand-in for UnityEngine.JsonUtility with the engine's serialization rules: public and [SerializeField] instance
// fields of [Serializable] classes/structs (base class fields first), arrays, List<T>, nested serializable types,
// enums as ints, engine structs (Vector3, Color, ...) by their x/y/z/w or r/g/b/a fields; no properties, no dictionaries.
// A class read back without a parameterless constructor is built without calling one, as the engine does.
// Also fills null serializable fields (strings, lists, arrays, nested classes, UnityEvents) of new components, as the engine's deserialization does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine.Serialization;

namespace UnityEngine
{
    internal static class SerializedFields
    {
        static readonly Type[] engineBase = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject) };

        // Serialized fields in the engine's order: base class fields first.
        static readonly Dictionary<Type, List<FieldInfo>> cache = new Dictionary<Type, List<FieldInfo>>();
        internal static List<FieldInfo> Fields(Type type)
        {
            lock (cache)
            {
                if (!cache.TryGetValue(type, out var l)) cache[type] = l = FindFields(type);
                return l;
            }
        }
        static List<FieldInfo> FindFields(Type type)
        {
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(ValueType) && Array.IndexOf(engineBase, t) < 0; t = t.BaseType) chain.Insert(0, t);
            var list = new List<FieldInfo>();
            foreach (var t in chain)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializable(f.FieldType, 0))
                        list.Add(f);
            return list;
        }

        internal static bool IsSerializable(Type t, int depth)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (depth > 0 && (t.IsArray || IsList(t))) return false;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType(), depth + 1);
            if (IsList(t)) return IsSerializable(t.GetGenericArguments()[0], depth + 1);
            if (t.IsAbstract || t.IsInterface || t.IsGenericTypeDefinition || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.Namespace == "System" || (t.Namespace ?? "").StartsWith("System.")) return false;
            if (t.IsValueType && t.Namespace == "UnityEngine") return true;
            return t.IsSerializable;
        }
        internal static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

        // Gives null serialized fields the empty value the engine's deserializer would create.
        internal static void InitFields(object o) { InitFields(o, 0); }
        static void InitFields(object o, int depth)
        {
            if (depth > 7) return;
            foreach (var f in Fields(o.GetType()))
            {
                if (f.FieldType.IsValueType || typeof(Object).IsAssignableFrom(f.FieldType) || f.GetValue(o) != null) continue;
                var v = NewEmpty(f.FieldType);
                if (v == null) continue;
                if (!(v is string) && !(v is IList)) InitFields(v, depth + 1);
                f.SetValue(o, v);
            }
        }
        internal static object NewEmpty(Type t)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return null;
            try { return Activator.CreateInstance(t, true); } catch (Exception) { return null; }
        }
    }

    public static class JsonUtility
    {
        public static string ToJson(object obj) { return ToJson(obj, false); }
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            using (var ms = new MemoryStream())
            {
                using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Indented = prettyPrint, IndentSize = 4, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                    WriteObject(w, obj, 0);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        static void WriteObject(Utf8JsonWriter w, object obj, int depth)
        {
            (obj as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            w.WriteStartObject();
            if (depth < 10)
                foreach (var f in SerializedFields.Fields(obj.GetType()))
                {
                    w.WritePropertyName(f.Name);
                    WriteValue(w, f.FieldType, f.GetValue(obj), depth);
                }
            w.WriteEndObject();
        }

        static void WriteValue(Utf8JsonWriter w, Type t, object v, int depth)
        {
            if (t == typeof(string)) { w.WriteStringValue((string)v ?? ""); return; }
            if (t == typeof(bool)) { w.WriteBooleanValue((bool)v); return; }
            if (t.IsEnum) { w.WriteNumberValue(Convert.ToInt64(v)); return; }
            if (t == typeof(float) || t == typeof(double))
            {
                double d = Convert.ToDouble(v);
                if (double.IsNaN(d) || double.IsInfinity(d)) w.WriteStringValue(d.ToString(System.Globalization.CultureInfo.InvariantCulture));
                else if (t == typeof(float)) w.WriteNumberValue((float)v); else w.WriteNumberValue(d);
                return;
            }
            if (t == typeof(ulong)) { w.WriteNumberValue((ulong)v); return; }
            if (t == typeof(char)) { w.WriteNumberValue((char)v); return; }
            if (t.IsPrimitive) { w.WriteNumberValue(Convert.ToInt64(v)); return; }
            if (typeof(Object).IsAssignableFrom(t))
            {
                w.WriteStartObject(); w.WriteNumber("instanceID", v is Object o && o ? o.GetInstanceID() : 0); w.WriteEndObject();
                return;
            }
            if (t.IsArray || SerializedFields.IsList(t))
            {
                var et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                w.WriteStartArray();
                if (v != null) foreach (var e in (IEnumerable)v) WriteValue(w, et, e, depth + 1);
                w.WriteEndArray();
                return;
            }
            WriteObject(w, v ?? SerializedFields.NewEmpty(t) ?? new object(), depth + 1);
        }

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            var obj = Activator.CreateInstance(type, true);
            return ReadObject(Parse(json), obj, 0);
        }
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json)) return;
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            ReadObject(Parse(json), objectToOverwrite, 0);
        }

        static JsonObject Parse(string json)
        {
            var n = JsonNode.Parse(json, null, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
            if (n is JsonObject o) return o;
            throw new ArgumentException("JSON parse error: the root is not an object.");
        }

        static object ReadObject(JsonObject j, object obj, int depth)
        {
            foreach (var f in SerializedFields.Fields(obj.GetType()))
            {
                if (!j.TryGetPropertyValue(f.Name, out var node))
                {
                    bool found = false;
                    foreach (FormerlySerializedAsAttribute a in f.GetCustomAttributes(typeof(FormerlySerializedAsAttribute), false))
                        if (j.TryGetPropertyValue(a.oldName, out node)) { found = true; break; }
                    if (!found) continue;
                }
                // In this stub, reading JSON skips fields whose type derives from Object, so they
                // keep their current value. Unity writes such fields as an instanceID handle, and
                // that handle can be read back into the reference within the same session.
                if (typeof(Object).IsAssignableFrom(f.FieldType)) continue;
                if (TryRead(node, f.FieldType, f.GetValue(obj), depth, out var v)) f.SetValue(obj, v);
            }
            (obj as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            return obj;
        }

        static bool TryRead(JsonNode node, Type t, object current, int depth, out object value)
        {
            value = null;
            if (node == null) { if (t.IsValueType) return false; value = t == typeof(string) ? null : current; return t == typeof(string); }
            try
            {
                if (node is JsonValue jv)
                {
                    var e = jv.GetValue<JsonElement>();
                    if (t == typeof(string)) { value = e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText(); return true; }
                    if (t == typeof(bool)) { value = e.ValueKind == JsonValueKind.True || (e.ValueKind == JsonValueKind.Number && e.GetDouble() != 0); return e.ValueKind != JsonValueKind.String; }
                    double d = e.ValueKind == JsonValueKind.String ? double.Parse(e.GetString(), System.Globalization.CultureInfo.InvariantCulture)
                        : e.ValueKind == JsonValueKind.True ? 1 : e.ValueKind == JsonValueKind.False ? 0 : e.GetDouble();
                    if (t.IsEnum) { value = Enum.ToObject(t, (long)d); return true; }
                    if (t == typeof(ulong)) { value = e.ValueKind == JsonValueKind.Number && e.TryGetUInt64(out var u) ? u : (ulong)d; return true; }
                    if (t == typeof(long)) { value = e.ValueKind == JsonValueKind.Number && e.TryGetInt64(out var l) ? l : (long)d; return true; }
                    if (t.IsPrimitive) { value = Convert.ChangeType(t == typeof(float) || t == typeof(double) ? d : Math.Truncate(d), t, System.Globalization.CultureInfo.InvariantCulture); return true; }
                    return false;
                }
                if (node is JsonArray ja && (t.IsArray || SerializedFields.IsList(t)))
                {
                    var et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                    var items = new List<object>();
                    foreach (var item in ja)
                        items.Add(TryRead(item, et, null, depth + 1, out var iv) ? iv : (et.IsValueType ? Activator.CreateInstance(et) : null));
                    if (t.IsArray)
                    {
                        var arr = Array.CreateInstance(et, items.Count);
                        for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i);
                        value = arr;
                    }
                    else { var list = (IList)Activator.CreateInstance(t); foreach (var i in items) list.Add(i); value = list; }
                    return true;
                }
                if (node is JsonObject jo && !t.IsArray && !SerializedFields.IsList(t) && depth < 10)
                {
                    var target = current ?? SerializedFields.NewEmpty(t) ?? System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
                    value = ReadObject(jo, target, depth + 1);
                    return true;
                }
            }
            catch (Exception) { }
            return false;
        }
    }
}
