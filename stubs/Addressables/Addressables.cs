// Stand-in for Unity Addressables (UnityEngine.AddressableAssets). There are no asset bundles here; the
// stand-in's catalogue is filled by the host: Addressables.Register(key, asset) files an asset under an
// address, label or AssetReference GUID (call it once per key; an asset may be filed under several keys),
// and a string "asset" names a scene. Asset loads finish at once; a key with nothing filed fails (Status
// Failed, OperationException set, an error logged). Scene loads always go through
// SceneManager.LoadSceneAsync (the host's scene builders) with the registered scene name, else the key.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        public enum MergeMode { None = 0, UseFirst = 0, Union = 1, Intersection = 2 }

        private static readonly Dictionary<string, List<object>> catalogue = new Dictionary<string, List<object>>();
        private static readonly List<ResourceOperation> pending = new List<ResourceOperation>();
        private static CallbackHooks hooks;

        public static string RuntimePath
        {
            get { return Application.streamingAssetsPath + "/aa"; }
        }

        // The catalogue: files an asset (or, as a string, a scene name) under a key.
        public static void Register(string key, object asset)
        {
            if (!catalogue.TryGetValue(key, out List<object> assets))
                catalogue[key] = assets = new List<object>();
            if (!assets.Contains(asset))
                assets.Add(asset);
        }

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            string k = KeyOf(key);
            var op = new ResourceOperation();
            foreach (object asset in Lookup(k))
            {
                if (asset is TObject)
                {
                    op.Complete(AsyncOperationStatus.Succeeded, asset, null);
                    return new AsyncOperationHandle<TObject>(op);
                }
            }
            Fail(op, k, typeof(TObject));
            return new AsyncOperationHandle<TObject>(op);
        }

        public static AsyncOperationHandle<IList<TObject>> LoadAssetsAsync<TObject>(IEnumerable keys, Action<TObject> callback,
            MergeMode mode, bool releaseDependenciesOnFailure)
        {
            List<TObject> found = null;
            foreach (object key in keys)
            {
                var forKey = new List<TObject>();
                foreach (object asset in Lookup(KeyOf(key)))
                    if (asset is TObject typed && !forKey.Contains(typed))
                        forKey.Add(typed);
                if (found == null)
                    found = forKey;
                else if (mode == MergeMode.Union)
                    found.AddRange(forKey.FindAll(a => !found.Contains(a)));
                else if (mode == MergeMode.Intersection)
                    found = found.FindAll(forKey.Contains);
                else if (found.Count == 0)
                    found = forKey;
            }
            var op = new ResourceOperation();
            if (found == null || found.Count == 0)
            {
                Fail(op, string.Join(",", KeysOf(keys)), typeof(TObject));
                return new AsyncOperationHandle<IList<TObject>>(op);
            }
            if (callback != null)
                foreach (TObject asset in found)
                    callback(asset);
            op.Complete(AsyncOperationStatus.Succeeded, (IList<TObject>)found, null);
            return new AsyncOperationHandle<IList<TObject>>(op);
        }

        public static AsyncOperationHandle<IList<IResourceLocation>> LoadResourceLocationsAsync(object key, Type type = null)
        {
            string k = KeyOf(key);
            IList<IResourceLocation> locations = new List<IResourceLocation>();
            foreach (object asset in Lookup(k))
            {
                if (type != null && !type.IsInstanceOfType(asset))
                    continue;
                string internalId = asset is string sceneName ? ScenePath(sceneName) : k;
                locations.Add(new ResourceLocation(k, internalId));
            }
            var op = new ResourceOperation();
            op.Complete(AsyncOperationStatus.Succeeded, locations, null);
            return new AsyncOperationHandle<IList<IResourceLocation>>(op);
        }

        public static AsyncOperationHandle<SceneInstance> LoadSceneAsync(object key, LoadSceneMode loadMode = LoadSceneMode.Single,
            bool activateOnLoad = true, int priority = 100)
        {
            string sceneName = SceneNameOf(KeyOf(key));
            AsyncOperation load = SceneManager.LoadSceneAsync(sceneName, loadMode);
            load.allowSceneActivation = activateOnLoad;
            load.priority = priority;
            var op = new ResourceOperation { Result = new SceneInstance { operation = load, sceneName = sceneName } };
            // Without activation the load counts as done once it is waiting to be activated, as in the real one.
            op.PendingCheck = () => load.isDone || (!load.allowSceneActivation && load.progress >= 0.9f);
            AddPending(op);
            return new AsyncOperationHandle<SceneInstance>(op);
        }

        public static AsyncOperationHandle<SceneInstance> UnloadSceneAsync(AsyncOperationHandle<SceneInstance> handle,
            bool autoReleaseHandle = true)
        {
            return UnloadSceneAsync(handle, UnloadSceneOptions.None, autoReleaseHandle);
        }

        public static AsyncOperationHandle<SceneInstance> UnloadSceneAsync(AsyncOperationHandle<SceneInstance> handle,
            UnloadSceneOptions unloadOptions, bool autoReleaseHandle = true)
        {
            SceneInstance instance = handle.Result;
            Scene scene = instance.Scene;
            AsyncOperation unload = scene.IsValid() ? SceneManager.UnloadSceneAsync(scene, unloadOptions) : null;
            var op = new ResourceOperation { Result = instance };
            if (unload == null)
            {
                var error = new Exception("Scene '" + instance.sceneName + "' is not loaded and cannot be unloaded.");
                Debug.LogError(error.Message);
                op.Complete(AsyncOperationStatus.Failed, instance, error);
                return new AsyncOperationHandle<SceneInstance>(op);
            }
            if (autoReleaseHandle)
            {
                ResourceOperation loadOp = handle.op;
                op.AddCompleted(new Action(() => { }), _ => loadOp.Released = true);
            }
            op.PendingCheck = () => unload.isDone;
            AddPending(op);
            return new AsyncOperationHandle<SceneInstance>(op);
        }

        public static void Release(AsyncOperationHandle handle)
        {
            Release(handle.op);
        }

        public static void Release<TObject>(AsyncOperationHandle<TObject> handle)
        {
            Release(handle.op);
        }

        /// <summary>
        /// Addressables counts references per handle and unloads an asset when the count reaches
        /// zero. This stub only marks the operation released and stops polling it, so a second
        /// Release of the same handle always logs an error.
        /// </summary>
        private static void Release(ResourceOperation op)
        {
            if (op == null || op.Released)
            {
                Debug.LogError("Addressables.Release was called on an invalid operation handle.");
                return;
            }
            op.Released = true;
            pending.Remove(op);
        }

        // Blocks until the operation is done: pending scene work is run now, unless a frame is running, in which
        // case it can only finish when the engine runs it after the frame.
        internal static void Drive(ResourceOperation op)
        {
            if (op.Poll())
                return;
            if (!Engine.InFrame)
                SceneManager.ProcessPendingAsync();
            op.Poll();
        }

        internal static void PollPending()
        {
            foreach (ResourceOperation op in pending.ToArray())
                if (op.Poll())
                    pending.Remove(op);
        }

        private static void AddPending(ResourceOperation op)
        {
            if (hooks == null)
            {
                pending.Clear();
                var go = new GameObject("ResourceManagerCallbacks");
                Object.DontDestroyOnLoad(go);
                hooks = go.AddComponent<CallbackHooks>();
            }
            pending.Add(op);
        }

        private static void Fail(ResourceOperation op, string key, Type type)
        {
            var error = new Exception("InvalidKeyException: No Location found for Key=" + key + ", Type=" + type);
            Debug.LogError(error.Message);
            op.Complete(AsyncOperationStatus.Failed, null, error);
        }

        private static string KeyOf(object key)
        {
            var reference = key as AssetReference;
            return reference != null ? reference.RuntimeKey as string : key as string ?? key?.ToString();
        }

        private static IEnumerable<string> KeysOf(IEnumerable keys)
        {
            foreach (object key in keys)
                yield return KeyOf(key);
        }

        // The assets filed under a key, leaving out destroyed objects (e.g. after Engine.Reset).
        private static IEnumerable<object> Lookup(string key)
        {
            if (key == null || !catalogue.TryGetValue(key, out List<object> assets))
                yield break;
            foreach (object asset in assets.ToArray())
                if (!(asset is Object unityObject) || unityObject != null)
                    yield return asset;
        }

        private static string SceneNameOf(string key)
        {
            foreach (object asset in Lookup(key))
                if (asset is string sceneName)
                    return sceneName;
            return key;
        }

        // The scene's path once it is loaded; its name before that.
        private static string ScenePath(string sceneName)
        {
            Scene scene = SceneManager.GetSceneByName(sceneName);
            return scene.IsValid() ? scene.path : sceneName;
        }

        // Finishes pending scene operations each frame (the real package's callback object does the same).
        private sealed class CallbackHooks : MonoBehaviour
        {
            private void Update()
            {
                PollPending();
            }
        }
    }

    [Serializable]
    public class AssetReference
    {
        public string m_AssetGUID = "";
        private AsyncOperationHandle m_Operation;

        public AssetReference() { }

        public AssetReference(string guid)
        {
            m_AssetGUID = guid;
        }

        public string AssetGUID
        {
            get { return m_AssetGUID; }
        }

        public virtual object RuntimeKey
        {
            get { return m_AssetGUID; }
        }

        public AsyncOperationHandle OperationHandle
        {
            get { return m_Operation; }
        }

        public virtual Object Asset
        {
            get { return m_Operation.IsValid() ? m_Operation.Result as Object : null; }
        }

        public bool IsValid()
        {
            return m_Operation.IsValid();
        }

        public virtual AsyncOperationHandle<TObject> LoadAssetAsync<TObject>()
        {
            if (m_Operation.IsValid())
            {
                Debug.LogError("Attempting to load AssetReference that has already been loaded. Handle is exposed through getter OperationHandle");
                return default(AsyncOperationHandle<TObject>);
            }
            AsyncOperationHandle<TObject> result = Addressables.LoadAssetAsync<TObject>(RuntimeKey);
            m_Operation = result;
            return result;
        }

        public virtual AsyncOperationHandle<SceneInstance> LoadSceneAsync(LoadSceneMode loadMode = LoadSceneMode.Single,
            bool activateOnLoad = true, int priority = 100)
        {
            if (m_Operation.IsValid())
            {
                Debug.LogError("Attempting to load AssetReference Scene that has already been loaded. Handle is exposed through getter OperationHandle");
                return default(AsyncOperationHandle<SceneInstance>);
            }
            AsyncOperationHandle<SceneInstance> result = Addressables.LoadSceneAsync(RuntimeKey, loadMode, activateOnLoad, priority);
            m_Operation = result;
            return result;
        }

        public virtual AsyncOperationHandle<SceneInstance> UnLoadScene()
        {
            return Addressables.UnloadSceneAsync(m_Operation.Convert<SceneInstance>(), true);
        }

        public virtual void ReleaseAsset()
        {
            if (!m_Operation.IsValid())
            {
                Debug.LogWarning("Cannot release a null or unloaded asset.");
                return;
            }
            Addressables.Release(m_Operation);
            m_Operation = default(AsyncOperationHandle);
        }
    }

    [Serializable]
    public class AssetReferenceT<TObject> : AssetReference where TObject : Object
    {
        public AssetReferenceT(string guid) : base(guid) { }
    }
}
