using UnityEngine;

namespace Lanmevia
{
    /// <summary>
    /// Finds the scene instance lazily and caches it, as SimpleSingleton does, so that any
    /// MonoBehaviour can be reached through Singleton&lt;T&gt;.Instance, derived from it or not.
    /// Returns null once the application has started quitting.
    /// </summary>
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static readonly object _lock = new object();

        public static bool applicationIsQuitting = false;
        private static T _instance;

        public static bool HasInstance => !applicationIsQuitting && Find() != null;

        public static T Instance
        {
            get
            {
                if (applicationIsQuitting)
                {
                    Debug.LogWarning($"[Singleton] Instance '{typeof(T)}' already destroyed on application quit. - returning null.");
                    return null;
                }

                return Find();
            }
        }

        private static T Find()
        {
            lock (_lock)
            {
                if (_instance == null)
                {
                    _instance = (T)FindObjectOfType(typeof(T));
                }

                return _instance;
            }
        }

        /// <summary>
        /// Blocks lookups during shutdown so destroyed singletons are not searched for again.
        /// </summary>
        protected virtual void OnApplicationQuit()
        {
            applicationIsQuitting = true;
            _instance = default;
        }
    }
}
