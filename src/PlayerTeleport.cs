using System.Collections;
using Lanmevia;
using UnityEngine;

/// <summary>
/// Moves the active player, on foot or in the truck, to this transform: optionally behind a fade
/// to black, then waits for the world around the new position to stream in, then fades back.
/// PreloadTeleport streams the target area in ahead of time. Teleports sort by name (the
/// developer window lists them in that order).
/// </summary>
public class PlayerTeleport : MonoBehaviour, System.IComparable<PlayerTeleport>
{
    public bool wasTeleportPreloaded;

    public int CompareTo(PlayerTeleport other)
    {
        return other == null ? 1 : string.CompareOrdinal(name, other.name);
    }

    private Coroutine routine;

    public void Teleport(bool fadeIn = true, bool fadeOut = true, bool waitForLoading = true, bool showLoadingUI = true)
    {
        Run(TeleportRoutine(fadeIn, fadeOut, waitForLoading && !wasTeleportPreloaded, showLoadingUI));
    }

    /// <summary>
    /// Teleports at once whatever is running, for a target that was preloaded.
    /// </summary>
    public void ForceTeleport(bool fadeIn, bool fadeOut, bool waitForLoading)
    {
        Run(TeleportRoutine(fadeIn, fadeOut, waitForLoading, false));
    }

    public void PreloadTeleport()
    {
        wasTeleportPreloaded = false;
        Run(PreloadRoutine());
    }

    private void Run(IEnumerator enumerator)
    {
        if (routine != null)
            StopCoroutine(routine);
        routine = StartCoroutine(enumerator);
    }

    private IEnumerator PreloadRoutine()
    {
        yield return WaitForLoading(false);
        wasTeleportPreloaded = true;
        routine = null;
    }

    private IEnumerator TeleportRoutine(bool fadeIn, bool fadeOut, bool waitForLoading, bool showLoadingUI)
    {
        if (fadeIn && Singleton<CameraManager>.HasInstance)
        {
            bool faded = false;
            Singleton<CameraManager>.Instance.CameraFadeToBlack(() => faded = true);
            yield return new WaitUntil(() => faded);
        }

        MovePlayer();

        if (waitForLoading)
            yield return WaitForLoading(showLoadingUI);

        wasTeleportPreloaded = false;
        if (fadeOut && Singleton<CameraManager>.HasInstance)
            Singleton<CameraManager>.Instance.CameraFadeFromBlack();
        routine = null;
    }

    private void MovePlayer()
    {
        GameObject player = Singleton<PlayerManager>.Instance.ActivePlayer;
        if (player.TryGetComponent(out Rigidbody body))
        {
            body.velocity = Vector3.zero;
            body.angularVelocity = Vector3.zero;
        }
        player.transform.SetPositionAndRotation(transform.position, transform.rotation);
    }

    /// <summary>
    /// Points the streamer at this transform and waits until the scenes around it have loaded.
    /// </summary>
    private IEnumerator WaitForLoading(bool showUI)
    {
        if (showUI && UILoadingStreamer.Instance != null)
            UILoadingStreamer.Instance.Show();

        SimpleSingleton<PersistentLoadingManager>.Instance.SceneLoadingProgress = 0;
        Singleton<PlayerManager>.Instance.TeleportStreamerTarget = gameObject;
        Streamer.ForceUpdatePlayerCellPosition();
        yield return Yielders.Get(.5f);

        while (SimpleSingleton<PersistentLoadingManager>.Instance.SceneLoadingProgress < 1)
            yield return null;

        Singleton<PlayerManager>.Instance.TeleportStreamerTarget = null;
    }
}
