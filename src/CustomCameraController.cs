/*
 * Drives a camera between two behaviours: a follow mode that trails the target and an orbit mode
 * steered by camera input. Update first decides the mode: camera input switches to orbit at once,
 * and in orbit, vehicle input allowed by the saved preference starts a coroutine that returns to
 * follow after switchDelay seconds without camera input. Update then feeds mouse or controller
 * input into the orbit angles. LateUpdate detects a mode change, runs the outgoing behaviour's
 * OnDisable and the incoming one's OnEnable and Reset, and then updates the active behaviour.
 * Inversion, sensitivity and switching preferences are read from saved settings on enable and
 * after every settings change.
 */
using Cinemachine;
using Lanmevia;
using InControl;
using PlayerPrefsWrapping;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Serialization;

public class CustomCameraController : MonoBehaviour
{
    /// <summary>
    /// Other code may change this at any time, because LateUpdate compares it with previousMode and
    /// runs the switch hooks.
    /// </summary>
    public Mode mode;
    public Transform target;
    /// <summary>
    /// Number of seconds with no camera input that CameraModeSwitch requires before it returns to
    /// follow mode. Any camera input restarts the count.
    /// </summary>
    public float switchDelay = 1f;

    [Space(5)]
    [FormerlySerializedAs("smoothFollowSettings")]
	public CameraSmoothFollow smoothFollow = new CameraSmoothFollow();
	
    [FormerlySerializedAs("orbitSettings")]
	public CameraMouseOrbit mouseOrbit = new CameraMouseOrbit();

    public enum Mode
    {
	    SmoothFollow,
		MouseOrbit
    };

    public enum StateChangePref
    {
		Always,
	    ForwardOnly,
	    Never
    }

    // Current camera management
	[Space(5)]
	Mode previousMode;
	Transform previousTarget;
	Vector3 localTargetOffset;
	Vector3 targetOffset;

    public CinemachineCollider CinemachineCollider
    {
        get
        {
            if (_collider == null) _collider = GetComponentInChildren<CinemachineCollider>(true);
            return _collider;
        }
    }
    
    /// <summary>
    /// Multipliers of 1 or -1 set by the inversion preferences. A value of -1 reverses that axis of
    /// orbit input.
    /// </summary>
    int invertX = 1;
    int invertY = 1;
    float cameraSensitivityMouse = 1f;
    float cameraSensitivityDevice = 1f;
    /// <summary>
    /// True while a CameraModeSwitch coroutine is pending, so that continued vehicle input does not
    /// start a second one.
    /// </summary>
    bool hasInputChanged = false;
    StateChangePref cameraStateChangePref;
    CinemachineCollider _collider;
    Coroutine cameraModeSwitchRoutine;

	/// <summary>
	/// Seeds both behaviours from the current transform, then enables and resets only the one that
	/// matches mode so its smoothing starts from the present state. previousMode is set so that
	/// LateUpdate does not repeat the switch.
	/// </summary>
	void OnEnable()
    {
		// Reset the camera properly
		smoothFollow.Initialize(transform);
		mouseOrbit.Initialize(transform);

		ComputeTargetOffset();

        previousTarget = target;
		if (mode == Mode.MouseOrbit)
        {
			mouseOrbit.OnEnable(transform, target, targetOffset);
			mouseOrbit.Reset(transform, target, targetOffset);
        }
        else
        {
			smoothFollow.OnEnable(transform, target, targetOffset);
			smoothFollow.Reset(transform, target, targetOffset);
        }

		// Set the current mode
		previousMode = mode;

        // And.. go!
        SetPlayerPrefs.OnSettingsChanged += UpdateSettings;

        // Each settings change re-reads all three preferences, whatever key changed.
        CheckInversionPref();
        CheckSensitivityPref();
        CheckStateChangePref();
    }

    void OnDisable()
    {
		// Reset the camera transform to what it was like before, that actually matters for these scripts!
		mouseOrbit.OnDisable(transform, target, targetOffset);
		smoothFollow.OnDisable(transform, target, targetOffset);

        SetPlayerPrefs.OnSettingsChanged -= UpdateSettings;
    }

    void UpdateSettings(string key)
    {
        CheckInversionPref();
        CheckSensitivityPref();
        CheckStateChangePref();
    }

