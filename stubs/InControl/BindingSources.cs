// Stand-in for InControl (binding sources): keys and key combos read from UnityEngine.Input, mouse buttons,
// movement and scroll read from UnityEngine.Input, and controller controls read from an InputDevice;
// plus the options and callbacks used while an action listens for a new binding.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace InControl
{
    /// <summary>One input an action can be bound to. Two sources are equal when they name the same input.</summary>
    public abstract class BindingSource : IEquatable<BindingSource>
    {
        public abstract string Name { get; }

        public abstract BindingSourceType BindingSourceType { get; }

        /// <summary>The input's value now (0 = not pressed); device is the controller to read, if any.</summary>
        public abstract float GetValue(InputDevice device);

        public abstract bool Equals(BindingSource other);

        public override bool Equals(object obj) => Equals(obj as BindingSource);

        public override int GetHashCode() => Name.GetHashCode() ^ (int)BindingSourceType;

        public static bool operator ==(BindingSource a, BindingSource b)
        {
            if (ReferenceEquals(a, b))
                return true;
            if (a is null || b is null)
                return false;
            return a.Equals(b);
        }

        public static bool operator !=(BindingSource a, BindingSource b) => !(a == b);

        public override string ToString() => Name;
    }

    /// <summary>A key, or several keys held together (e.g. LeftShift + W). Equal combos hold the same keys.</summary>
    public struct KeyCombo
    {
        readonly Key[] keys;

        public KeyCombo(params Key[] keys)
        {
            this.keys = keys == null ? new Key[0] : keys.Distinct().ToArray();
        }

        internal IReadOnlyList<Key> Keys => keys ?? new Key[0];

        /// <summary>The index-th key of the combo.</summary>
        public Key GetInclude(int index) => Keys[index];

        internal bool SameKeys(KeyCombo other) =>
            Keys.Count == other.Keys.Count && Keys.All(k => other.Keys.Contains(k));

        public override string ToString() => Keys.Count == 0 ? "None" : string.Join(" + ", Keys);
    }

    public class KeyBindingSource : BindingSource
    {
        static readonly Dictionary<Key, KeyCode?> keyCodes = new Dictionary<Key, KeyCode?>();

        public KeyCombo Control { get; }

        public KeyBindingSource(params Key[] keys)
        {
            Control = new KeyCombo(keys);
        }

        public override string Name => Control.ToString();

        public override BindingSourceType BindingSourceType => BindingSourceType.KeyBindingSource;

        /// <summary>1 while every key of the combo is held, else 0. Key.None is never held.</summary>
        public override float GetValue(InputDevice device)
        {
            if (Control.Keys.Count == 0)
                return 0f;
            foreach (var key in Control.Keys)
                if (!IsKeyHeld(key))
                    return 0f;
            return 1f;
        }

        public override bool Equals(BindingSource other) =>
            other is KeyBindingSource keySource && Control.SameKeys(keySource.Control);

        internal static bool IsKeyHeld(Key key)
        {
            var code = ToKeyCode(key);
            return code.HasValue && Input.GetKey(code.Value);
        }

        /// <summary>The engine KeyCode of the same name (Key0..Key9 -> Alpha0..Alpha9); null if it has none.</summary>
        static KeyCode? ToKeyCode(Key key)
        {
            if (!keyCodes.TryGetValue(key, out var code))
            {
                string name = key.ToString();
                if (key >= Key.Key0 && key <= Key.Key9)
                    name = "Alpha" + (key - Key.Key0);
                code = key != Key.None && Enum.TryParse(name, out KeyCode parsed) ? parsed : (KeyCode?)null;
                keyCodes[key] = code;
            }
            return code;
        }

        internal static bool IsModifier(Key key) => key >= Key.LeftShift && key <= Key.RightAlt;
    }

    public class MouseBindingSource : BindingSource
    {
        public Mouse Control { get; }

        public MouseBindingSource(Mouse mouseControl)
        {
            Control = mouseControl;
        }

        public override string Name => Control.ToString();

        public override BindingSourceType BindingSourceType => BindingSourceType.MouseBindingSource;

        /// <summary>Buttons give 1 while held; movement and scroll give the positive part of the engine's
        /// "Mouse X" / "Mouse Y" / "Mouse ScrollWheel" axes in the named direction.</summary>
        public override float GetValue(InputDevice device)
        {
            switch (Control)
            {
                case Mouse.LeftButton: return Input.GetMouseButton(0) ? 1f : 0f;
                case Mouse.RightButton: return Input.GetMouseButton(1) ? 1f : 0f;
                case Mouse.MiddleButton: return Input.GetMouseButton(2) ? 1f : 0f;
                case Mouse.PositiveX: return Math.Max(0f, Input.GetAxisRaw("Mouse X"));
                case Mouse.NegativeX: return Math.Max(0f, -Input.GetAxisRaw("Mouse X"));
                case Mouse.PositiveY: return Math.Max(0f, Input.GetAxisRaw("Mouse Y"));
                case Mouse.NegativeY: return Math.Max(0f, -Input.GetAxisRaw("Mouse Y"));
                case Mouse.PositiveScrollWheel: return Math.Max(0f, Input.GetAxis("Mouse ScrollWheel"));
                case Mouse.NegativeScrollWheel: return Math.Max(0f, -Input.GetAxis("Mouse ScrollWheel"));
                default: return 0f;
            }
        }

        public override bool Equals(BindingSource other) =>
            other is MouseBindingSource mouseSource && mouseSource.Control == Control;
    }

    public class DeviceBindingSource : BindingSource
    {
        public InputControlType Control { get; }

        public DeviceBindingSource(InputControlType control)
        {
            Control = control;
        }

        public override string Name => Control.ToString();

        public override BindingSourceType BindingSourceType => BindingSourceType.DeviceBindingSource;

        public override float GetValue(InputDevice device)
        {
            if (device == null || Control == InputControlType.None)
                return 0f;
            return device.GetControl(Control).RawValue;
        }

        public override bool Equals(BindingSource other) =>
            other is DeviceBindingSource deviceSource && deviceSource.Control == Control;
    }

    /// <summary>What an action accepts while listening for a binding, and the callbacks it raises.</summary>
    public class BindingListenOptions
    {
        public bool IncludeControllers = true;
        /// <summary>Kept for the game's settings; every stand-in controller counts as known.</summary>
        public bool IncludeUnknownControllers = false;
        /// <summary>Kept for the game's settings; every stand-in control counts as standard.</summary>
        public bool IncludeNonStandardControls = true;
        public bool IncludeKeys = true;
        public bool IncludeMouseButtons = false;
        public bool IncludeMouseScrollWheel = false;
        /// <summary>When false, modifier keys are only taken as part of a combo with another key.</summary>
        public bool IncludeModifiersAsFirstClassKeys = false;
        /// <summary>When false, a source already bound to another action of the same set is rejected
        /// (or taken from it, with UnsetDuplicateBindingsOnSet).</summary>
        public bool AllowDuplicateBindingsPerSet = false;
        public bool UnsetDuplicateBindingsOnSet = false;
        /// <summary>Above 0: adding a binding beyond this many of one BindingSourceType drops the oldest of that type.</summary>
        public int MaxAllowedBindingsPerType = 0;

        /// <summary>Asked first for each input found; false discards it and listening goes on.</summary>
        public Func<PlayerAction, BindingSource, bool> OnBindingFound;
        public Action<PlayerAction, BindingSource> OnBindingAdded;
        /// <summary>A rejected input does not end listening.</summary>
        public Action<PlayerAction, BindingSource, BindingSourceRejectionType> OnBindingRejected;
        /// <summary>Raised whenever listening ends (binding added or listening stopped).</summary>
        public Action<PlayerAction> OnBindingEnded;
    }
}
