// Stand-in for the Addressables ResourceManager types (UnityEngine.ResourceManagement.*): operation handles,
// scene instances and resource locations. A handle reports Status/Result/IsDone, raises Completed (at once
// if already done), can be yielded in a coroutine, and becomes invalid once released.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    /// <summary>
    /// Operation handles, scene instances and resource locations in the manner of Addressables.
    /// Each handle wraps a shared ResourceOperation that Poll or Complete finishes. Once it
    /// finishes, the queued Completed callbacks run once, each in its own try, so a callback that
    /// throws is only logged. The typed handle forwards to an untyped handle over the same
    /// operation.
    /// </summary>
    public enum AsyncOperationStatus { None, Succeeded, Failed }

    // The shared state behind handles. A pending operation is finished by Poll (scene loads) or Complete.
    internal sealed class ResourceOperation
    {
        private readonly List<KeyValuePair<Delegate, Action<ResourceOperation>>> callbacks =
            new List<KeyValuePair<Delegate, Action<ResourceOperation>>>();

        public object Result;
        public AsyncOperationStatus Status = AsyncOperationStatus.None;
        public Exception OperationException;
        public bool IsDone;
        public bool Released;
        public Func<bool> PendingCheck;

        public void Complete(AsyncOperationStatus status, object result, Exception exception)
        {
            if (IsDone)
                return;
            IsDone = true;
            Status = status;
            Result = result;
            OperationException = exception;
            PendingCheck = null;
            var toCall = callbacks.ToArray();
            callbacks.Clear();
            foreach (var callback in toCall)
            {
                try { callback.Value(this); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        // Finishes a pending operation whose check now passes. Returns true once done.
        public bool Poll()
        {
            if (!IsDone && PendingCheck != null && PendingCheck())
                Complete(AsyncOperationStatus.Succeeded, Result, null);
            return IsDone;
        }

        public void AddCompleted(Delegate key, Action<ResourceOperation> callback)
        {
            if (key == null)
                return;
            Poll();
            if (IsDone)
                callback(this);
            else
                callbacks.Add(new KeyValuePair<Delegate, Action<ResourceOperation>>(key, callback));
        }

        public void RemoveCompleted(Delegate key)
        {
            callbacks.RemoveAll(c => Equals(c.Key, key));
        }

        public void CheckValid()
        {
            if (Released)
                throw new Exception("Attempting to use an invalid operation handle");
        }
    }

    public struct AsyncOperationHandle : IEnumerator
    {
        internal readonly ResourceOperation op;

        internal AsyncOperationHandle(ResourceOperation op)
        {
            this.op = op;
        }

        public bool IsValid()
        {
            return op != null && !op.Released;
        }

        public bool IsDone
        {
            get { return !IsValid() || op.Poll(); }
        }

        public AsyncOperationStatus Status
        {
            get { Check(); op.Poll(); return op.Status; }
        }

        public object Result
        {
            get { Check(); return op.Result; }
        }

        public Exception OperationException
        {
            get { Check(); return op.OperationException; }
        }

        public event Action<AsyncOperationHandle> Completed
        {
            add { Check(); op.AddCompleted(value, o => value(new AsyncOperationHandle(o))); }
            remove { if (op != null) op.RemoveCompleted(value); }
        }

        public object WaitForCompletion()
        {
            if (!IsValid())
                return null;
            Addressables.Drive(op);
            return op.Result;
        }

        public AsyncOperationHandle<T> Convert<T>()
        {
            return new AsyncOperationHandle<T>(op);
        }

        internal void Check()
        {
            if (op == null)
                throw new Exception("Attempting to use an invalid operation handle");
            op.CheckValid();
        }

        object IEnumerator.Current { get { return null; } }
        bool IEnumerator.MoveNext() { return !IsDone; }
        void IEnumerator.Reset() { }
    }

    public struct AsyncOperationHandle<TObject> : IEnumerator
    {
        internal readonly ResourceOperation op;

        internal AsyncOperationHandle(ResourceOperation op)
        {
            this.op = op;
        }

        // The untyped handle over the same operation holds the shared behaviour.
        private AsyncOperationHandle Untyped => new AsyncOperationHandle(op);

        public bool IsValid() => Untyped.IsValid();

        public bool IsDone => Untyped.IsDone;

        public AsyncOperationStatus Status => Untyped.Status;

        public TObject Result => Untyped.Result is TObject result ? result : default(TObject);

        public Exception OperationException => Untyped.OperationException;

        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add { Untyped.Check(); op.AddCompleted(value, o => value(new AsyncOperationHandle<TObject>(o))); }
            remove { if (op != null) op.RemoveCompleted(value); }
        }

        public TObject WaitForCompletion()
        {
            if (!IsValid())
                return default(TObject);
            Untyped.WaitForCompletion();
            return Result;
        }

        public static implicit operator AsyncOperationHandle(AsyncOperationHandle<TObject> handle)
        {
            return handle.Untyped;
        }

        object IEnumerator.Current { get { return null; } }
        bool IEnumerator.MoveNext() { return !IsDone; }
        void IEnumerator.Reset() { }
    }
}

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    // A scene loaded through Addressables. Scene is the loaded scene once its load has run, else invalid.
    public struct SceneInstance
    {
        internal AsyncOperation operation;
        internal string sceneName;

        public Scene Scene
        {
            get
            {
                if (operation == null || !operation.isDone)
                    return default(Scene);
                // Takes the last loaded scene with a matching name, whereas Addressables keeps the
                // very scene it loaded, so two open scenes with one name can give the wrong one
                // here.
                Scene found = default(Scene);
                for (int i = 0; i < SceneManager.sceneCount; i++)
                {
                    Scene scene = SceneManager.GetSceneAt(i);
                    if (scene.name == sceneName)
                        found = scene;
                }
                return found;
            }
        }

        // Lets a scene loaded with activateOnLoad = false finish loading.
        public AsyncOperation ActivateAsync()
        {
            if (operation != null)
                operation.allowSceneActivation = true;
            return operation;
        }
    }
}

namespace UnityEngine.ResourceManagement.ResourceLocations
{
    public interface IResourceLocation
    {
        /// <summary>
        /// This interface carries only InternalId and PrimaryKey; the Addressables one also has
        /// members such as ProviderId, Dependencies, Data and ResourceType.
        /// </summary>
        string InternalId { get; }
        string PrimaryKey { get; }
    }

    internal sealed class ResourceLocation : IResourceLocation
    {
        public ResourceLocation(string primaryKey, string internalId)
        {
            PrimaryKey = primaryKey;
            InternalId = internalId;
        }

        public string InternalId { get; }
        public string PrimaryKey { get; }
    }
}
