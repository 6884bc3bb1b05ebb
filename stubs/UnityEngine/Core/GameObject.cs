// Stand-in for the Unity engine core (UnityEngine.GameObject): components, activation with the
// Awake/OnEnable/OnDisable lifecycle, tags, Find*, SendMessage/BroadcastMessage/SendMessageUpwards.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfField = true;
        internal int sceneHandle;
        Transform transformField;
        string tagField = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (var t in components) AddComponent(t);
        }
        internal GameObject(string name, bool rect)
        {
            this.name = name;
            sceneHandle = Engine.NewObjectScene();
            Engine.Register(this);
            transformField = rect ? new RectTransform() : new Transform();
            AttachComponent(transformField);
        }

        public Transform transform { get { return transformField; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any string is accepted as a tag here, and null becomes Untagged; Unity rejects a tag
        /// that is not defined in its tag manager.
        /// </summary>
        public string tag { get { return tagField; } set { tagField = value ?? "Untagged"; } }
        /// <summary>
        /// Any int is stored as the layer here, while Unity rejects values outside 0 to 31.
        /// </summary>
        public int layer { get; set; }
        public bool isStatic { get; set; }
        public bool activeSelf { get { return activeSelfField; } }
        public bool activeInHierarchy { get { return sceneHandle != 0 && ActiveChain; } }
        internal bool ActiveChain
        {
            get { for (var t = transformField; t != null; t = t.parentField) if (!t.gameObject.activeSelfField) return false; return true; }
        }
        internal bool IsPrefab { get { return sceneHandle == 0; } }
        public Scene scene { get { return new Scene(sceneHandle); } }

        /// <summary>
        /// An undefined tag is compared like any other string here and simply gives false, while
        /// Unity reports an error for it.
        /// </summary>
        public bool CompareTag(string tag) { return tagField == tag; }

        public void SetActive(bool value)
        {
            if (activeSelfField == value) return;
            bool before = activeInHierarchy;
            activeSelfField = value;
            bool after = activeInHierarchy;
            if (before != after) Engine.HierarchyActiveChanged(this, after);
        }

        internal void AttachComponent(Component c)
        {
            c.gameObjectField = this;
            components.Add(c);
            if (c is MonoBehaviour mb && !IsPrefab) Engine.RegisterBehaviour(mb);
        }

        // Adding a RectTransform turns the object's Transform into one, keeping pose and hierarchy.
        RectTransform ReplaceTransform()
        {
            var old = transformField;
            var rt = new RectTransform { localPositionField = old.localPositionField, localRotationField = old.localRotationField, localScaleField = old.localScaleField };
            rt.gameObjectField = this;
            var p = old.parentField;
            if (p != null) { int i = p.children.IndexOf(old); p.children[i] = rt; rt.parentField = p; }
            foreach (var ch in old.children) { ch.parentField = rt; rt.children.Add(ch); }
            components[components.IndexOf(old)] = rt;
            old.destroyed = true;
            transformField = rt;
            return rt;
        }

        internal void SetSceneRecursive(int handle)
        {
            sceneHandle = handle;
            if (handle != 0) foreach (var c in components) if (c is MonoBehaviour mb) Engine.RegisterBehaviour(mb);
            foreach (var c in transformField.children) c.gameObject.SetSceneRecursive(handle);
        }

        // ---- components ----
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type componentType)
        {
            if (componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType))
            { Debug.LogError("AddComponent: '" + componentType.Name + "' is not a concrete Component type."); return null; }
            foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && !req.IsAbstract && GetComponent(req) == null) AddComponent(req);
            if (typeof(Transform).IsAssignableFrom(componentType))
                return componentType.IsInstanceOfType(transformField) ? transformField : componentType == typeof(RectTransform) ? ReplaceTransform() : null;
            var c = (Component)Activator.CreateInstance(componentType, true);
            if (c is MonoBehaviour) SerializedFields.InitFields(c);
            AttachComponent(c);
            if (activeInHierarchy) Engine.Activate(c);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            foreach (var c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public Component GetComponent(string type)
        {
            foreach (var c in components) if (!c.destroyed && c.GetType().Name == type) return c;
            return null;
        }
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public bool TryGetComponent(Type type, out Component component) { component = GetComponent(type); return component != null; }

        public T[] GetComponents<T>() { var l = new List<T>(); GetComponents(l); return l.ToArray(); }
        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (var c in components) if (!c.destroyed && c is T t) results.Add(t);
        }
        public Component[] GetComponents(Type type)
        {
            var l = new List<Component>();
            foreach (var c in components) if (!c.destroyed && type.IsInstanceOfType(c)) l.Add(c);
            return l.ToArray();
        }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
        public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !ActiveChain) return null;
            var c = GetComponent(type);
            if (c != null) return c;
            foreach (var ch in transformField.children)
            {
                c = ch.gameObject.GetComponentInChildren(type, includeInactive);
                if (c != null) return c;
            }
            return null;
        }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { var l = new List<T>(); GetComponentsInChildren(includeInactive, l); return l.ToArray(); }
        public void GetComponentsInChildren<T>(List<T> results) { GetComponentsInChildren(false, results); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            CollectInChildren(includeInactive, results);
        }
        void CollectInChildren<T>(bool includeInactive, List<T> results)
        {
            if (!includeInactive && !activeSelfField) return;
            foreach (var c in components) if (!c.destroyed && c is T t) results.Add(t);
            foreach (var ch in transformField.children) ch.gameObject.CollectInChildren(includeInactive, results);
        }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            var l = new List<Component>();
            if (includeInactive || ActiveChain) CollectInChildren(includeInactive, l);
            return l.FindAll(c => type.IsInstanceOfType(c)).ToArray();
        }

        public T GetComponentInParent<T>() { return GetComponentInParent<T>(false); }
        public T GetComponentInParent<T>(bool includeInactive) { return (T)(object)GetComponentInParent(typeof(T), includeInactive); }
        public Component GetComponentInParent(Type type) { return GetComponentInParent(type, false); }
        public Component GetComponentInParent(Type type, bool includeInactive)
        {
            for (var t = transformField; t != null; t = t.parentField)
            {
                if (!includeInactive && !t.gameObject.ActiveChain) continue;
                var c = t.gameObject.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }
        public T[] GetComponentsInParent<T>() { return GetComponentsInParent<T>(false); }
        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            var l = new List<T>();
            for (var t = transformField; t != null; t = t.parentField)
            {
                if (!includeInactive && !t.gameObject.ActiveChain) continue;
                foreach (var c in t.gameObject.components) if (!c.destroyed && c is T x) l.Add(x);
            }
            return l.ToArray();
        }

        // ---- messages ----
        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!Deliver(methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        public void SendMessageUpwards(string methodName) { SendMessageUpwards(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessageUpwards(string methodName, object value) { SendMessageUpwards(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessageUpwards(string methodName, SendMessageOptions options) { SendMessageUpwards(methodName, null, options); }
        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
        {
            bool any = false;
            for (var t = transformField; t != null; t = t.parentField) any |= t.gameObject.Deliver(methodName, value);
            if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string methodName, object parameter) { BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            if (!Broadcast(methodName, parameter) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
        }
        bool Broadcast(string methodName, object value)
        {
            bool any = Deliver(methodName, value);
            foreach (var ch in transformField.children.ToArray()) any |= ch.gameObject.Broadcast(methodName, value);
            return any;
        }

        // Calls methodName (any visibility, base classes too; no parameter or one) on every MonoBehaviour of an active object.
        internal bool Deliver(string methodName, object value)
        {
            if (destroyed || !activeInHierarchy) return false;
            bool any = false;
            foreach (var c in components.ToArray())
            {
                if (!(c is MonoBehaviour) || c.destroyed) continue;
                var m = Engine.FindMessage(c.GetType(), methodName, value);
                if (m == null) continue;
                any = true;
                Engine.Invoke(c, m, m.GetParameters().Length == 0 ? null : new[] { value });
            }
            return any;
        }

        // ---- find ----
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            var path = name.TrimStart('/');
            int slash = path.IndexOf('/');
            string first = slash < 0 ? path : path.Substring(0, slash);
            foreach (var go in Engine.LiveGameObjects())
            {
                if (!go.activeInHierarchy || go.name != first) continue;
                if (name.StartsWith("/") && go.transform.parent != null) continue;
                if (slash < 0) return go;
                var t = go.transform.Find(path.Substring(slash + 1));
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }
        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
        /// <summary>
        /// An undefined tag finds nothing here and returns null, unlike Unity, which throws for a
        /// tag that is not defined; FindGameObjectsWithTag below behaves the same way and returns
        /// an empty array.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (var go in Engine.LiveGameObjects()) if (go.activeInHierarchy && go.tagField == tag) return go;
            return null;
        }
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            var l = new List<GameObject>();
            foreach (var go in Engine.LiveGameObjects()) if (go.activeInHierarchy && go.tagField == tag) l.Add(go);
            return l.ToArray();
        }

        // ---- destruction ----
        internal void DestroyTree()
        {
            if (destroyed) return;
            if (activeInHierarchy) Engine.HierarchyActiveChanged(this, false, true);
            DestroyRecursive(false);
            DestroyRecursive(true);
            transformField.DetachFromParent();
        }
        // Like the engine: OnDestroy runs over the whole tree first, then every object reads as destroyed.
        void DestroyRecursive(bool mark)
        {
            foreach (var ch in transformField.children.ToArray()) ch.gameObject.DestroyRecursive(mark);
            foreach (var c in components.ToArray()) if (!c.destroyed && !(c is Transform)) { if (mark) c.MarkDestroyed(); else c.SendDestroyMessages(); }
            if (!mark) return;
            transformField.destroyed = true;
            destroyed = true;
            Engine.Unregister(this);
        }
    }
}
