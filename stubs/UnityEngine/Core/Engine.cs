// Stand-in for the Unity player loop: the host drives frames with Engine.Step/Run. Holds the live objects,
// runs the lifecycle (Awake/OnEnable/Start/FixedUpdate/Update/LateUpdate/OnGUI/OnDisable/OnDestroy) in
// [DefaultExecutionOrder] then creation order, coroutines, Invoke timers, the animators' step and
// end-of-frame destroys.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>
        /// Each Step passes this fixed amount to Time.Advance, whatever wall-clock time went by,
        /// unlike Unity, whose frame time is measured.
        /// </summary>
        public static float FrameDelta = 1f / 60f;
        public static bool QuitRequested { get; private set; }
        public static Dictionary<string, Action> SceneBuilders = new Dictionary<string, Action>();
        public static List<string> BuildScenes = new List<string>();
        internal static event Action OnFixedStep;

        internal const int DontDestroySceneHandle = 1;
        internal static bool InFrame;
        static readonly List<GameObject> gameObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static bool behavioursDirty;
        internal static readonly List<ScriptableObject> scriptableObjects = new List<ScriptableObject>();
        static int deferDepth;
        static readonly List<Component> deferred = new List<Component>();
        internal static int buildingScene;
        static bool initializersRun, afterSceneInitializersRun;

        public static GameObject NewPrefab(string name)
        {
            var go = new GameObject(name);
            go.SetSceneRecursive(0);
            return go;
        }

        public static void Run(int frames)
        {
            for (int i = 0; i < frames && !QuitRequested; i++) Step();
        }

        public static void Step()
        {
            RunInitializers(false);
            InFrame = true;
            try
            {
                SceneManager.ProcessPendingAsync();
                Time.Advance(FrameDelta);
                Input.NewFrame();
                CallStarts();
                // This stub runs exactly one fixed step per frame, and none when deltaTime is 0,
                // so FixedUpdate, OnFixedStep and WaitForFixedUpdate resumptions happen once per
                // Step; Unity instead runs as many fixed steps as fixedDeltaTime fits into the
                // elapsed time, which can be zero or several in one frame.
                if (Time.deltaTime > 0f)
                {
                    Time.inFixedStep = true;
                    foreach (var b in Sorted()) if (Runnable(b)) CallMessage(b, "FixedUpdate");
                    Safe(OnFixedStep);
                    Time.inFixedStep = false;
                    RunCoroutines(Phase.Fixed);
                }
                CallStarts();
                foreach (var b in Sorted()) if (Runnable(b)) CallMessage(b, "Update");
                RunInvokes();
                RunCoroutines(Phase.Update);
                // As in Unity, the animators step (and send their clips' events) after Update.
                Animator.UpdateAll();
                // As in Unity, a script enabled during Update starts before its first LateUpdate, that frame.
                CallStarts();
                foreach (var b in Sorted()) if (Runnable(b)) CallMessage(b, "LateUpdate");
                // OnGUI is called once per frame here, whereas Unity calls it once per GUI event,
                // so usually several times a frame (for example a layout pass and a repaint pass).
                foreach (var b in Sorted()) if (Runnable(b)) CallMessage(b, "OnGUI");
                RunCoroutines(Phase.EndOfFrame);
                ProcessDestroys();
                currentPhase = Phase.Update;
            }
            finally { InFrame = false; Time.inFixedStep = false; }
            SceneManager.ProcessPendingLoads();
            RunInitializers(true);
        }

        public static void Reset()
        {
            // A few passes, since OnDestroy handlers may create objects (e.g. a pending unload's callback object).
            for (int pass = 0; pass < 3; pass++)
                foreach (var go in gameObjects.ToArray()) if (!go.destroyed && go.transform.parent == null) Object.DestroyImmediate(go);
            foreach (var so in scriptableObjects.ToArray()) Object.DestroyImmediate(so);
            foreach (var b in behaviours) b.registered = false;
            gameObjects.Clear(); behaviours.Clear(); scriptableObjects.Clear(); deferred.Clear();
            coroutines.Clear(); invokes.Clear(); destroyQueue.Clear();
            deferDepth = 0; buildingScene = 0; InFrame = false;
            QuitRequested = false; initializersRun = afterSceneInitializersRun = false;
            FrameDelta = 1f / 60f;
            OnFixedStep = null;
            Time.Reset(); Input.Reset(); Application.ResetState(); SceneManager.ResetState();
        }

        // ---------- registry ----------
        internal static void Register(GameObject go) { gameObjects.Add(go); }
        internal static void Unregister(GameObject go) { gameObjects.Remove(go); }
        internal static void RegisterBehaviour(MonoBehaviour mb)
        {
            if (mb.registered) return;
            mb.registered = true;
            behaviours.Add(mb); behavioursDirty = true;
        }
        internal static int NewObjectScene() { return buildingScene != 0 ? buildingScene : SceneManager.ActiveHandle; }

        internal static List<GameObject> LiveGameObjects()
        {
            var l = new List<GameObject>();
            foreach (var go in gameObjects) if (!go.destroyed && !go.IsPrefab) l.Add(go);
            return l;
        }
        internal static List<GameObject> AllGameObjects() { return new List<GameObject>(gameObjects); }

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive, bool includeAssets)
        {
            if (type == typeof(GameObject) || type == typeof(Object))
                foreach (var go in gameObjects.ToArray())
                    if (!go.destroyed && (includeAssets || !go.IsPrefab) && (includeInactive || go.activeInHierarchy)) yield return go;
            if (type != typeof(GameObject))
            {
                foreach (var go in gameObjects.ToArray())
                {
                    if (go.destroyed || (!includeAssets && go.IsPrefab) || (!includeInactive && !go.activeInHierarchy)) continue;
                    foreach (var c in go.components.ToArray()) if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
                }
                foreach (var so in scriptableObjects.ToArray()) if (!so.destroyed && type.IsInstanceOfType(so)) yield return so;
            }
        }

        internal static int RootSiblingIndex(Transform t)
        {
            int i = 0;
            foreach (var go in gameObjects)
            {
                if (go.transform == t) return i;
                if (go.transform.parent == null && go.sceneHandle == t.gameObject.sceneHandle) i++;
            }
            return 0;
        }

        // ---------- execution order ----------
        static readonly Dictionary<Type, int> orderCache = new Dictionary<Type, int>();
        internal static int ExecutionOrder(Type t)
        {
            if (!orderCache.TryGetValue(t, out int o))
            {
                var a = (DefaultExecutionOrder)Attribute.GetCustomAttribute(t, typeof(DefaultExecutionOrder), true);
                orderCache[t] = o = a != null ? a.order : 0;
            }
            return o;
        }
        static int CompareOrder(Component a, Component b)
        {
            int c = ExecutionOrder(a.GetType()).CompareTo(ExecutionOrder(b.GetType()));
            // Scripts with an equal execution order run here by instanceId, which gives a fixed
            // order; Unity sets no order between scripts that share an execution order.
            return c != 0 ? c : a.instanceId.CompareTo(b.instanceId);
        }
        static MonoBehaviour[] Sorted()
        {
            if (behavioursDirty)
            {
                behaviours.RemoveAll(b => b.destroyed);
                behaviours.Sort(CompareOrder);
                behavioursDirty = false;
            }
            else behaviours.RemoveAll(b => b.destroyed);
            return behaviours.ToArray();
        }
        static bool Runnable(MonoBehaviour b) { return !b.destroyed && b.startCalled && b.enableCalled && b.enabled && b.gameObject.activeInHierarchy; }

        // ---------- lifecycle ----------
        internal struct DeferScope : IDisposable { public void Dispose() { if (--deferDepth == 0) FlushDeferred(); } }
        internal static DeferScope DeferLifecycle() { deferDepth++; return new DeferScope(); }

        static void FlushDeferred()
        {
            while (deferred.Count > 0)
            {
                var list = deferred.ToArray();
                deferred.Clear();
                Array.Sort(list, CompareOrder);
                foreach (var c in list) if (!c.destroyed && c.gameObject.activeInHierarchy) Activate(c);
            }
        }

        // Awake (first time) then OnEnable (if enabled), for a component whose object is active in the hierarchy.
        internal static void Activate(Component c)
        {
            if (c.destroyed || c.gameObject.IsPrefab) return;
            if (deferDepth > 0) { if (!deferred.Contains(c)) deferred.Add(c); return; }
            if (!c.awakeCalled)
            {
                c.awakeCalled = true;
                CallMessage(c, "Awake");
                if (c.destroyed || !c.gameObject.activeInHierarchy) return;
            }
            if (!c.enableCalled && (!(c is Behaviour b) || b.enabled))
            {
                c.enableCalled = true;
                CallMessage(c, "OnEnable");
            }
        }
        internal static void Disable(Component c)
        {
            if (!c.enableCalled) return;
            c.enableCalled = false;
            CallMessage(c, "OnDisable");
        }

        // Runs Awake/OnEnable (active) or OnDisable and coroutine stops (inactive) over a subtree whose activeInHierarchy changed;
        // destroying runs the OnDisable side for a subtree that is still active.
        internal static void HierarchyActiveChanged(GameObject root, bool active, bool destroying = false)
        {
            var list = new List<GameObject>();
            Collect(root, list);
            foreach (var go in list)
            {
                if (go.destroyed || (!destroying && go.activeInHierarchy != active)) continue;
                foreach (var c in go.components.ToArray())
                {
                    if (c.destroyed || c.gameObject != go || (!destroying && go.activeInHierarchy != active)) continue;
                    if (active) Activate(c);
                    else
                    {
                        deferred.Remove(c);
                        Disable(c);
                        if (c is MonoBehaviour mb) StopAll(mb);
                    }
                }
            }
        }
        static void Collect(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (var t in go.transform.children) Collect(t.gameObject, list);
        }

        static void CallStarts()
        {
            foreach (var b in Sorted())
            {
                if (b.startCalled || b.destroyed || !b.enableCalled || !b.enabled || !b.gameObject.activeInHierarchy) continue;
                b.startCalled = true;
                CallMessage(b, "Start");
            }
        }

        // ---------- reflection messages ----------
        static readonly Dictionary<(Type, string, Type), MethodInfo> methodCache = new Dictionary<(Type, string, Type), MethodInfo>();
        const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        // Finds an instance method by name (any visibility, searching base classes) taking no argument or one argument.
        internal static MethodInfo FindMessage(Type type, string name, object arg)
        {
            var key = arg == null ? typeof(void) : arg.GetType();
            if (methodCache.TryGetValue((type, name, key), out var m)) return m;
            for (var t = type; t != null && m == null; t = t.BaseType)
            {
                foreach (var mi in t.GetMethods(AnyInstance))
                {
                    if (mi.Name != name || mi.IsGenericMethodDefinition) continue;
                    var ps = mi.GetParameters();
                    if (ps.Length == 0 && arg == null) { m = mi; break; }
                    if (ps.Length == 1 && (arg == null ? !ps[0].ParameterType.IsValueType || ps[0].IsOptional : ps[0].ParameterType.IsInstanceOfType(arg))) m = mi;
                    else if (ps.Length == 0 && m == null) m = mi;
                }
            }
            methodCache[(type, name, key)] = m;
            return m;
        }

        internal static void CallMessage(Component c, string name)
        {
            var m = FindMessage(c.GetType(), name, null);
            if (m != null && m.GetParameters().Length == 0) Invoke(c, m, null);
        }
        internal static void CallMessage(Object o, string name, object arg)
        {
            var m = FindMessage(o.GetType(), name, arg);
            if (m != null) Invoke(o, m, m.GetParameters().Length == 0 ? null : new[] { arg });
        }

        internal static object Invoke(Object target, MethodInfo m, object[] args)
        {
            object r = null;
            try { r = m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, target); return null; }
            // Here any reflected call whose method returns an IEnumerator starts a coroutine,
            // Update, LateUpdate and FixedUpdate included; Unity runs only some messages, such as
            // Start, as coroutines, and reports an error for an Update written as one.
            if (r is IEnumerator e2 && target is MonoBehaviour mb && !mb.destroyed && mb.gameObject.activeInHierarchy) StartCoroutine(mb, e2, null);
            return r;
        }

        // ---------- coroutines ----------
        enum Phase { Update, Fixed, EndOfFrame }
        static readonly List<Coroutine> coroutines = new List<Coroutine>();

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var co = new Coroutine(owner, routine, methodName);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        static void Advance(Coroutine co)
        {
            while (!co.done)
            {
                if (!Object.IsAlive(co.owner) || !co.owner.gameObject.activeInHierarchy) { Finish(co); return; }
                var top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e, co.owner); Finish(co); return; }
                // The routine may have stopped itself (or its object) while it ran.
                if (co.done) return;
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) Finish(co);
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { co.stack.Push(nested); continue; }
                co.wait = y;
                co.waitFrame = Time.frameCount;
                co.waitStart = Time.time;
                co.waitPhase = InFrame ? (int)currentPhase : -1;
                return;
            }
        }
        static void Finish(Coroutine co) { co.done = true; co.stack.Clear(); coroutines.Remove(co); }

        static Phase currentPhase;
        static void RunCoroutines(Phase phase)
        {
            currentPhase = phase;
            foreach (var co in coroutines.ToArray())
            {
                if (co.done) continue;
                if (!Object.IsAlive(co.owner) || !co.owner.gameObject.activeInHierarchy) { Finish(co); continue; }
                if (Ready(co, phase)) Advance(co);
            }
        }

        static bool Ready(Coroutine co, Phase phase)
        {
            var w = co.wait;
            bool newFrame = Time.frameCount > co.waitFrame;
            switch (w)
            {
                case WaitForEndOfFrame _: return phase == Phase.EndOfFrame && (newFrame || co.waitPhase >= 0 && co.waitPhase != (int)Phase.EndOfFrame);
                case WaitForFixedUpdate _: return phase == Phase.Fixed && newFrame;
            }
            if (phase != Phase.Update) return false;
            switch (w)
            {
                case null: return newFrame;
                case WaitForSeconds s: return newFrame && Time.time >= co.waitStart + s.seconds;
                case CustomYieldInstruction c: return newFrame && !c.keepWaiting;
                case Coroutine other: return other.done;
                case AsyncOperation op: return op.isDone;
                default: return newFrame;
            }
        }

        internal static void StopCoroutine(MonoBehaviour owner, Coroutine handle, IEnumerator routine, string methodName)
        {
            foreach (var co in coroutines.ToArray())
                if (co.owner == owner && (handle != null ? co == handle : routine != null ? co.root == routine : co.methodName == methodName))
                    Finish(co);
        }
        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var co in coroutines.ToArray()) if ((object)co.owner == owner) Finish(co);
        }

        // ---------- Invoke ----------
        sealed class Invocation { public MonoBehaviour owner; public string method; public float due, repeat; }
        static readonly List<Invocation> invokes = new List<Invocation>();

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
        {
            invokes.Add(new Invocation { owner = owner, method = method, due = Time.time + Math.Max(0f, time), repeat = repeat });
        }
        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            invokes.RemoveAll(i => (object)i.owner == owner && (method == null || i.method == method));
        }
        internal static bool IsInvoking(MonoBehaviour owner, string method)
        {
            return invokes.Exists(i => (object)i.owner == owner && (method == null || i.method == method));
        }
        static void RunInvokes()
        {
            foreach (var inv in invokes.ToArray())
            {
                if (!invokes.Contains(inv)) continue;
                if (!Object.IsAlive(inv.owner)) { invokes.Remove(inv); continue; }
                if (Time.time < inv.due) continue;
                if (inv.repeat > 0f) inv.due += inv.repeat; else invokes.Remove(inv);
                var m = FindMessage(inv.owner.GetType(), inv.method, null);
                if (m == null || m.GetParameters().Length != 0)
                { Debug.LogError("Trying to Invoke method: " + inv.owner.GetType().Name + "." + inv.method + " couldn't be called."); invokes.Remove(inv); continue; }
                Invoke(inv.owner, m, null);
            }
        }

        // ---------- destroy queue ----------
        static readonly List<(Object obj, float due)> destroyQueue = new List<(Object, float)>();
        internal static void QueueDestroy(Object o, float delay) { destroyQueue.Add((o, Time.time + Math.Max(0f, delay))); }
        static void ProcessDestroys()
        {
            var now = destroyQueue.FindAll(d => d.due <= Time.time);
            destroyQueue.RemoveAll(d => d.due <= Time.time);
            foreach (var d in now) Object.DestroyImmediate(d.obj);
        }

        // Runs an engine callback; like the engine, an exception in it is logged and the frame goes on.
        internal static void Safe(Action a)
        {
            if (a == null) return;
            try { a(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        // ---------- quit ----------
        internal static void Quit()
        {
            if (QuitRequested) return;
            QuitRequested = true;
            foreach (var b in Sorted()) if (!b.destroyed && !b.gameObject.IsPrefab) CallMessage(b, "OnApplicationQuit");
            Safe(Application.RaiseQuitting);
            PlayerPrefs.Save();
        }

        // ---------- [RuntimeInitializeOnLoadMethod] ----------
        internal static void RunInitializers(bool afterScene)
        {
            if (afterScene ? afterSceneInitializersRun : initializersRun) return;
            if (afterScene) afterSceneInitializersRun = true; else initializersRun = true;
            var found = new List<(RuntimeInitializeLoadType, MethodInfo)>();
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (asm.IsDynamic || asm.FullName.StartsWith("System") || asm.FullName.StartsWith("Microsoft")) continue;
                Type[] types;
                try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types; }
                foreach (var t in types)
                {
                    if (t == null) continue;
                    foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var a = (RuntimeInitializeOnLoadMethodAttribute)Attribute.GetCustomAttribute(m, typeof(RuntimeInitializeOnLoadMethodAttribute));
                        if (a == null || m.GetParameters().Length != 0) continue;
                        if ((a.loadType == RuntimeInitializeLoadType.AfterSceneLoad) == afterScene) found.Add((a.loadType, m));
                    }
                }
            }
            // Methods run in ascending enum value, so BeforeSceneLoad (1) comes before
            // AfterAssembliesLoaded (2), BeforeSplashScreen (3) and SubsystemRegistration (4);
            // Unity runs them the other way round: SubsystemRegistration first, then
            // AfterAssembliesLoaded, BeforeSplashScreen and BeforeSceneLoad.
            found.Sort((x, y) => x.Item1.CompareTo(y.Item1));
            foreach (var (_, m) in found)
            {
                try { m.Invoke(null, null); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
        }
    }
}
