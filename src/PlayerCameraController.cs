/*
 * Drives the player camera, switching between an orbit mode steered by mouse or controller and a
 * smooth follow mode, and turning camera input into orbit angles each frame. On enable it points
 * the Cinemachine virtual camera at the player's look target, initializes both mode helpers and
 * loads sensitivity, inversion and follow options from player prefs, reloading them whenever
 * settings change. Each Update picks the mode first, then applies input, then lets the active
 * helper move the camera. With dynamic follow on, camera input forces orbit mode, and a walk input
 * change without camera input schedules a delayed return to smooth follow that new camera input
 * cancels.
 */
using System.Collections;
using Cinemachine;
using Lanmevia;
using InControl;
using PlayerPrefsWrapping;
using UnityEngine;
using UnityEngine.Serialization;

public class PlayerCameraController : MonoBehaviour
{
    /// <summary>
    /// Time the camera waits after a walk input change before going back to smooth follow; camera
    /// input during the wait cancels the switch.
    /// </summary>
    [SerializeField] public float FollowModeSwitchDelaySeconds = 1.0f;

    public Mode mode;

    [FormerlySerializedAs("orbitSettings"), Space(5f)]
    public PlayerCameraMouseOrbit mouseOrbit = new PlayerCameraMouseOrbit();
    public PlayerCameraSmoothFollow smoothFollow = new PlayerCameraSmoothFollow();

    /// <summary>
    /// Multipliers read from player prefs, defaulting to 1; mouse input uses the first and device
    /// input the second.
    /// </summary>
    private float sensitivityModifierMouse = 1.0f;
    private float sensitivityModifierDevice = 1.0f;

    [Tooltip("Hard limit on input to prevent overshoot/snapping")]
    public float MaxInputThreshold = 1f;

    public Transform Target;
    public Transform PlayerModel;

    private Mode previousCameraMode;
    private Transform previousTarget;
    private Transform cameraTransform;
    /// <summary>
    /// Holds the pending delayed switch to follow mode; null means none is pending, which lets
    /// UpdateState start at most one at a time.
    /// </summary>
    private Coroutine SwitchModeRoutine;

    #region static
    /// <summary>
    /// Static, so every instance shares these; UpdateSettings sets each to 1 for normal or -1 for
    /// inverted, and they multiply the axis input.
    /// </summary>
    public static float xAxisInvertValue = 1.0f;
    public static float yAxisInvertValue = 1.0f;
    #endregion

    private CinemachineCollider _collider;
    public CinemachineCollider CinemachineCollider
    {
        get
        {
            if (_collider == null)
            {
                _collider = GetComponent<CinemachineCollider>();
            }
            return _collider;
        }
    }

    private CinemachineVirtualCamera _virtualCamera;
    public CinemachineVirtualCamera VirtualCamera
    {
        get
        {
            if (_virtualCamera == null)
            {
                _virtualCamera = GetComponent<CinemachineVirtualCamera>();
            }
            return _virtualCamera;
        }
    }

    private bool isDynamicCameraFollowEnabled = false;

    private bool IsInputOrbitActiveXOR
    {
        get
        {
            return (Singleton<InputManager>.Instance.PlayerInput.CameraPlayerActions.CameraHorizontal.IsPressed ||
                    Singleton<InputManager>.Instance.PlayerInput.CameraPlayerActions.CameraVertical.IsPressed);
        }
    }

    private bool IsInputOrbitActiveAND
    {
        get
        {
            return (Singleton<InputManager>.Instance.PlayerInput.CameraPlayerActions.CameraHorizontal.IsPressed &&
                    Singleton<InputManager>.Instance.PlayerInput.CameraPlayerActions.CameraVertical.IsPressed);
        }
    }

    #region MonoBehaviour API
    void Awake()
    {
        // The collider stays off until the first change in horizontal camera input, where Update
        // turns it on for good.
        CinemachineCollider.enabled = false;
    }

