// Stand-in for Unity's serializer (UnityEngine): which fields are serialized, Instantiate's cloning of a
// hierarchy, "never null" serialized fields, and JsonUtility (with System.Text.Json's reader and writer).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>Unity's serialization rules, and Instantiate.</summary>
    static class Cloner
    {
        static readonly Dictionary<Type, FieldInfo[]> cache = new Dictionary<Type, FieldInfo[]>();
        const int MaxDepth = 10;

        /// <summary>Public or [SerializeField] instance fields of a serializable type, base class fields first.</summary>
        internal static FieldInfo[] Fields(Type type)
        {
            if (cache.TryGetValue(type, out var fields)) return fields;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                var own = new List<FieldInfo>();
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)) && Serializable(f.FieldType))
                        own.Add(f);
                own.Sort((a, b) => a.MetadataToken.CompareTo(b.MetadataToken));
                list.InsertRange(0, own);
            }
            return cache[type] = list.ToArray();
        }

        internal static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            var item = Item(t);
            // Unlike Unity, which doesn't serialize multidimensional arrays, this stub treats an
            // array such as int[,] as serializable, because Item gives its element type.
            if (item != null) return Item(item) == null && Serializable(item);
            return Custom(t);
        }

        /// <summary>A [Serializable] class or struct of the game or the engine (not a delegate or a System type).</summary>
        static bool Custom(Type t) => t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract
            && !typeof(Delegate).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly;

        /// <summary>The item type of an array or List&lt;T&gt;, else null.</summary>
        internal static Type Item(Type t) => t.IsArray ? t.GetElementType()
            : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

        static object New(Type t) => t.IsValueType ? Activator.CreateInstance(t) : Activator.CreateInstance(t, true);

        /// <summary>An empty value for a serialized field that is null: "", an empty array or list, a new object.</summary>
        static object Empty(Type t, int depth)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (Item(t) != null || Custom(t) && !t.IsValueType)
            {
                var o = New(t);
                Normalize(o, t, depth + 1);
                return o;
            }
            return null;
        }

        /// <summary>Fills null serialized fields with empty values, recursively into serializable structs and classes.</summary>
        internal static void Normalize(object obj, Type type, int depth)
        {
            if (depth > MaxDepth) return;
            foreach (var f in Fields(type))
            {
                var t = f.FieldType;
                var v = f.GetValue(obj);
                if (v == null) f.SetValue(obj, Empty(t, depth));
                else if (Custom(t)) { Normalize(v, t, depth + 1); if (t.IsValueType) f.SetValue(obj, v); }
            }
        }

        /// <summary>Instantiate: a GameObject or a Component's GameObject is cloned with its whole hierarchy;
        /// another object (ScriptableObject, Sprite...) is copied field by field.</summary>
        internal static Object Instantiate(Object original, Transform parent, bool place, Vector3 position)
        {
            if (original is null || original.destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            if (!(original is GameObject) && !(original is Component))
            {
                var copy = (Object)New(original.GetType());
                Copy(original, copy, original.GetType(), map, 0);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var source = original as GameObject ?? ((Component)original).gameObject;
            var root = Shell(source, map);
            foreach (var pair in map)
                if (pair.Key is Component c)
                {
                    Copy(c, pair.Value, c.GetType(), map, 0);
                    if (c is Behaviour b) ((Behaviour)pair.Value).m_Enabled = b.m_Enabled;
                }
            root.name = source.name + "(Clone)";
            if (parent is null)
            {
                Engine.roots.Add(root);
                root.transform.localPos = place ? position : source.transform.position;
                root.transform.localEuler = source.transform.eulerAngles;
            }
            else
            {
                root.transform.parentT = parent;
                parent.kids.Add(root.transform);
                if (place) root.transform.position = position;
            }
            if (place) root.transform.localEuler = Vector3.zero;
            if (root.activeInHierarchy) Engine.Activation(root, true);
            return map[original];
        }

        /// <summary>New objects and components for the hierarchy, without messages; map holds original to clone.</summary>
        static GameObject Shell(GameObject source, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(true) { name = source.name, self = source.self };
            map[source] = clone;
            foreach (var c in source.components)
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                clone.Attach(copy);
                map[c] = copy;
            }
            foreach (var k in source.transform.kids)
            {
                var child = Shell(k.gameObject, map);
                child.transform.parentT = clone.transform;
                clone.transform.kids.Add(child.transform);
            }
            return clone;
        }

        static void Copy(object from, object to, Type type, Dictionary<Object, Object> map, int depth)
        {
            foreach (var f in Fields(type)) f.SetValue(to, Value(f.GetValue(from), f.FieldType, map, depth));
        }

        /// <summary>A serialized value for the clone: references into the cloned hierarchy point to their clones.</summary>
        static object Value(object v, Type t, Dictionary<Object, Object> map, int depth)
        {
            if (typeof(Object).IsAssignableFrom(t)) return v is Object o && map.TryGetValue(o, out var m) ? m : v;
            if (v == null) return Empty(t, depth);
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || depth > MaxDepth) return v;
            var item = Item(t);
            if (t.IsArray)
            {
                var a = (Array)v;
                var r = Array.CreateInstance(item, a.Length);
                for (int i = 0; i < a.Length; i++) r.SetValue(Value(a.GetValue(i), item, map, depth + 1), i);
                return r;
            }
            if (item != null)
            {
                var r = (IList)New(t);
                foreach (var x in (IList)v) r.Add(Value(x, item, map, depth + 1));
                return r;
            }
            var copy = New(t);
            Copy(v, copy, t, map, depth + 1);
            return copy;
        }
    }

    /// <summary>Unity's JSON: public and [SerializeField] fields only (no properties or delegates); a null string
    /// is written "", a null list or array [], enums as numbers, object references as {"instanceID":n}.</summary>
    public static class JsonUtility
    {
        public static string ToJson(object obj)
        {
            if (obj == null) return "";
            var stream = new MemoryStream();
            using (var w = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                WriteObject(w, obj, obj.GetType(), 0);
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        static IEnumerable<FieldInfo> Fields(Type t)
        {
            foreach (var f in Cloner.Fields(t))
                if (!typeof(Object).IsAssignableFrom(f.DeclaringType) || f.DeclaringType.IsSubclassOf(typeof(MonoBehaviour)) || f.DeclaringType.IsSubclassOf(typeof(ScriptableObject)))
                    yield return f;
        }

        static void WriteObject(Utf8JsonWriter w, object obj, Type t, int depth)
        {
            w.WriteStartObject();
            if (depth <= 10)
                foreach (var f in Fields(t))
                {
                    w.WritePropertyName(f.Name);
                    Write(w, obj == null ? null : f.GetValue(obj), f.FieldType, depth + 1);
                }
            w.WriteEndObject();
        }

        static void Write(Utf8JsonWriter w, object v, Type t, int depth)
        {
            var item = Cloner.Item(t);
            if (t == typeof(string)) w.WriteStringValue((string)v ?? "");
            else if (t == typeof(bool)) w.WriteBooleanValue((bool)v);
            else if (t == typeof(float)) w.WriteNumberValue((float)v);
            else if (t == typeof(double)) w.WriteNumberValue((double)v);
            else if (t.IsPrimitive || t.IsEnum) w.WriteNumberValue(Convert.ToInt64(v));
            else if (typeof(Object).IsAssignableFrom(t))
            {
                w.WriteStartObject();
                w.WriteNumber("instanceID", v is Object o && o ? o.GetInstanceID() : 0);
                w.WriteEndObject();
            }
            else if (item != null)
            {
                w.WriteStartArray();
                if (v != null) foreach (var x in (IEnumerable)v) Write(w, x, item, depth);
                w.WriteEndArray();
            }
            else WriteObject(w, v, t, depth);
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        /// <summary>A new object of that type with the fields the JSON names; the others keep their defaults.</summary>
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            // Unity throws an ArgumentException when FromJson is asked for a MonoBehaviour or
            // ScriptableObject type; this stub creates the instance anyway.
            object obj = type.IsValueType ? Activator.CreateInstance(type) : Activator.CreateInstance(type, true);
            FromJsonOverwrite(json, obj);
            return obj;
        }

        /// <summary>Sets the fields the JSON names on an existing object; the others are left as they are.</summary>
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            using var doc = JsonDocument.Parse(json);
            ReadObject(doc.RootElement, objectToOverwrite, objectToOverwrite.GetType());
        }

        static void ReadObject(JsonElement e, object obj, Type t)
        {
            // If the JSON root is not an object, such as a top-level array, this stub silently
            // sets nothing, while Unity throws an ArgumentException saying the JSON must represent
            // an object type.
            if (e.ValueKind != JsonValueKind.Object) return;
            foreach (var f in Fields(t))
                if (e.TryGetProperty(f.Name, out var p)) f.SetValue(obj, Read(p, f.FieldType, f.GetValue(obj)));
        }

        static object Read(JsonElement p, Type t, object current)
        {
            var item = Cloner.Item(t);
            switch (p.ValueKind)
            {
                case JsonValueKind.String when t == typeof(string): return p.GetString();
                case JsonValueKind.Null when t == typeof(string): return "";
                case JsonValueKind.True: case JsonValueKind.False: return t == typeof(bool) ? p.GetBoolean() : current;
                case JsonValueKind.Number when t.IsEnum: return Enum.ToObject(t, p.GetInt64());
                case JsonValueKind.Number when t.IsPrimitive: return Convert.ChangeType(p.TryGetInt64(out long l) ? l : p.GetDouble(), t);
                case JsonValueKind.Array when item != null:
                    var list = new List<object>();
                    foreach (var x in p.EnumerateArray()) list.Add(Read(x, item, item.IsValueType ? Activator.CreateInstance(item) : null));
                    if (t.IsArray)
                    {
                        var a = Array.CreateInstance(item, list.Count);
                        for (int i = 0; i < list.Count; i++) a.SetValue(list[i], i);
                        return a;
                    }
                    var r = (IList)Activator.CreateInstance(t);
                    foreach (var x in list) r.Add(x);
                    return r;
                case JsonValueKind.Object when !typeof(Object).IsAssignableFrom(t) && item == null && !t.IsPrimitive:
                    var obj = current ?? Activator.CreateInstance(t, true);
                    ReadObject(p, obj, t);
                    return obj;
            }
            return current;
        }
    }
}
