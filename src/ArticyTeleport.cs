/*
 * Marks a teleport destination that registers itself with the CharacterManager while enabled and
 * can preload the streamed area around it before the player arrives. PreloadTeleport freezes the
 * player and points the streamer at this spot through a temporary target object. It then waits
 * until scene loading reports completion, flags wasPreloaded, and unfreezes the player unless a
 * conversation is still running. Registration is skipped while the application or the game is
 * quitting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Lanmevia;
using UnityEngine;

public class ArticyTeleport : MonoBehaviour
{
    [NonSerialized, HideInInspector] public bool wasPreloaded;

    private Coroutine delayedRegisterRoutine;
    private Coroutine waitForLoadingRoutine;

    private void Awake()
    {
        // Every child starts inactive when the component awakes.
        for (int i = 0; i < transform.childCount; i++)
            transform.GetChild(i).gameObject.SetActive(false);
    }

    private void OnEnable()
    {
        if (Singleton<GameManager>.applicationIsQuitting || GameManager.IsQuittingToMenu) return;

        if (Singleton<CharacterManager>.HasInstance && this != null)
            Singleton<CharacterManager>.Instance.RegisterTeleport(this);
        else if (delayedRegisterRoutine != null)
            StopCoroutine(delayedRegisterRoutine);

        // The waiting coroutine calls back once a CharacterManager exists. The callback checks
        // again that the manager exists and that this component has not been destroyed, since it
        // can run frames later.
        delayedRegisterRoutine = StartCoroutine(Extensions.WaitCallback(() => Singleton<CharacterManager>.HasInstance, () =>
        {
            if (Singleton<CharacterManager>.HasInstance && this != null)
                Singleton<CharacterManager>.Instance.RegisterTeleport(this);
        }));
    }

    private void OnDisable()
    {
        // When returning to the menu, any running preload or registration coroutine is stopped
        // instead of unregistering.
        if (GameManager.IsQuittingToMenu && !Singleton<GameManager>.applicationIsQuitting)
            StopAllCoroutines();

        if (!Singleton<GameManager>.applicationIsQuitting && !GameManager.IsQuittingToMenu && Singleton<CharacterManager>.HasInstance)
        {
            if (delayedRegisterRoutine != null && gameObject.activeInHierarchy)
                StopCoroutine(delayedRegisterRoutine);
            // Unregisters only during normal play, while a CharacterManager still exists.
            Singleton<CharacterManager>.Instance.UnregisterTeleport(this);
        }
    }

    /// <summary>
    /// Called while the player continues to dialogue on the teleport point
    /// </summary>
    public void PreloadTeleport()
    {
        // Set player kinematic only while waiting for loading
        SetPlayerKinematic();

        // Automatically show UI while loading if UILoadingStreamer is in the scene
        SimpleSingleton<PersistentLoadingManager>.Instance.SceneLoadingProgress = 0;
        // A second preload call restarts the wait rather than running two waits side by side.
        if (waitForLoadingRoutine != null) StopCoroutine(waitForLoadingRoutine);

        waitForLoadingRoutine = StartCoroutine(WaitForLoading(true, true, () =>
        {
            waitForLoadingRoutine = null;

            wasPreloaded = true;

            // Only reset player kinematic if not in dialogue
            if (!PixelCrushers.DialogueSystem.DialogueManager.IsConversationActive) ResetPlayerKinematic();
        }));
    }

    private void SetPlayerKinematic()
    {
        // Velocity is cleared before the body goes kinematic so it holds still, and vehicle input
        // is blocked alongside it.
        if (Singleton<PlayerManager>.Instance.ActivePlayer.TryGetComponent(out Rigidbody rb))
        {
            rb.velocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
            rb.isKinematic = true;
        }
        VehicleInputHandler.AllowInput = false;
    }

    private void ResetPlayerKinematic()
    {
        if (Singleton<PlayerManager>.Instance.ActivePlayer.TryGetComponent(out Rigidbody rb))
        {
            rb.isKinematic = false;
        }
        VehicleInputHandler.AllowInput = true;
    }

    /// <summary>
    /// The sequence is: show the loading UI if requested and present, aim the streamer at this
    /// transform, wait half a second, and optionally wait for SceneLoadingProgress to reach 1. It
    /// then clears the streamer target and invokes the callback a frame later.
    /// </summary>
    private IEnumerator WaitForLoading(bool showUI, bool wait, Action callback)
    {
        if (UILoadingStreamer.Instance != null && showUI)
            UILoadingStreamer.Instance.Show();

        // Setting a temporary streamer position is necessary for game objects to exist before dialogue lines are spoken
        var tmp = new GameObject("_temporaryStreamerTarget");
        tmp.transform.position = transform.position;
        // The temporary target faces this transform's forward direction with world up.
        tmp.transform.rotation = Quaternion.LookRotation(transform.forward, Vector3.up);
        Singleton<PlayerManager>.Instance.TeleportStreamerTarget = tmp;
        Streamer.ForceUpdatePlayerCellPosition();

        yield return Yielders.Get(.5f);

        if (wait)
            while (SimpleSingleton<PersistentLoadingManager>.Instance.SceneLoadingProgress < 1)
                yield return null;

        yield return null;

        Singleton<PlayerManager>.Instance.TeleportStreamerTarget = null;
        // The temporary object is destroyed one second later rather than immediately.
        Destroy(tmp, 1);
        yield return null;

        if (callback != null) callback();
    }
}