    void OnEnable()
    {
        cameraTransform = GetComponent<Transform>();

        // Needs PlayerManager with its animation and player controllers ready by the time this
        // component is enabled.
        Target = Singleton<PlayerManager>.Instance.PlayerAnimationController.CameraLookTarget.transform;
        PlayerModel = Singleton<PlayerManager>.Instance.PlayerController.transform;

        VirtualCamera.LookAt = Target;
        VirtualCamera.Follow = Target;

        mouseOrbit.Initialize(cameraTransform);
        smoothFollow.Initialize(cameraTransform);

        mouseOrbit.OnEnable(cameraTransform, Target);
        // Reset after the orbit helper's OnEnable so orbit starts from a known pose around the new
        // target.
        mouseOrbit.Reset(cameraTransform, Target);
        previousCameraMode = mode;

        UpdateSettings();
        // Removed again in OnDisable, so a disabled camera no longer reacts to settings changes.
        SetPlayerPrefs.OnSettingsChanged += UpdateSettings;
    }

    /// <summary>
    /// The key argument is not used; any settings change reloads all five values. The default lets
    /// OnEnable call it directly.
    /// </summary>
    private void UpdateSettings(string key = "")
    {
        sensitivityModifierMouse = PlayerPrefsWrapper.GetFloat("CameraSensitivityMouse", 1.0f);
        sensitivityModifierDevice = PlayerPrefsWrapper.GetFloat("CameraSensitivityDevice", 1.0f);
        // The stored int turns into a bool: 0, also the default, leaves dynamic follow off; any
        // other value turns it on.
        isDynamicCameraFollowEnabled = System.Convert.ToBoolean(PlayerPrefsWrapper.GetInt("PlayerFollowCamera", 0));

        // A stored 0 means not inverted and gives 1; any other stored value gives -1.
        xAxisInvertValue = (PlayerPrefsWrapper.GetInt("InvertXAxis", 0) == 0) ? 1.0f : -1.0f;
        yAxisInvertValue = (PlayerPrefsWrapper.GetInt("InvertYAxis", 0) == 0) ? 1.0f : -1.0f;
    }

    void OnDisable()
    {
        mouseOrbit.OnDisable(cameraTransform, Target);
        smoothFollow.OnDisable(cameraTransform, Target);
        SetPlayerPrefs.OnSettingsChanged -= UpdateSettings;
    }
    #endregion

    #region update
    private void UpdateState()
    {
        if (isDynamicCameraFollowEnabled)
        {
            // Any camera axis input forces orbit mode; if orbit is already active it cancels a
            // pending switch, so follow mode only returns after the full delay passes with no
            // camera input.
            if (Singleton<InputManager>.Instance.PlayerInput.CameraPlayerActions.CameraHorizontal.IsPressed || Singleton<InputManager>.Instance.PlayerInput.CameraPlayerActions.CameraVertical.IsPressed)
            {
                if (mode != Mode.MouseOrbit)
                {
                    SetModeOrbit();
                }
                else
                {
                    CancelSwitchCallback();
                }
            }
            else if (mode == Mode.MouseOrbit &&
                Singleton<InputManager>.Instance.PlayerInput.Walk.HasChanged &&
                !Singleton<InputManager>.Instance.PlayerInput.CameraPlayerActions.CameraHorizontal.IsPressed &&
                !Singleton<InputManager>.Instance.PlayerInput.CameraPlayerActions.CameraVertical.IsPressed)
            {
                // The switch runs in ExecuteAfterWait, which clears SwitchModeRoutine after firing
                // so a later walk change can schedule another.
                if (SwitchModeRoutine == null)
                {
                    SwitchModeRoutine = StartCoroutine(ExecuteAfterWait(FollowModeSwitchDelaySeconds, () =>
                    {
                        SetModeSmoothFollow();
                    }));
                }
            }
        }
        else
        {
            // With dynamic follow off, the camera always returns to orbit mode.
            if (mode != Mode.MouseOrbit)
            {
                SetModeOrbit();
            }
        }
    }

