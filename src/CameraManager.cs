/*
 * Drives a full-screen fade by animating a CanvasGroup's alpha in coroutines hosted on
 * GameManager, and registers fade and camera commands as Dialogue System Lua functions.
 * FadeRoutine is the shared slot the fade methods check: while it holds a routine, fade-to-black
 * runs its callback at once, and fade-from-black waits its duration and then reports. IsFadeActive
 * is raised when a fade starts and cleared in the completion lambdas before the caller's callback
 * runs, so a fade started from that callback stays marked. The class also repositions the player
 * orbit camera, forces a named virtual camera live, and relays Cinemachine activations to the
 * static OnActiveCameraChanged event.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Cinemachine;
using Lanmevia;
using UnityEngine.Serialization;
using PixelCrushers.DialogueSystem;
using System.Linq.Expressions;
using System.Reflection;

public class CameraManager : Singleton<CameraManager>
{
    public delegate void CameraObscured();
    public delegate void CameraVisible();
    public delegate void CameraSwitchEvent(ICinemachineCamera camera);

    public Camera MainCamera;
    public Camera BackgroundCamera;

    public CanvasGroup CameraFade;
    /// <summary>
    /// Default fade length in seconds; OBSCURED_DURATION below derives from it as 0.6 × 0.6 = 0.36
    /// s.
    /// </summary>
    public const float FADE_DURATION = .6f;
    /// <summary>
    /// Time the screen is obscured by ui instead of the camera render
    /// </summary>
    public const float OBSCURED_DURATION = FADE_DURATION * 0.6f;

    /// <summary>
    /// Set true by every fade entry point, by Fade and by WaitAction; cleared by the completion
    /// lambdas.
    /// </summary>
    public bool IsFadeActive = false;

    /// <summary>
    /// Handle of the coroutine started on GameManager; null means no tracked fade. Fade and
    /// WaitAction null it at their end, just before invoking their callback.
    /// </summary>
    public Coroutine FadeRoutine;

    /// <summary>
    /// Extra seconds WaitAction waits while GameManager.hasDoneFirstTransition is false.
    /// </summary>
    public float firstTimeFadeOut = 5f;
    public event CameraObscured OnCameraObscured;
    public event CameraVisible OnCameraVisible;

    /// <summary>
    /// Static so per-camera listeners can subscribe without a reference to the manager instance.
    /// </summary>
    public static event CameraSwitchEvent OnActiveCameraChanged;

    public bool AnyFadeActive
    {
        get
        {
            // True when either overlay is nearly opaque: this CanvasGroup's alpha or GameManager's
            // FadeImage alpha above 0.95.
            return CameraFade.alpha > 0.95f || (GameManager.HasInstance && GameManager.Instance.FadeImage.color.a > 0.95f);
        }
    }
    public bool ActualFadeActive
    {
        get
        {
            // Short-circuit order checks GameManager and FadeImage before dereferencing them; both
            // overlays must be at least slightly visible (above 0.01) and FadeImage's parent
            // active in the hierarchy.
            return GameManager.HasInstance &&
                GameManager.Instance.FadeImage != null &&
                GameManager.Instance.FadeImage.transform.parent.gameObject.activeInHierarchy &&
                CameraFade != null &&
                CameraFade.alpha > .01f &&
                GameManager.Instance.FadeImage.color.a > .01f;
        }
    }

    public bool ActualScreenObscured
    {
        get
        {
            // Only this manager's overlay counts: alpha 0.96 gives true, exactly 0.95 gives false.
            return CameraFade != null &&
                CameraFade.alpha > .95f;
        }
    }

    public CinemachineVirtualCamera CameraPlayerOTS
    {
        get
        {
            // Looked up through PlayerManager on every access, not cached.
            return PlayerManager.Instance.PlayerAnimationController.CameraPlayerOTS;
        }
    }

    public CinemachineVirtualCamera CameraPlayerCloseup
    {
        get
        {
            return PlayerManager.Instance.PlayerAnimationController.CameraPlayerCloseup;
        }
    }

    /// <summary>
    /// Filled once in Start; stay null if the matching camera was missing at that point.
    /// </summary>
    public CinemachineComposer CameraPlayerOTSComposer { get; set; }
    public CinemachineTransposer CameraPlayerOTSTransposer { get; set; }
    public CinemachineComposer CameraPlayerCloseupComposer { get; set; }
    public CinemachineTransposer CameraPlayerCloseupTransposer { get; set; }

    void Start()
    {
        // Registered here and unregistered in OnDestroy, so the Lua names stay bound to this
        // instance only while it exists.
        RegisterLuaFunctions();

        if (CameraPlayerOTS != null)
        {
            CameraPlayerOTSComposer = CameraPlayerOTS.GetCinemachineComponent<CinemachineComposer>();
            CameraPlayerOTSTransposer = CameraPlayerOTS.GetCinemachineComponent<CinemachineTransposer>();
        }
        
        if (CameraPlayerCloseup != null)
        {
            CameraPlayerCloseupComposer = CameraPlayerCloseup.GetCinemachineComponent<CinemachineComposer>();
            CameraPlayerCloseupTransposer = CameraPlayerCloseup.GetCinemachineComponent<CinemachineTransposer>();
        }
    }

    void OnDestroy()
    {
        UnregisterLuaFunctions();
    }

    /// <summary>
    /// Called from Cinemachine via the event.
    /// 
    /// Don't modify any animators here though because they are FUNCKED!  They need to be running first before
    /// assigning them to cameras. OnEnable may work but so far haven't needed it.
    /// </summary>
    /// <param name="to"></param>
    /// <param name="from"></param>
    public void OnCinemachineCameraActivated(ICinemachineCamera to, ICinemachineCamera from)
    {
        if (OnActiveCameraChanged != null && to != null)
        {
            OnActiveCameraChanged?.Invoke(to);
        }
    }
    
    /// <summary>
    /// Called via event in inspector on CinemachineBrain.
    /// </summary>
    /// <param name="brain"></param>
    public void OnCinemachineCameraCut(CinemachineBrain brain)
    {
        
    }

    public void ResetCamera()
    {
        // Places the camera behind the player model at the orbit Distance along its backward
        // direction; the yaw is the sum of controller and model local yaw, e.g. 90° + 30° = 120°.
        Vector3 playerPosition = PlayerManager.Instance.PlayerController.PlayerModel.transform.position + (PlayerManager.Instance.PlayerController.PlayerModel.transform.forward * -GameManager.Instance.PlayerCameraController.mouseOrbit.Distance);
        float yOffset = ((PlayerManager.Instance.PlayerController.transform.localRotation.eulerAngles.y)
            + (PlayerManager.Instance.PlayerController.PlayerModel.transform.localRotation.eulerAngles.y));

        // The orbit angles are written after the controller's own reset, so these values are the
        // last ones set.
        GameManager.Instance.PlayerCameraController.ResetCamera();
        GameManager.Instance.PlayerCameraController.mouseOrbit.OrbitX = yOffset;
        GameManager.Instance.PlayerCameraController.mouseOrbit.OrbitY = 0;

        GameManager.Instance.PlayerCamera.transform.position = playerPosition;
        GameManager.Instance.PlayerCamera.transform.rotation = Quaternion.Euler(0, yOffset, 0);
    }

    void InstantActivateCamera(string cameraName)
    {
        // GameObject.Find matches by name and only finds active objects; a missing object or
        // missing virtual camera component logs an error and returns without changes.
        GameObject originalCamera = GameObject.Find(cameraName);
        if (originalCamera == null)
        {
            Debug.LogError("InstantActivateCamera command could not find GameObject with name " + cameraName);
            return;
        }
        if (!originalCamera.TryGetComponent<CinemachineVirtualCamera>(out CinemachineVirtualCamera cinemachineCamera))
        {
            Debug.LogError("InstantActivateCamera command found GameObject " + originalCamera.name + ", but it doesn't have a CinemachineVirtualCamera component attached.", originalCamera);
            return;
        }

        // Priority 999 plus moving to the top of its priority subqueue makes this camera win even
        // against others with equal priority.
        cinemachineCamera.Priority = 999;
        cinemachineCamera.MoveToTopOfPrioritySubqueue();

        // Moves this manager's own transform onto the virtual camera's pose, then refreshes the
        // decal renderer if one exists.
        transform.SetPositionAndRotation(cinemachineCamera.transform.position, cinemachineCamera.transform.rotation);

        //decals setup
        if (SCDecals.DecalRenderer.Instance != null)
        {
            SCDecals.DecalRenderer.Instance.Update();
        }
    }

    void SwitchToPlayerCamera()
    {
        // Vehicle camera is disabled and dropped to priority 0 before the player camera is raised
        // to 20 and enabled.
        GameManager.Instance.VehicleCamera.enabled = false;
        GameManager.Instance.VehicleCamera.Priority = 0;

        GameManager.Instance.PlayerCamera.Priority = 20;
        GameManager.Instance.PlayerCameraController.enabled = true;
        GameManager.Instance.PlayerCamera.enabled = true;
        GameManager.Instance.PlayerCamera.MoveToTopOfPrioritySubqueue();

        GameManager.Instance.EnableCameraCollider(true);

        PlayerManager.Instance.PlayerController.LookAtDestination(null);

        // Copies the vehicle camera's rotation into both the transform and the orbit angles.
        // eulerAngles return 0–360, so a pitch of -10° arrives as 350.
        GameManager.Instance.PlayerCamera.transform.rotation = GameManager.Instance.VehicleCamera.transform.rotation;

        GameManager.Instance.PlayerCameraController.mouseOrbit.OrbitX = GameManager.Instance.VehicleCamera.transform.rotation.eulerAngles.y;
        GameManager.Instance.PlayerCameraController.mouseOrbit.OrbitY = GameManager.Instance.VehicleCamera.transform.rotation.eulerAngles.x;
    }

    void RegisterLuaFunctions()
    {
        // The lambdas are never executed; they only let SymbolExtensions pick each MethodInfo, so
        // the literal arguments have no effect. The names must match those in
        // UnregisterLuaFunctions.
        Lua.RegisterFunction("FadeToBlack", this, SymbolExtensions.GetMethodInfo(() => FadeToBlack(0)));
        Lua.RegisterFunction("FadeFromBlack", this, SymbolExtensions.GetMethodInfo(() => FadeFromBlack(0)));
        Lua.RegisterFunction("ResetCamera", this, SymbolExtensions.GetMethodInfo(() => ResetCamera()));
        Lua.RegisterFunction("InstantActivateCamera", this, SymbolExtensions.GetMethodInfo(() => InstantActivateCamera(string.Empty)));
        Lua.RegisterFunction("SwitchToPlayerCamera", this, SymbolExtensions.GetMethodInfo(() => SwitchToPlayerCamera()));
    }

    void UnregisterLuaFunctions()
    {
        Lua.UnregisterFunction("FadeToBlack");
        Lua.UnregisterFunction("FadeFromBlack");
        Lua.UnregisterFunction("ResetCamera");
        Lua.UnregisterFunction("InstantActivateCamera");
        Lua.UnregisterFunction("SwitchToPlayerCamera");
    }

    /// <summary>
    /// Takes double because Lua numbers arrive as double, then narrows to float for the fade.
    /// </summary>
    void FadeToBlack(double duration)
    {
        CameraFadeToBlack(null, (float)duration);
    }

    void FadeFromBlack(double duration)
    {
        CameraFadeFromBlack((float)duration, null);
    }

    public void CancelFade()
    {
        // Stops the coroutine on GameManager, which hosts it; alpha, IsFadeActive and pending
        // callbacks are left as they are.
        if (FadeRoutine != null)
        {
            GameManager.Instance.StopCoroutine(FadeRoutine);
            FadeRoutine = null;
        }
    }

    /// <summary>
    /// Same flow as CameraFadeToBlack but only waits for the duration without changing alpha, then
    /// raises OnCameraObscured.
    /// </summary>
    public void FakeFade(Action callback = null, float duration = .6f)
    {
        IsFadeActive = true;

        if (FadeRoutine == null)
        {
            FadeRoutine = GameManager.Instance.StartCoroutine(Extensions.WaitCallback(duration, () =>
            {
                if(OnCameraObscured != null)
                {
                    OnCameraObscured.Invoke();
                }

                // Cleared before the callback, so a fade the callback starts stays tracked and
                // marked active.
                IsFadeActive = false;
                FadeRoutine = null;

                if (callback != null)
                {
                    callback();
                }
            }));
        }
        else
        {
            // A fade is already tracked: nothing is started and the callback runs immediately.
            callback?.Invoke();
        }
    }

    /// <param name="callback"></param>
    /// <param name="duration">Typical value: Fade -> 0.6, Dialogue -> .1</param>
    public void CameraFadeToBlack(Action callback = null, float duration = FADE_DURATION)
    {
        // Marks the fade active even when a routine is already running and the request is skipped.
        IsFadeActive = true;

        if (FadeRoutine == null)
        {
            FadeRoutine = GameManager.Instance.StartCoroutine(Fade(duration, 1f, () =>
            {
                if (OnCameraObscured != null)
                {
                    OnCameraObscured.Invoke();
                }

                // Cleared before the callback, so a fade the callback starts stays tracked and
                // marked active.
                IsFadeActive = false;
                FadeRoutine = null;

                if (callback != null)
                {
                    callback();
                }
            }));
        }
        else
        {
            callback?.Invoke();
        }
    }

    /// <summary>
    /// Does not set IsFadeActive itself; Fade does so once its coroutine starts.
    /// </summary>
    public void CameraFadeFromBlack(float duration = FADE_DURATION, Action callback = null)
    {
        if (FadeRoutine == null)
        {
            FadeRoutine = GameManager.Instance.StartCoroutine(Fade(duration, 0, () =>
            {
                if (OnCameraVisible != null)
                {
                    OnCameraVisible.Invoke();
                }

                // Cleared before the callback, so a fade the callback starts stays tracked and
                // marked active.
                IsFadeActive = false;
                FadeRoutine = null;

                if (callback != null)
                {
                    callback();
                }
            }));
        }
        else
        {
            // Busy path: no alpha change; after the duration (plus the first-time delay) it raises
            // OnCameraVisible and the callback. This wait is not stored in FadeRoutine.
            GameManager.Instance.StartCoroutine(WaitAction(duration, () =>
            {
                if (OnCameraVisible != null)
                {
                    OnCameraVisible.Invoke();
                }

                if (callback != null)
                {
                    callback();
                }
            }));
        }
    }

    /// <summary>
    /// Fading to black involves more than just fading the camera. It's also used to mask loading screens, jumps, +++. This flag specifically covers
    /// the fading specific to camera transitions.
    /// </summary>
    public bool IsInTransition => FadeRoutine != null;

    /// <summary>
    /// Camera needs to be obscured first obviously.
    /// </summary>
    /// <param name="waitCallback"></param>
    /// <param name="fadeCallback"></param>
    public void CameraWaitAndFadeToClear(Action waitCallback = null, Action fadeCallback = null, bool ignoreMarkingFade = false)
    {
        // Replaces FadeRoutine without checking it. Waits OBSCURED_DURATION, runs waitCallback,
        // then fades to clear over FADE_DURATION: 0.36 + 0.6 = 0.96 s once the first transition is
        // done.
        IsFadeActive = true;

        FadeRoutine = GameManager.Instance.StartCoroutine(WaitAction(OBSCURED_DURATION, () =>
        {
            if (waitCallback != null)
            {
                waitCallback();
            }

            Action finishCB = () =>
            {
                fadeCallback?.Invoke();
                if (!ignoreMarkingFade)
                {
                    IsFadeActive = false;
                }
            };

            CameraFadeFromBlack(FADE_DURATION, finishCB);
        }));
    }

    /// <summary>
    /// Forces the overlay's first child Image fully opaque and disables its Animator and
    /// GameManager's fade Animator, so only the CanvasGroup alpha drives visibility.
    /// </summary>
    System.Collections.IEnumerator Fade(float time, float target, Action callback)
    {
        IsFadeActive = true;

        if (PlayerManager.Instance.Debugging)
        {
            Debug.Log("Start fade. Duration: " + time + ", from: " + CameraFade.alpha + ", to: " + target);
        }

        var image1 = CameraFade.transform.GetChild(0).GetComponent<Image>();
        var col = image1.color;
        col.a = 1;
        image1.color = col;
        if (!CameraFade.gameObject.activeInHierarchy)
        {
            CameraFade.gameObject.SetActive(true);
        }

        if (image1 != null)
        {
            var anim = image1.gameObject.GetComponent<Animator>();
            if (anim != null)
            {
                anim.enabled = false;
            }
        }

        if (GameManager.Instance.FadeAnimator.Animator != null)
        {
            GameManager.Instance.FadeAnimator.transform.parent.gameObject.SetActive(true);
            GameManager.Instance.FadeAnimator.Animator.enabled = false;
        }

        float targetalpha = target;
        var startalpha = CameraFade.alpha;
        float i = 0f;
        // A zero or negative time falls back to 0.2 s. For 0.6 s the rate is about 1.667, so at 60
        // fps i grows by about 0.028 per frame and finishes in about 36 frames.
        float rate = 1f / (time > 0 ? time : .2f);
        // Runs while i ≤ 1, so the last step overshoots; Lerp clamps it, and the alpha is then set
        // exactly to the target.
        while (i <= 1)
        {
            i += Time.deltaTime * rate;
            CameraFade.alpha = Mathf.Lerp(startalpha, targetalpha, i);
            yield return null;
        }

        // Ensure we're finished fading at desired alpha level
        CameraFade.alpha = targetalpha;

        // Cleared before the callback so the callback can start a new fade.
        FadeRoutine = null;
        if (callback != null)
        {
            callback();
        }
    }

    System.Collections.IEnumerator WaitAction(float timeToWait = 1f, Action actionCallback = null)
    {
        IsFadeActive = true;
        // Before the first transition a 0.36 s wait becomes 5 + 0.36 = 5.36 s with the default
        // firstTimeFadeOut.
        if (!GameManager.Instance.hasDoneFirstTransition)
            yield return new WaitForSeconds(firstTimeFadeOut);

        // We only want this waiting period when we're obscured by the fade.
        yield return new WaitForSeconds(timeToWait);

        FadeRoutine = null;

        if (actionCallback != null)
        {
            actionCallback();
        }
    }

    public void UpdateBackgroundCameraFOV()
    {
        // Keeps the background camera's field of view matched to the main camera; it must be
        // called again after each change.
        BackgroundCamera.fieldOfView = MainCamera.fieldOfView;
    }
}
