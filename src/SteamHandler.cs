/*
 * Keeps a single live instance that listens for the platform's game-interruption event and, when
 * PlatformFunctionality.Debugging is set, logs the Steam overlay opening or closing.
 */
using PlatformFunc;
using UnityEngine;

public class SteamHandler : MonoBehaviour
{
    /// <summary>
    /// The first instance to wake; later ones compare against it. Unity's == treats a destroyed
    /// instance as null, so a new instance can take over once it is gone.
    /// </summary>
    private static SteamHandler runningSteamHandler;
    private bool ShouldDestroy
    {
        get
        {
            return runningSteamHandler != null && runningSteamHandler != this;
        }
    }

    private void Awake()
    {
        if (ShouldDestroy)
        {
            Destroy(gameObject);
            return;
        }

        runningSteamHandler = this;
    }

    private void OnEnable()
    {
        // Destroy takes effect at the end of the frame, so OnEnable still runs on a duplicate;
        // this check keeps the duplicate from subscribing.
        if (ShouldDestroy)
        {
            return;
        }

        PlatformFunctionality.OnGameInterruption += OnGameOverlayActivated;
    }

    private void OnDisable()
    {
        // Removing a handler that was never added has no effect, so duplicates pass through here
        // without changing the event.
        PlatformFunctionality.OnGameInterruption -= OnGameOverlayActivated;
    }

    private void OnGameOverlayActivated(bool interrupted)
    {
        if(interrupted)
        {
            if(PlatformFunctionality.Debugging)
            {
                Debug.Log("Steam Overlay has been activated");
            }
        }
        else
        {
            if (PlatformFunctionality.Debugging)
            {
                Debug.Log("Steam Overlay has been closed");
            }
        }
    }
}
