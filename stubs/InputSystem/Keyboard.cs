// Stand-in for the Unity Input System's Keyboard (UnityEngine.InputSystem): one current keyboard with a
// QWERTY layout, whose W key reports the display name "W".
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class Keyboard
    {
        public static Keyboard current { get; } = new Keyboard();

        /// <summary>The key in the W position; its displayName is the layout's label ("W" on QWERTY, "Z" on AZERTY).</summary>
        public KeyControl wKey { get; } = new KeyControl("W");
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class KeyControl
    {
        public KeyControl(string displayName)
        {
            this.displayName = displayName;
        }

        /// <summary>The label of the key in the current layout; settable to simulate another layout.</summary>
        public string displayName { get; set; }
    }
}