    private void UpdateInput()
    {
        // Input is ignored during a camera fade or while player movement input is blocked.
        if (!Singleton<CameraManager>.Instance.IsFadeActive && PlayerMovementController.AllowInput)
        {
            if (mode == Mode.MouseOrbit)
            {
                float mouseOrbitOrbitX = mouseOrbit.OrbitX;
                float mouseOrbitOrbitY = mouseOrbit.OrbitY;

                float cameraVertical = 0.0f;
                float cameraHorizontal = 0.0f;
                // Mouse and keyboard input is used as given each frame, while device input is
                // scaled by Time.smoothDeltaTime so stick speed is per second.
                if (!(Singleton<InputManager>.Instance.PlayerInput.RebindingActions.LastInputType == BindingSourceType.DeviceBindingSource))
                {
                    // Example: with MaxInputThreshold 1, a raw value of 3.2 becomes 1, which
                    // limits how far one frame can turn the camera.
                    cameraVertical = Mathf.Clamp(Singleton<InputManager>.Instance.PlayerInput.CameraPlayerActions.CameraVertical.Value, -MaxInputThreshold, MaxInputThreshold);

                    // Check vertical mouse delta to prevent camera shake at deadzone
                    if (Mathf.Abs(cameraVertical) < Singleton<InputManager>.Instance.DeadzoneVerticalMinMouseDelta)
                        cameraVertical = 0f;

                    // Example: input 0.5, HorizontalSpeedMouse 4, mouse sensitivity 1.5 and x
                    // inverted (-1) lower OrbitX by 0.5 * 4 * 1.5 = 3.
                    mouseOrbitOrbitX += Mathf.Clamp(Singleton<InputManager>.Instance.PlayerInput.CameraPlayerActions.CameraHorizontal.Value, -MaxInputThreshold, MaxInputThreshold) * (mouseOrbit.HorizontalSpeedMouse * sensitivityModifierMouse * xAxisInvertValue);
                    // Subtracted, so with yAxisInvertValue 1 a positive vertical value lowers
                    // OrbitY.
                    mouseOrbitOrbitY -= cameraVertical * (mouseOrbit.VerticalSpeedMouse * sensitivityModifierMouse * yAxisInvertValue);
                }
                else
                {
                    // Values inside each axis's lower and upper dead zone bounds are removed
                    // before scaling.
                    cameraVertical = InControl.Utility.ApplyDeadZone(Singleton<InputManager>.Instance.PlayerInput.CameraPlayerActions.CameraVertical.Value, Singleton<InputManager>.Instance.DeadzoneVerticalLower, Singleton<InputManager>.Instance.DeadzoneVerticalUpper);
                    cameraHorizontal = InControl.Utility.ApplyDeadZone(Singleton<InputManager>.Instance.PlayerInput.CameraPlayerActions.CameraHorizontal.Value, Singleton<InputManager>.Instance.DeadzoneHorizontalLower, Singleton<InputManager>.Instance.DeadzoneHorizontalUpper);
                    mouseOrbitOrbitX += cameraHorizontal * (mouseOrbit.HorizontalSpeedController * Time.smoothDeltaTime * sensitivityModifierDevice * xAxisInvertValue);
                    mouseOrbitOrbitY -= cameraVertical * (mouseOrbit.VerticalSpeedController * Time.smoothDeltaTime * sensitivityModifierDevice * yAxisInvertValue);
                }

                // Example with MinVerticalAngle -30 and MaxVerticalAngle 60: an OrbitY of -45
                // becomes -30 and 75 becomes 60. The upper bound only applies to positive angles.
                if (mouseOrbitOrbitY < mouseOrbit.MinVerticalAngle)
                {
                    mouseOrbitOrbitY = mouseOrbit.MinVerticalAngle;
                }
                else if (mouseOrbitOrbitY > 0f && mouseOrbitOrbitY > mouseOrbit.MaxVerticalAngle)
                {
                    mouseOrbitOrbitY = mouseOrbit.MaxVerticalAngle;
                }

                mouseOrbit.OrbitX = mouseOrbitOrbitX.WrapAngle();
                mouseOrbit.OrbitY = mouseOrbitOrbitY;
            }
            else
            {
                // In follow mode, a change in whether velocity following is allowed restarts
                // follow mode once; storing the new flag afterwards stops the restart from
                // repeating each frame.
                bool followVelocity = smoothFollow.GetAllowFollowVelocity();
                if (followVelocity != smoothFollow.followVelocity)
                {
                    SetModeSmoothFollow();
                    smoothFollow.followVelocity = followVelocity;
                }
            }
        }
    }

