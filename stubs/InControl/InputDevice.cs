// Stand-in for InControl (devices and InputManager): controller devices whose control values the host or a
// test sets, attached to a static InputManager that commits them once per frame and then updates every player
// action set. The update runs on the first read of any input in a frame, and at the latest in the Update of a
// hidden "InControl" object, so frames where nothing reads input are not skipped.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace InControl
{
    /// <summary>A controller. The host sets control values with SetValue; they show from the next frame.</summary>
    public class InputDevice
    {
        /// <summary>The device reported when no controller is active; all its controls read 0.</summary>
        public static readonly InputDevice Null = new InputDevice("None", InputDeviceStyle.Unknown);

        readonly Dictionary<InputControlType, InputControl> controls = new Dictionary<InputControlType, InputControl>();

        public string Name { get; }

        public InputDeviceStyle DeviceStyle { get; set; }

        public InputDevice(string name, InputDeviceStyle style)
        {
            Name = name;
            DeviceStyle = style;
        }

        public InputControl GetControl(InputControlType controlType)
        {
            if (!controls.TryGetValue(controlType, out var control))
            {
                control = new InputControl(controlType);
                controls.Add(controlType, control);
            }
            return control;
        }

        public InputControl Action1 => GetControl(InputControlType.Action1);

        /// <summary>Host/test side: the value (0 = released, 1 = fully pressed) the control has from the next frame on.</summary>
        public void SetValue(InputControlType controlType, float value)
        {
            GetControl(controlType).pendingValue = value;
        }

        /// <summary>Buttons are every control except the stick directions.</summary>
        static bool IsButton(InputControlType type) => type < InputControlType.LeftStickUp || type > InputControlType.RightStickRight;

        public bool AnyButtonIsPressed
        {
            get
            {
                foreach (var control in controls.Values)
                    if (IsButton(control.Target) && control.IsPressed)
                        return true;
                return false;
            }
        }

        public bool AnyButtonWasPressed
        {
            get
            {
                foreach (var control in controls.Values)
                    if (IsButton(control.Target) && control.WasPressed)
                        return true;
                return false;
            }
        }

        /// <summary>Commits the pending values; true when some control got new non-zero input.</summary>
        internal bool Commit()
        {
            bool newInput = false;
            foreach (var control in controls.Values)
            {
                float before = control.RawValue;
                control.Commit(control.pendingValue);
                if (control.RawValue != 0f && control.RawValue != before)
                    newInput = true;
            }
            return newInput;
        }

        /// <summary>Controls whose value is at least threshold (used when listening for a binding).</summary>
        internal IEnumerable<InputControlType> ControlsAbove(float threshold)
        {
            foreach (var control in controls.Values)
                if (control.Target != InputControlType.None && Math.Abs(control.RawValue) >= threshold)
                    yield return control.Target;
        }
    }

    /// <summary>Holds the attached controllers and runs the per-frame input update.</summary>
    public static class InputManager
    {
        static readonly List<InputDevice> devices = new List<InputDevice>();
        static InputDevice activeDevice;
        static int lastUpdateFrame = -1;
        static InputManagerUpdater updater;

        public static event Action<InputDevice> OnActiveDeviceChanged;
        public static event Action<InputDevice> OnDeviceDetached;

        /// <summary>The controller that gave the most recent input (or the one attached first); InputDevice.Null if none.</summary>
        public static InputDevice ActiveDevice
        {
            get
            {
                UpdateIfNeeded();
                return activeDevice ?? InputDevice.Null;
            }
        }

        /// <summary>Host/test side: plugs a controller in. With no active controller it becomes the active one.</summary>
        public static void AttachDevice(InputDevice device)
        {
            if (device == null || device == InputDevice.Null || devices.Contains(device))
                return;
            devices.Add(device);
            if (activeDevice == null)
                SetActiveDevice(device);
        }

        /// <summary>Host/test side: unplugs a controller; raises OnDeviceDetached.</summary>
        public static void DetachDevice(InputDevice device)
        {
            if (!devices.Remove(device))
                return;
            OnDeviceDetached?.Invoke(device);
            if (activeDevice == device)
                SetActiveDevice(devices.Count > 0 ? devices[0] : null);
        }

        static void SetActiveDevice(InputDevice device)
        {
            activeDevice = device;
            OnActiveDeviceChanged?.Invoke(device ?? InputDevice.Null);
        }

        /// <summary>Runs the input update once per engine frame: devices first, then all live action sets.</summary>
        internal static void UpdateIfNeeded()
        {
            EnsureUpdater();
            int frame = Time.frameCount;
            if (frame == lastUpdateFrame)
                return;
            lastUpdateFrame = frame;

            InputDevice newest = null;
            foreach (var device in devices.ToArray())
                if (device.Commit())
                    newest = device;
            if (newest != null && newest != activeDevice)
                SetActiveDevice(newest);

            PlayerActionSet.UpdateAll();
        }

        /// <summary>Creates the hidden updater object if there is none (again after the engine was reset).</summary>
        internal static void EnsureUpdater()
        {
            if (updater != null)
                return;
            var holder = new GameObject("InControl");
            UnityEngine.Object.DontDestroyOnLoad(holder);
            updater = holder.AddComponent<InputManagerUpdater>();
        }
    }

    /// <summary>Runs the input update every frame, even when nothing reads input.</summary>
    sealed class InputManagerUpdater : MonoBehaviour
    {
        void Update() => InputManager.UpdateIfNeeded();
    }
}
