// Stand-in for the Unity engine core (UnityEngine.Object): identity, names, destroyed-equals-null,
// Instantiate (tree copy with reference remapping), Destroy/DestroyImmediate, DontDestroyOnLoad, FindObject(s)OfType.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public class Object
    {
        static int nextId;
        internal readonly int instanceId = ++nextId;
        internal bool destroyed;
        string objName;

        public HideFlags hideFlags { get; set; }

        public string name
        {
            get { return this is Component c && c.gameObject != null ? c.gameObject.name : objName; }
            set { if (this is Component c && c.gameObject != null) c.gameObject.name = value; else objName = value; }
        }

        public int GetInstanceID() { return instanceId; }

        public override string ToString() { return IsAlive(this) ? (name ?? "") + " (" + GetType().FullName + ")" : "null"; }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && !IsAlive(this); }
        public override int GetHashCode() { return instanceId; }

        internal static bool IsAlive(Object o) { return (object)o != null && !o.destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = !IsAlive(a), bn = !IsAlive(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return IsAlive(o); }

        // ---- Instantiate ----
        public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null, false, default, default, false); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return Instantiate(original, parent, false); }
        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object { return (T)Clone(original, parent, instantiateInWorldSpace, default, default, false); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Clone(original, null, false, position, rotation, true); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Clone(original, parent, false, position, rotation, true); }
        public static Object Instantiate(Object original) { return Clone(original, null, false, default, default, false); }
        public static Object Instantiate(Object original, Transform parent) { return Clone(original, parent, false, default, default, false); }
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return Clone(original, parent, instantiateInWorldSpace, default, default, false); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Clone(original, null, false, position, rotation, true); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return Clone(original, parent, false, position, rotation, true); }

        static Object Clone(Object original, Transform parent, bool worldStays, Vector3 pos, Quaternion rot, bool usePose)
        {
            if (!IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, new Dictionary<object, object>());
                copy.AfterClone(original.objName + "(Clone)");
                return copy;
            }
            GameObject srcGo = original is Component comp ? comp.gameObject : original as GameObject;
            if (srcGo == null) throw new ArgumentException("Cannot instantiate " + original.GetType().Name);

            var map = new Dictionary<object, object>();
            GameObject root;
            using (Engine.DeferLifecycle())
            {
                root = CloneTree(srcGo, map);
                root.name = srcGo.name + "(Clone)";
                var t = root.transform;
                int scene = parent != null ? parent.gameObject.sceneHandle : Engine.NewObjectScene();
                root.SetSceneRecursive(scene);
                if (parent != null) t.SetParent(parent, worldStays);
                if (usePose) { t.position = pos; t.rotation = rot; }
                foreach (var kv in map)
                    if (kv.Key is Component src && !(src is Transform)) CopyFields(src, (Component)kv.Value, map);
                    else if (kv.Key is Transform st) ((Transform)kv.Value).CopyExtraFrom(st, map);
                if (root.activeInHierarchy) Engine.HierarchyActiveChanged(root, true);
            }
            if (original is GameObject) return root;
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name, src.transform is RectTransform);
            map[src] = go;
            go.activeSelfField = src.activeSelfField;
            go.tag = src.tag; go.layer = src.layer; go.isStatic = src.isStatic; go.hideFlags = src.hideFlags;
            var st = src.transform; var t = go.transform;
            t.localPositionField = st.localPositionField; t.localRotationField = st.localRotationField; t.localScaleField = st.localScaleField;
            map[st] = t;
            foreach (var c in src.components.ToArray())
            {
                if (c is Transform || c.destroyed) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                go.AttachComponent(nc);
                map[c] = nc;
            }
            foreach (var child in st.children.ToArray())
            {
                var cgo = CloneTree(child.gameObject, map);
                cgo.transform.AttachToParent(t);
            }
            return go;
        }

        static readonly Type[] engineBaseTypes = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject) };

        // Copies the instance fields (whole type hierarchy below the engine base classes); references into the copied tree are
        // remapped. Values, strings and object references are always copied; other reference-type fields (lists, nested classes)
        // only when the engine would serialize them, so private caches, collections and events stay the copy's own fresh ones.
        internal static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            (src as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            var serialized = new HashSet<FieldInfo>(SerializedFields.Fields(src.GetType()));
            for (var type = src.GetType(); type != null && Array.IndexOf(engineBaseTypes, type) < 0 && type != typeof(object); type = type.BaseType)
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var ft = f.FieldType;
                    // Every value-type, string and Object field is copied, private non-serialized
                    // ones included, and so are all fields of nested serializable classes. Unity's
                    // Instantiate copies only serialized fields.
                    if (ft.IsValueType || ft == typeof(string) || typeof(Object).IsAssignableFrom(ft) || serialized.Contains(f))
                        f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
                }
            (dst as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }

        internal static object CopyValue(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum) return v;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            if (depth > 8) return v;
            var type = v.GetType();
            // Every UnityEvent gets a fresh, empty instance in the copy, whereas Unity's
            // Instantiate copies a serialized event's persistent listeners.
            if (v is Events.UnityEventBase) return Activator.CreateInstance(type, true);
            if (v is Array arr)
            {
                var na = Array.CreateInstance(type.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) na.SetValue(CopyValue(arr.GetValue(i), map, depth + 1), i);
                return na;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(type);
                foreach (var e in (IList)v) nl.Add(CopyValue(e, map, depth + 1));
                return nl;
            }
            if (type.IsSerializable && !typeof(Delegate).IsAssignableFrom(type) && !type.IsValueType && type.Namespace != "System" && !(type.Namespace ?? "").StartsWith("System."))
            {
                var copy = RuntimeHelpers.GetUninitializedObject(type);
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        f.SetValue(copy, CopyValue(f.GetValue(v), map, depth + 1));
                return copy;
            }
            return v;
        }

        // ---- Destroy ----
        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (!IsAlive(obj)) return;
            Engine.QueueDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
        /// <summary>
        /// allowDestroyingAssets is ignored here, whereas Unity refuses to destroy an asset unless
        /// it is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (!IsAlive(obj)) return;
            if (obj is GameObject go) go.DestroyTree();
            else if (obj is Transform tr) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            else if (obj is Component c) c.DestroyComponent();
            else if (obj is ScriptableObject so) so.DestroySO();
            else obj.destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target is Component c ? c.gameObject : target as GameObject;
            if (go == null) return;
            if (go.transform.parent != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
            go.SetSceneRecursive(Engine.DontDestroySceneHandle);
        }

        // ---- Find ----
        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T), false); }
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object { return (T)FindObjectOfType(typeof(T), includeInactive); }
        public static Object FindObjectOfType(Type type) { return FindObjectOfType(type, false); }
        public static Object FindObjectOfType(Type type, bool includeInactive)
        {
            foreach (var o in Engine.FindObjects(type, includeInactive, false)) return o;
            return null;
        }
        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType<T>(false); }
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            var list = new List<T>();
            foreach (var o in Engine.FindObjects(typeof(T), includeInactive, false)) list.Add((T)o);
            return list.ToArray();
        }
        public static Object[] FindObjectsOfType(Type type) { return FindObjectsOfType(type, false); }
        public static Object[] FindObjectsOfType(Type type, bool includeInactive) { return new List<Object>(Engine.FindObjects(type, includeInactive, false)).ToArray(); }
    }
}
