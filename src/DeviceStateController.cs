/*
 * Shows or hides a GameObject according to the kind of input last used. Each DeviceState entry
 * maps a binding source type (gamepad, mouse or keyboard) to an active flag, and gamepad entries
 * must also match the current controller platform. Awake attaches handlers that call UpdateState:
 * one to the input-type broadcaster, one to InControl's active-device change and, when
 * usePlayerPrefs is set, one to settings changes. OnEnable re-evaluates at once, and OnDestroy
 * removes the handlers. Because the handlers stay attached while the object is inactive, the
 * component can hide its own GameObject and still switch it back on later.
 */
using System;
using UnityEngine;
using InControl;
using PlayerPrefsWrapping;

public class DeviceStateController : MonoBehaviour
{

    [Tooltip("Optional")]
    public Transform target;

    /// <summary>
    /// Default rules: a gamepad hides the object, while mouse and keyboard show it. Only the first
    /// entry whose deviceType matches is used.
    /// </summary>
    public DeviceState[] states = new DeviceState[]
    {
        new DeviceState()
        {
            deviceType = BindingSourceType.DeviceBindingSource,
            state = false,
        },
        new DeviceState()
        {
            deviceType = BindingSourceType.MouseBindingSource,
            state = true,
        },
        new DeviceState()
        {
            deviceType = BindingSourceType.KeyBindingSource,
            state = true,
        }
    };

    /// <summary>
    /// Read in Awake to decide whether to subscribe to settings changes, so changing it afterwards
    /// neither adds nor removes that handler.
    /// </summary>
    public bool usePlayerPrefs = false;

    [SerializeField]
    string settingsString = null;

    [SerializeField]
    bool invert = false;

    [SerializeField]
    int defaultValue = 1;

    void Awake()
    {
        if (usePlayerPrefs)
        {
            SetPlayerPrefs.OnSettingsChanged += CheckPlayerPref;
        }

        gameObject.SetActive(true);

        InputTypeBroadcaster.Instance.LastInputTypeChanged += OnActiveDeviceChanged;
        InControl.InputManager.OnActiveDeviceChanged += OnActiveDeviceChangedTest;
    }

    void OnEnable()
    {
        UpdateState(InputManager.Instance.PlayerInput.RebindingActions.LastInputType);
    }

    void OnDestroy()
    {
        if (usePlayerPrefs)
        {
            SetPlayerPrefs.OnSettingsChanged -= CheckPlayerPref;
        }

        // The broadcaster is only touched when the application is not quitting and an instance
        // already exists.
        if (!InputTypeBroadcaster.applicationIsQuitting)
        {
            if (InputTypeBroadcaster.HasInstance && InputTypeBroadcaster.Instance != null)
            {
                InputTypeBroadcaster.Instance.LastInputTypeChanged -= OnActiveDeviceChanged;
            }
        }

        InControl.InputManager.OnActiveDeviceChanged -= OnActiveDeviceChangedTest;
    }

    void CheckPlayerPref(string key)
    {
        // Reacts only to the literal key "CustomBindings", not to settingsString, and re-evaluates
        // with the input type cached by ControllerImageLibrary.
        if (key == "CustomBindings")
        {
            UpdateState(ControllerImageLibrary.lastInputType);
        }
    }

    /// <summary>
    /// Both applies the setting and returns it. The stored int, or defaultValue when nothing is
    /// stored, counts as true when non-zero, and invert then flips it. Example: a stored 0 with
    /// invert set gives false, which flips to true, so the target is shown. This also fills in
    /// target with this object's transform, after which the target == null branches in UpdateState
    /// are no longer taken.
    /// </summary>
    bool CheckPlayerPrefResult(string key)
    {
        if (key != settingsString)
        {
            return false;
        }

        if (target == null)
        {
            target = gameObject.transform;
        }

        bool playerPrefsValue = Convert.ToBoolean(PlayerPrefsWrapper.GetInt(settingsString, defaultValue));
        bool result = invert ? !playerPrefsValue : playerPrefsValue;

        target.gameObject.SetActive(result);

        return result;
    }

    void OnActiveDeviceChangedTest(InputDevice obj)
    {
        // The device argument is ignored; the input type is read from the rebinding actions
        // instead.
        UpdateState(InputManager.Instance.PlayerInput.RebindingActions.LastInputType);
    }

    void OnActiveDeviceChanged(BindingSourceType type)
    {
        UpdateState(type);
    }

    void UpdateState(BindingSourceType type)
    {
        // Unity's overloaded == reports a destroyed component as null. This matters when an event
        // still fires after destruction, for instance when OnDestroy skipped unsubscribing from
        // the broadcaster during application quit.
        if (this == null || gameObject == null)
        {
            return;
        }

        //If we are using a device state that is based on player prefs, we determine the outcome here
        if (usePlayerPrefs)
        {
            // A false setting has already hidden the target and stops here, so the device rules
            // can never re-show an object the setting has switched off.
            if (!CheckPlayerPrefResult(settingsString))
            {
                return;
            }
        }

        // None falls back to the type cached by ControllerImageLibrary, and to keyboard when that
        // is None too.
        if (type == BindingSourceType.None)
        {
            if (ControllerImageLibrary.lastInputType != BindingSourceType.None)
            {
                type = ControllerImageLibrary.lastInputType;
            }
            else
            {
                type = BindingSourceType.KeyBindingSource;
            }
        }

        if (states == null || states.Length <= 0)
        {
            return;
        }

        // If no entry matches the type, the active state is left as it was.
        for (int i = 0; i < states.Length; i++)
        {
            if (states[i].deviceType == type)
            {
                if (target == null)
                {
                    gameObject.SetActive(states[i].state);
                }
                else
                {
                    target.gameObject.SetActive(states[i].state);
                }

                // For gamepads the entry's state only holds when its platform equals the current
                // controller type; otherwise the object is forced hidden. Since the loop breaks
                // after the first gamepad entry, a later gamepad entry for another platform is
                // never consulted.
                if (type == BindingSourceType.DeviceBindingSource)
                {
                    if (states[i].platform == LakeExtensions.GetControllerType())
                    {

                        if (target == null)
                        {
                            gameObject.SetActive(states[i].state);
                        }
                        else
                        {
                            target.gameObject.SetActive(states[i].state);
                        }
                    }
                    else
                    {
                        if (target == null)
                        {
                            gameObject.SetActive(false);
                        }
                        else
                        {
                            target.gameObject.SetActive(false);
                        }
                    }
                }

                break;
            }
        }
    }
}