    // Trigger input stuff
    void UpdateState()
	{
		// Any camera input, or the Never preference, forces orbit mode. SetModeOrbit copies the
		// current view angles so the switch does not jump.
		if (Singleton<InputManager>.Instance.PlayerInput.CameraPlayerActions.CameraHorizontal.IsPressed ||
            Singleton<InputManager>.Instance.PlayerInput.CameraPlayerActions.CameraVertical.IsPressed ||
            cameraStateChangePref == StateChangePref.Never)
		{
            if (mode != Mode.MouseOrbit)
                SetModeOrbit();
		}
		else if (mode == Mode.MouseOrbit)
        {
            // An active autopilot counts as vehicle input, so it starts the return to follow mode
            // whatever the preference.
            bool inputChanged = Singleton<AutoPilotManager>.HasInstance && Singleton<AutoPilotManager>.Instance.AutoPilotActive;

            if (!inputChanged)
            {
                switch (cameraStateChangePref)
                {
                    case StateChangePref.Never:
                        inputChanged = false;
                    break;
                    // With ForwardOnly only throttle starts the return; with Always, throttle or
                    // brake does.
                    case StateChangePref.ForwardOnly:
                        inputChanged = Singleton<InputManager>.Instance.PlayerInput.VehiclePlayerActions.ThrottleAxis.IsPressed;
                        break;
                    case StateChangePref.Always:
                        inputChanged = Singleton<InputManager>.Instance.PlayerInput.VehiclePlayerActions.ThrottleAxis.IsPressed || 
                            Singleton<InputManager>.Instance.PlayerInput.VehiclePlayerActions.BrakeAxis.IsPressed;
                        break;
                }
            }

			if (inputChanged)
			{
                if (!hasInputChanged)
				{
					hasInputChanged = true;

                    cameraModeSwitchRoutine = StartCoroutine(CameraModeSwitch());
				}
			}
			else if(cameraModeSwitchRoutine != null)
            {
                StopCoroutine(cameraModeSwitchRoutine);
                cameraModeSwitchRoutine = null;
				hasInputChanged = false;
			}
		}
    }

    // Input from the player
    void UpdateInput()
	{
        // Input
        // Skip input checking during screen transitions
        if (mode == Mode.MouseOrbit && !Singleton<CameraManager>.Instance.IsFadeActive && PlayerMovementController.AllowInput)
        {
            // Starts from the stored angles, wrapped and clamped, and adds this frame's input to
            // them.
            float horizontalCameraPosition = mouseOrbit.OrbitX.WrapAngle();
            float verticalCameraPosition = mouseOrbit.OrbitY.ClampAngle(mouseOrbit.MinVerticalAngle, mouseOrbit.MaxVerticalAngle);
            float controllerDeadzone = 0f;

            // Non-device input is added unscaled by time, while controller input below is
            // multiplied by deltaTime.
            if (Singleton<InputManager>.Instance.PlayerInput.RebindingActions.LastInputType != BindingSourceType.DeviceBindingSource)
			{
				// Mouse orbit
				horizontalCameraPosition += Singleton<InputManager>.Instance.PlayerInput.CameraPlayerActions.CameraHorizontal * ( mouseOrbit.HorizontalSpeedMouse * invertX * cameraSensitivityMouse );
				// Vertical input is subtracted from the pitch, and an invertY of -1 reverses that
				// direction.
				verticalCameraPosition -= Singleton<InputManager>.Instance.PlayerInput.CameraPlayerActions.CameraVertical * ( mouseOrbit.VerticalSpeedMouse * invertY * cameraSensitivityMouse );
			}
			else
            {
                // Each stick axis goes through ApplyDeadZone with its own lower and upper limits
                // before use.
                controllerDeadzone = Utility.ApplyDeadZone(Singleton<InputManager>.Instance.PlayerInput.CameraPlayerActions.CameraVertical, Singleton<InputManager>.Instance.DeadzoneVerticalLower, Singleton<InputManager>.Instance.DeadzoneVerticalUpper);

				float controllerX = Utility.ApplyDeadZone(Singleton<InputManager>.Instance.PlayerInput.CameraPlayerActions.CameraHorizontal, Singleton<InputManager>.Instance.DeadzoneHorizontalLower, Singleton<InputManager>.Instance.DeadzoneHorizontalUpper);

				//Controller orbit
				horizontalCameraPosition += controllerX * ( mouseOrbit.HorizontalSpeedController * Time.deltaTime * cameraSensitivityDevice * invertX);
				verticalCameraPosition -= controllerDeadzone * ( mouseOrbit.VerticalSpeedController * Time.deltaTime * cameraSensitivityDevice * invertY);
			}

            mouseOrbit.OrbitX = horizontalCameraPosition;
            // Pitch is clamped here as well as in the orbit's Update, so the stored value stays
            // within the limits.
            mouseOrbit.OrbitY = Mathf.Clamp(verticalCameraPosition, mouseOrbit.MinVerticalAngle, mouseOrbit.MaxVerticalAngle);
        }
	}

    /// <summary>
    /// Places the camera Distance behind the target along the target's own facing, levels it to a
    /// 2.4 degree pitch and hands control back to follow mode. target must not be null here.
    /// </summary>
    public void ResetCameraPosition()
    {
        Vector3 p = mouseOrbit.GetAdjustedPosition(transform, target);
        transform.position = p;

        Quaternion lookatRotation = Quaternion.LookRotation(target.forward, Vector3.up);
        lookatRotation = Quaternion.Euler(2.4f, lookatRotation.eulerAngles.y, 0);
        transform.rotation = lookatRotation;

        mode = CustomCameraController.Mode.SmoothFollow;
    }