    void Update()
    {
        // The camera is frozen while the player is at an arcade machine or the game is paused with
        // a time scale of 0.
        if (ArcadeInteractable.IsPlayerPlaying)
            return;
        if (Time.timeScale == 0f)
            return;

        UpdateState();
        UpdateInput();

        if (Singleton<InputManager>.Instance.PlayerInput.CameraPlayerActions.CameraHorizontal.HasChanged)
        {
            if (CinemachineCollider.enabled == false)
                CinemachineCollider.enabled = true;
        }

        // The helpers only move the camera while movement input is allowed, which freezes it in
        // either mode otherwise.
        if (PlayerMovementController.AllowInput)
        {
            if (mode == Mode.MouseOrbit)
            {
                mouseOrbit.Update(cameraTransform, Target);
            }
            else
            {
                smoothFollow.Update(cameraTransform, Target);
            }
        }
    }
    #endregion

    #region mode setters
    // Reset all values on current target object
    private void SetModeOrbit()
    {
        // Seeds OrbitX from the camera's current yaw and OrbitY from its pitch, clamped the same
        // way as in UpdateInput, so orbiting starts from where the camera already points.
        mode = Mode.MouseOrbit;

        mouseOrbit.OrbitX = cameraTransform.eulerAngles.y.ClampAngle(-360f, 360f);

        float orbitY = cameraTransform.localRotation.eulerAngles.x.WrapAngle();
        if (orbitY > 180f)
        {
            orbitY -= 180f;
        }

        if (orbitY < mouseOrbit.MinVerticalAngle)
        {
            orbitY = mouseOrbit.MinVerticalAngle;
        }
        else if (orbitY > 0f && orbitY > mouseOrbit.MaxVerticalAngle)
        {
            orbitY = mouseOrbit.MaxVerticalAngle;
        }

        mouseOrbit.OrbitY = orbitY;

        // The follow helper is shut down, and the orbit helper is disabled, enabled and reset in
        // that order so it starts fresh from the seeded angles.
        smoothFollow.OnDisable(cameraTransform, Target);

        mouseOrbit.OnDisable(cameraTransform, Target);
        mouseOrbit.OnEnable(cameraTransform, Target);
        mouseOrbit.Reset(cameraTransform, Target);

        // The first time orbit mode starts without the marker key, both inversion prefs are
        // written as 0 and the marker is set, so later entries keep the player's own choice.
        if (!PlayerPrefsWrapper.HasKey(KEY_INVERT))
        {
            PlayerPrefsWrapper.SetInt(KEY_INVERT, DEFAULT_INVERT);
            PlayerPrefsWrapper.SetInt("InvertXAxis", DEFAULT_AXIS);
            PlayerPrefsWrapper.SetInt("InvertYAxis", DEFAULT_AXIS);
        }

        // Going into orbit mode always drops any pending switch back to follow.
        CancelSwitchCallback();
    }

    private const string KEY_INVERT = "ResetInversion";
    private const int DEFAULT_INVERT = 1;
    private const int DEFAULT_AXIS = 0;

    /// <summary>
    /// Mirrors SetModeOrbit: the orbit helper is shut down and the follow helper restarted and
    /// reset. It does not cancel the pending switch, since it is also the callback of that switch.
    /// </summary>
    private void SetModeSmoothFollow()
    {
        mode = Mode.SmoothFollow;

        mouseOrbit.OnDisable(cameraTransform, Target);

        smoothFollow.OnDisable(cameraTransform, Target);
        smoothFollow.OnEnable(cameraTransform, Target);
        smoothFollow.Reset(cameraTransform, Target);
    }

    private void CancelSwitchCallback()
    {
        if (SwitchModeRoutine != null)
        {
            StopCoroutine(SwitchModeRoutine);
            SwitchModeRoutine = null;
        }
    }

    /// <summary>
    /// Clearing the field after the callback lets UpdateState schedule a new switch; when the
    /// routine is stopped early, CancelSwitchCallback clears it instead.
    /// </summary>
    private IEnumerator ExecuteAfterWait(float waitForSeconds, System.Action callback)
    {
        yield return new WaitForSeconds(waitForSeconds);
        callback?.Invoke();
        SwitchModeRoutine = null;
    }

    #endregion
    public void ResetCamera()
    {
        // cameraTransform and Target are only set in OnEnable, so resetting is skipped while the
        // component is disabled.
        if (enabled)
        {
            mouseOrbit.Reset(cameraTransform, Target);
            smoothFollow.Reset(cameraTransform, Target);
        }
    }

    public enum Mode
    {
        SmoothFollow = 0,
        MouseOrbit = 1,
    }
}
