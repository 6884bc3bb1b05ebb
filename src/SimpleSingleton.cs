/*
 * Gives each MonoBehaviour type T a lazily found, cached scene instance. Instance searches loaded
 * objects on first use or after the cached one is destroyed. Once the application starts quitting,
 * it returns null with a warning.
 */
using UnityEngine;

public class SimpleSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static readonly object _lock = new object();

    /// <summary>
    /// Static fields exist per closed generic type, so each T has its own quitting flag and cache.
    /// </summary>
    public static bool applicationIsQuitting = false;
    private static T _instance;
    /// <summary>
    /// Does not search, so it stays false until Instance has found an object.
    /// </summary>
    public static bool HasInstance => _instance != null;
    public static T Instance
    {
        get
        {
            if (applicationIsQuitting)
            {
                Debug.LogWarning($"[Singleton] Instance '{typeof(T)}' already destroyed on application quit. - returning null.");
                return null;
            }

            lock (_lock)
            {
                if (_instance == null)
                {
                    _instance = (T)FindObjectOfType(typeof(T));

                    if (FindObjectsOfType(typeof(T)).Length > 1)
                    {
                        Debug.LogError("[Singleton] Something went really wrong  - there should never be more than 1 singleton! Reopening the scene might fix it.");
                        return _instance;
                    }
                }

                return _instance;
            }
        }
    }

    protected virtual void OnApplicationQuit()
    {
        applicationIsQuitting = true;
        _instance = default;
    }

    private void OnDestroy()
    {   
        _instance = default;
    }
}