    /// <summary>
    /// The mode is decided before input, so a frame that switches to orbit already applies that
    /// frame's camera input.
    /// </summary>
    void Update()
    {
        UpdateState();
        UpdateInput();
    }
    
    void CheckInversionPref()
    {
        // The preference is stored as an int, and any non-zero value inverts the axis.
        invertX = Convert.ToBoolean(PlayerPrefsWrapper.GetInt("InvertXAxis", 0)) == true ? -1 : 1;
        invertY = Convert.ToBoolean(PlayerPrefsWrapper.GetInt("InvertYAxis", 0)) == true ? -1 : 1;
    }

    void CheckSensitivityPref()
    {
        cameraSensitivityMouse = PlayerPrefsWrapper.GetFloat("CameraSensitivityMouse", 1f);
        cameraSensitivityDevice = PlayerPrefsWrapper.GetFloat("CameraSensitivityDevice", 1f);
    }

    void CheckStateChangePref()
    {
        // Falls back to Always when no value is saved.
        cameraStateChangePref = (StateChangePref)PlayerPrefsWrapper.GetInt("VehicleFollowCamera", (int)StateChangePref.Always);

        // ForwardOnly also makes the follow mode track the target's heading instead of its travel
        // direction.
        if (cameraStateChangePref == StateChangePref.ForwardOnly)
        {
            smoothFollow.IgnoreBackwards = true;
        }
        else
        {
            smoothFollow.IgnoreBackwards = false;
        }
    }

    void LateUpdate()
	{
		if (target != previousTarget)
			previousTarget = target;

		ComputeTargetOffset();
		// The switch hooks run here, after Update has changed mode and before the new behaviour's
		// first Update.
		if (mode != previousMode)
        {
            if (mode == Mode.MouseOrbit)
            {
                smoothFollow.OnDisable(transform, target, targetOffset);
                mouseOrbit.OnEnable(transform, target, targetOffset);
                mouseOrbit.Reset(transform, target, targetOffset);
            }
            else
            {
                mouseOrbit.OnDisable(transform, target, targetOffset);
                smoothFollow.OnEnable(transform, target, targetOffset);
                smoothFollow.Reset(transform, target, targetOffset);
            }
            
			previousMode = mode;
		}

		if (mode == Mode.MouseOrbit)
			mouseOrbit.Update(transform, target, targetOffset);
        else
			smoothFollow.Update(transform, target, targetOffset);
    }

	void SetModeOrbit()
    {
        mode = Mode.MouseOrbit;

        // Clamps the current pitch into the orbit's vertical limits so that entering orbit keeps
        // the view as close to unchanged as those limits allow.
        float x = transform.localRotation.eulerAngles.x.WrapAngle();
        if (x > 180)
            x -= 180;
        if (x < mouseOrbit.MinVerticalAngle)
            x = mouseOrbit.MinVerticalAngle;
        else if (x > 0 && x > mouseOrbit.MaxVerticalAngle)
			x = mouseOrbit.MaxVerticalAngle;

        // This is world yaw. LateUpdate's switch then calls the orbit's OnEnable, which subtracts
        // the target's yaw.
        mouseOrbit.OrbitX = transform.eulerAngles.y.WrapAngle();
        mouseOrbit.OrbitY = x;
    }

	/// <summary>
	/// Waits until switchDelay seconds pass without camera input, then sets follow mode. With
	/// switchDelay 1, a camera nudge at 0.7 s resets the count, so the switch lands at least 1 s
	/// after that nudge. UpdateState stops this coroutine early if vehicle input is released.
	/// </summary>
	public IEnumerator CameraModeSwitch ()
    {
        float time = 0f;
        do
        {
            yield return null;

			if (Singleton<InputManager>.Instance.PlayerInput.CameraPlayerActions.CameraHorizontal.WasPressed ||
				Singleton<InputManager>.Instance.PlayerInput.CameraPlayerActions.CameraVertical.WasPressed ||
				Singleton<InputManager>.Instance.PlayerInput.CameraPlayerActions.CameraHorizontal.IsPressed ||
				Singleton<InputManager>.Instance.PlayerInput.CameraPlayerActions.CameraVertical.IsPressed)
			{
                time = 0f;
                continue;
			}

            // Time accumulates only on frames with no camera input.
            time += Time.deltaTime;
        } 
        while (time < switchDelay);

        // Clears the handle and the flag so the next vehicle input can start a new wait.
        cameraModeSwitchRoutine = null;
        mode = CustomCameraController.Mode.SmoothFollow;

        hasInputChanged = false;
    }
      
    /// <summary>
    /// Both behaviours are reset only while this component is enabled.
    /// </summary>
    public void ResetCamera()
    {
		localTargetOffset = Vector3.zero;

		if (enabled)
        {
            smoothFollow.Reset(transform, target, targetOffset);
			mouseOrbit.Reset(transform, target, targetOffset);
        }
    }

    /// <summary>
    /// The offset stays zero, so both behaviours pivot on the target's position.
    /// </summary>
    void ComputeTargetOffset()
    {
		targetOffset = Vector3.zero;
    }
}
