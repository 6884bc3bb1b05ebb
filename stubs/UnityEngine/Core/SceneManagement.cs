// Stand-in for UnityEngine.SceneManagement: scenes are built in code by Engine.SceneBuilders[name] (an unknown
// scene loads empty); Single loads destroy the loaded scenes except DontDestroyOnLoad objects; sceneLoaded,
// sceneUnloaded and activeSceneChanged are raised; async loads finish at the start of the next Engine.Step.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }
    [Flags] public enum UnloadSceneOptions { None = 0, UnloadAllEmbeddedSceneObjects = 1 }

    public struct Scene : IEquatable<Scene>
    {
        readonly int h;
        internal Scene(int handle) { h = handle; }
        internal SceneManager.SceneData Data { get { return SceneManager.Find(h); } }

        public int handle { get { return h; } }
        public string name { get { return Data?.name; } }
        public string path { get { return Data?.path; } }
        public int buildIndex { get { return Data != null ? Data.buildIndex : -1; } }
        public bool isLoaded { get { return Data != null && Data.isLoaded; } }
        public int rootCount { get { return GetRootGameObjects().Length; } }
        public bool IsValid() { return SceneManager.IsLoadedHandle(h); }

        public GameObject[] GetRootGameObjects() { var l = new List<GameObject>(); GetRootGameObjects(l); return l.ToArray(); }
        public void GetRootGameObjects(List<GameObject> rootGameObjects)
        {
            rootGameObjects.Clear();
            if (h == 0) return;
            foreach (var go in Engine.LiveGameObjects()) if (go.sceneHandle == h && go.transform.parent == null) rootGameObjects.Add(go);
        }

        public static bool operator ==(Scene a, Scene b) { return a.h == b.h; }
        public static bool operator !=(Scene a, Scene b) { return a.h != b.h; }
        public bool Equals(Scene other) { return h == other.h; }
        public override bool Equals(object o) { return o is Scene s && s.h == h; }
        public override int GetHashCode() { return h; }
    }

    public static class SceneManager
    {
        internal sealed class SceneData { public int handle; public string name, path; public int buildIndex = -1; public bool isLoaded; }
        sealed class Pending { public string name; public LoadSceneMode mode; public AsyncOperation op; public int unloadHandle; }

        static readonly List<SceneData> scenes = new List<SceneData>();
        static readonly Dictionary<int, SceneData> everScene = new Dictionary<int, SceneData>();
        static readonly SceneData dontDestroy = new SceneData { handle = Engine.DontDestroySceneHandle, name = "DontDestroyOnLoad", isLoaded = true };
        static readonly List<Pending> pendingAsync = new List<Pending>();
        static readonly List<Pending> pendingLoads = new List<Pending>();
        static int nextHandle = 2, activeHandle;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        internal static int ActiveHandle
        {
            get
            {
                if (activeHandle == 0) { var d = NewScene("Untitled"); d.isLoaded = true; activeHandle = d.handle; }
                return activeHandle;
            }
        }
        internal static SceneData Find(int handle)
        {
            if (handle == Engine.DontDestroySceneHandle) return dontDestroy;
            return everScene.TryGetValue(handle, out var d) ? d : null;
        }
        internal static bool IsLoadedHandle(int handle)
        {
            return handle == Engine.DontDestroySceneHandle || scenes.Exists(s => s.handle == handle);
        }
        static SceneData NewScene(string name)
        {
            // The path is always this fixed folder plus the name, whereas Unity reports the scene
            // asset's real path.
            var d = new SceneData { handle = nextHandle++, name = name, path = "Assets/Scenes/" + name + ".unity", buildIndex = Engine.BuildScenes.IndexOf(name) };
            scenes.Add(d);
            everScene[d.handle] = d;
            return d;
        }

        public static int sceneCount { get { return ActiveHandle != 0 ? scenes.Count : 0; } }
        public static int sceneCountInBuildSettings { get { return Engine.BuildScenes.Count; } }
        public static Scene GetActiveScene() { return new Scene(ActiveHandle); }
        public static Scene GetSceneAt(int index) { _ = ActiveHandle; return new Scene(scenes[index].handle); }
        public static Scene GetSceneByName(string name)
        {
            foreach (var s in scenes) if (s.name == name || s.path == name) return new Scene(s.handle);
            return default;
        }
        public static Scene GetSceneByPath(string scenePath)
        {
            foreach (var s in scenes) if (s.path == scenePath) return new Scene(s.handle);
            return default;
        }
        public static Scene GetSceneByBuildIndex(int buildIndex)
        {
            foreach (var s in scenes) if (s.buildIndex == buildIndex && buildIndex >= 0) return new Scene(s.handle);
            return default;
        }

        public static bool SetActiveScene(Scene scene)
        {
            var d = scene.Data;
            if (d == null || !d.isLoaded || d == dontDestroy || !scenes.Contains(d)) return false;
            if (d.handle == activeHandle) return true;
            var old = new Scene(activeHandle);
            activeHandle = d.handle;
            Engine.Safe(() => activeSceneChanged?.Invoke(old, scene));
            return true;
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go.transform.parent != null) { Debug.LogError("Gameobject is not a root in a scene"); return; }
            if (!scene.IsValid()) { Debug.LogError("Scene is invalid"); return; }
            go.SetSceneRecursive(scene.handle);
        }

        // ---- loading ----
        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            // Outside a frame this loads at once, before the call returns, whereas Unity always
            // finishes a LoadScene call in the next frame; inside a frame or a running load, the
            // request queues and runs in order.
            if (Engine.InFrame || loadDepth > 0) pendingLoads.Add(new Pending { name = sceneName, mode = mode });
            else LoadNow(sceneName, mode, null);
        }
        public static void LoadScene(int sceneBuildIndex) { LoadScene(sceneBuildIndex, LoadSceneMode.Single); }
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { LoadScene(NameOf(sceneBuildIndex), mode); }

        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            pendingAsync.Add(new Pending { name = sceneName, mode = mode, op = op });
            return op;
        }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return LoadSceneAsync(NameOf(sceneBuildIndex), LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) { return LoadSceneAsync(NameOf(sceneBuildIndex), mode); }

        public static AsyncOperation UnloadSceneAsync(string sceneName) { return UnloadSceneAsync(GetSceneByName(sceneName)); }
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) { return UnloadSceneAsync(GetSceneByBuildIndex(sceneBuildIndex)); }
        /// <summary>
        /// The options argument is ignored, and the scene unloads as with the plain overload,
        /// whereas Unity acts on UnloadAllEmbeddedSceneObjects.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(Scene scene, UnloadSceneOptions options) { return UnloadSceneAsync(scene); }
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            var d = scene.Data;
            if (d == null || d == dontDestroy || !scenes.Contains(d)) { Debug.LogError("Scene to unload is invalid"); return null; }
            if (scenes.Count == 1) { Debug.LogWarning("Unloading the last loaded scene " + d.name + ", is not supported."); return null; }
            var op = new AsyncOperation();
            pendingAsync.Add(new Pending { unloadHandle = d.handle, op = op });
            return op;
        }

        static string NameOf(int index)
        {
            // An out-of-range index still loads, as a scene named "Scene #" plus the index, for
            // example "Scene #7" for index 7, whereas Unity logs an error and loads nothing.
            if (index >= 0 && index < Engine.BuildScenes.Count) return Engine.BuildScenes[index];
            return "Scene #" + index;
        }

        internal static void ProcessPendingAsync()
        {
            while (pendingAsync.Count > 0)
            {
                var p = pendingAsync[0];
                if (p.unloadHandle != 0)
                {
                    pendingAsync.RemoveAt(0);
                    var d = Find(p.unloadHandle);
                    if (d != null && scenes.Contains(d)) Unload(d, true);
                    Engine.Safe(p.op.Complete);
                    continue;
                }
                if (!p.op.allowSceneActivation) { p.op.progress = 0.9f; return; }
                pendingAsync.RemoveAt(0);
                LoadNow(p.name, p.mode, p.op);
            }
        }
        internal static void ProcessPendingLoads()
        {
            while (pendingLoads.Count > 0)
            {
                var p = pendingLoads[0];
                pendingLoads.RemoveAt(0);
                LoadNow(p.name, p.mode, null);
            }
        }

        static int loadDepth;
        static void LoadNow(string name, LoadSceneMode mode, AsyncOperation op)
        {
            loadDepth++;
            try { LoadInner(name, mode, op); }
            finally { loadDepth--; }
            if (loadDepth == 0 && !Engine.InFrame) ProcessPendingLoads();
        }
        static void LoadInner(string name, LoadSceneMode mode, AsyncOperation op)
        {
            Engine.RunInitializers(false);
            _ = ActiveHandle;
            if (mode == LoadSceneMode.Single)
                foreach (var s in scenes.ToArray()) Unload(s, false);
            var d = NewScene(name);
            if (mode == LoadSceneMode.Single || !IsLoadedHandle(activeHandle))
            {
                var old = new Scene(activeHandle);
                activeHandle = d.handle;
                Engine.Safe(() => activeSceneChanged?.Invoke(old, new Scene(d.handle)));
            }
            // A name with no builder still becomes a loaded, empty scene and raises sceneLoaded,
            // whereas Unity refuses with an error to load a scene that is not in Build Settings.
            if (Engine.SceneBuilders.TryGetValue(name, out var build))
            {
                int prev = Engine.buildingScene;
                using (Engine.DeferLifecycle())
                {
                    Engine.buildingScene = d.handle;
                    try { build(); }
                    catch (Exception e) { Debug.LogException(e); }
                    finally { Engine.buildingScene = prev; }
                }
            }
            else Debug.Log("Scene '" + name + "' has no builder; it loads empty.");
            d.isLoaded = true;
            if (mode == LoadSceneMode.Single) Time.LevelLoaded();
            Engine.Safe(() => sceneLoaded?.Invoke(new Scene(d.handle), mode));
            if (op != null) Engine.Safe(op.Complete);
            Engine.RunInitializers(true);
        }

        static void Unload(SceneData d, bool pickNewActive)
        {
            foreach (var go in Engine.LiveGameObjects())
                if (go.sceneHandle == d.handle && go.transform.parent == null) Object.DestroyImmediate(go);
            d.isLoaded = false;
            scenes.Remove(d);
            if (pickNewActive && activeHandle == d.handle && scenes.Count > 0)
            {
                activeHandle = scenes[0].handle;
                Engine.Safe(() => activeSceneChanged?.Invoke(new Scene(d.handle), new Scene(activeHandle)));
            }
            Engine.Safe(() => sceneUnloaded?.Invoke(new Scene(d.handle)));
        }

        internal static void ResetState()
        {
            loadDepth = 0;
            scenes.Clear(); everScene.Clear(); pendingAsync.Clear(); pendingLoads.Clear();
            activeHandle = 0;
            sceneLoaded = null; sceneUnloaded = null; activeSceneChanged = null;
        }
    }
}
