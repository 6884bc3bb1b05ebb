/*
 * Keeps one persistent instance that initializes PlatformFunctionality, raises OnInit, updates the
 * active platform setup each frame and shuts it down when disabled. A later duplicate destroys its
 * own GameObject in Awake before doing any of this.
 */
using PlatformFunc;
using UnityEngine;

public class PlatformHandler : MonoBehaviour
{
    public delegate void PlatformInitialized();
    public static event PlatformHandler.PlatformInitialized OnInit;
    
    private static PlatformHandler runningPlatformHandler;
    private bool ShouldDestroy => runningPlatformHandler != null && runningPlatformHandler != this;

    private void Awake() {
        if (ShouldDestroy)
        {
            Destroy(this.gameObject);
            return;
        }
        
        runningPlatformHandler = this;
        
        DontDestroyOnLoad(this);
        PlatformFunctionality.Instance.Initialize();
        OnInit?.Invoke();
    }

    private void Update()
    {
        PlatformFunctionality.Instance.ActivePlatform.Setup.Update();
    }

    /// <summary>
    /// Skipping duplicates here keeps a destroyed second copy from shutting down the platform that
    /// the surviving instance still uses.
    /// </summary>
    private void OnDisable() {
        if (ShouldDestroy)
        {
            return;
        }
        if (PlatformFunctionality.Debugging)
        {
            Debug.Log("PlatformFunc: Shutting down");
        }
        PlatformFunctionality.Instance.ActivePlatform.Setup.Shutdown();
    }
}
