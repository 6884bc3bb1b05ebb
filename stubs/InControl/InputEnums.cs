// Stand-in for InControl (input enums): the key, mouse, controller and binding-kind names the game uses.
namespace InControl
{
    /// <summary>Keyboard keys a KeyBindingSource can hold. Each maps to the UnityEngine.KeyCode of the same
    /// name (Key0..Key9 map to Alpha0..Alpha9).</summary>
    public enum Key
    {
        None,
        LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt,
        Escape, Tab, Space, Return, Backspace, Delete, Insert, Home, End, PageUp, PageDown,
        UpArrow, DownArrow, LeftArrow, RightArrow,
        Minus, Equals, Comma, Period, Slash,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Key0, Key1, Key2, Key3, Key4, Key5, Key6, Key7, Key8, Key9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    /// <summary>Mouse buttons, movement directions and scroll directions.</summary>
    public enum Mouse
    {
        None,
        LeftButton, RightButton, MiddleButton,
        NegativeX, PositiveX, NegativeY, PositiveY,
        PositiveScrollWheel, NegativeScrollWheel
    }

    /// <summary>Controls of a controller device. Stick directions are separate controls (0..1 each).</summary>
    public enum InputControlType
    {
        None,
        LeftStickUp, LeftStickDown, LeftStickLeft, LeftStickRight,
        RightStickUp, RightStickDown, RightStickLeft, RightStickRight,
        DPadUp, DPadDown, DPadLeft, DPadRight,
        LeftTrigger, RightTrigger, LeftBumper, RightBumper,
        Action1, Action2, Action3, Action4,
        ActionBottom, ActionRight, ActionLeft,
        Start, Menu
    }

    /// <summary>Controller families. The order matters: the game tests ranges
    /// (PlayStation2..PlayStation4, Xbox360..XboxSeriesX).</summary>
    public enum InputDeviceStyle
    {
        Unknown,
        Xbox360, XboxOne, XboxSeriesX,
        PlayStation2, PlayStation3, PlayStation4, PlayStation5,
        NintendoSwitch,
        Steam
    }

    /// <summary>Kind of a binding. The game compares by order (values after DeviceBindingSource are keyboard/mouse).</summary>
    public enum BindingSourceType
    {
        None,
        DeviceBindingSource,
        KeyBindingSource,
        MouseBindingSource,
        UnknownDeviceBindingSource
    }

    /// <summary>Why a binding found while listening was not taken.</summary>
    public enum BindingSourceRejectionType
    {
        None,
        DuplicateBindingOnAction,
        DuplicateBindingOnActionSet
    }
}
