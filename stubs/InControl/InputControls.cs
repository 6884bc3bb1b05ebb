// Stand-in for InControl (controls): one- and two-axis controls whose state is committed once per frame
// by InputManager, with pressed/released edges against the previous frame.
using System;
using UnityEngine;

namespace InControl
{
    /// <summary>A single value (0 = released). Reading any member brings input up to date for this frame.</summary>
    public class OneAxisInputControl
    {
        /// <summary>Project-added switch: while false every control reads as released (Value 0, no edges).</summary>
        public static bool AllowInput = true;

        float value, lastValue;

        /// <summary>Takes this frame's value; the previous one is kept for the edge checks.</summary>
        internal void Commit(float newValue)
        {
            lastValue = value;
            value = AllowInput ? newValue : 0f;
        }

        /// <summary>Forgets the current and previous value (nothing pressed, no edge).</summary>
        internal void ClearState()
        {
            value = 0f;
            lastValue = 0f;
        }

        /// <summary>This frame's value without the AllowInput gate or a frame update (used while updating).</summary>
        internal float RawValue => value;

        public float Value
        {
            get
            {
                InputManager.UpdateIfNeeded();
                return AllowInput ? value : 0f;
            }
        }

        public bool IsPressed => Value != 0f;

        public bool WasPressed
        {
            get
            {
                InputManager.UpdateIfNeeded();
                return AllowInput && value != 0f && lastValue == 0f;
            }
        }

        public bool WasReleased
        {
            get
            {
                InputManager.UpdateIfNeeded();
                return AllowInput && value == 0f && lastValue != 0f;
            }
        }

        public bool HasChanged
        {
            get
            {
                InputManager.UpdateIfNeeded();
                return AllowInput && value != lastValue;
            }
        }

        public static implicit operator bool(OneAxisInputControl control) => control != null && control.IsPressed;

        public static implicit operator float(OneAxisInputControl control) => control == null ? 0f : control.Value;
    }

    /// <summary>One control of a controller device (a button, trigger or stick direction).</summary>
    public class InputControl : OneAxisInputControl
    {
        internal InputControlType Target { get; }

        /// <summary>Value set by the host for the next frame.</summary>
        internal float pendingValue;

        internal InputControl(InputControlType target)
        {
            Target = target;
        }
    }

    /// <summary>Two values (X, Y) read together as a Vector2.</summary>
    public class TwoAxisInputControl
    {
        float x, y, lastX, lastY;

        internal void Commit(float newX, float newY)
        {
            lastX = x;
            lastY = y;
            x = OneAxisInputControl.AllowInput ? newX : 0f;
            y = OneAxisInputControl.AllowInput ? newY : 0f;
        }

        internal void ClearState()
        {
            x = y = lastX = lastY = 0f;
        }

        bool Allowed
        {
            get
            {
                InputManager.UpdateIfNeeded();
                return OneAxisInputControl.AllowInput;
            }
        }

        public Vector2 Value => Allowed ? new Vector2(x, y) : new Vector2(0f, 0f);

        public Vector2 Vector => Value;

        public bool IsPressed => Allowed && (x != 0f || y != 0f);

        public bool WasPressed => Allowed && (x != 0f || y != 0f) && lastX == 0f && lastY == 0f;

        public bool HasChanged => Allowed && (x != lastX || y != lastY);
    }

    public static class Utility
    {
        /// <summary>Maps |value| from [lowerDeadZone, upperDeadZone] onto [0, 1], keeping the sign:
        /// below the lower bound gives 0, above the upper bound gives ±1.</summary>
        public static float ApplyDeadZone(float value, float lowerDeadZone, float upperDeadZone)
        {
            float magnitude = Math.Abs(value);
            if (magnitude <= lowerDeadZone)
                return 0f;
            if (upperDeadZone <= lowerDeadZone)
                return Math.Sign(value);
            float scaled = Math.Min(1f, (magnitude - lowerDeadZone) / (upperDeadZone - lowerDeadZone));
            return Math.Sign(value) * scaled;
        }
    }
}
