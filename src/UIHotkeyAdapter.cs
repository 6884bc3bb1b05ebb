/*
 * Each frame, the Button's onClick fires when the configured keyboard key goes down, or when the
 * configured control on the active InControl device is pressed. The device check only runs while
 * the last input came from a device binding. The click only fires if the button's GameObject is
 * active in the hierarchy.
 */
using InControl;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Adds a 'hotkey' to our keybinding button. This makes it so that we can interact with the buttons from the keybinding settings-menu
/// </summary>
[RequireComponent(typeof(Button))]
public class UIHotkeyAdapter : MonoBehaviour
{
	public bool supportKeyboard = false;
	public KeyCode key;

	public bool supportDevice = false;
	public InputControlType controlType;

	private InputControl control;

	private bool wasInputProvidedThisFrame;

	Button _button;
	private Button Button
	{
		get
		{
			if (_button == null)
			{
				_button = GetComponent<Button>();
			}

			return _button;
		}
	}

	private void Update()
	{
		wasInputProvidedThisFrame = false;
		// Requires an InputManager instance before reading the last input type.
		if (supportDevice && InputManager.HasInstance && Lanmevia.Singleton<InputManager>.Instance.PlayerInput.RebindingActions.LastInputType == BindingSourceType.DeviceBindingSource)
		{
			control = InControl.InputManager.ActiveDevice?.GetControl(controlType);

			if (control != null && control.WasPressed)
			{
				wasInputProvidedThisFrame = true;
			}
		}

		if (supportKeyboard && Input.GetKeyDown(key))
		{
			wasInputProvidedThisFrame = true;
		}

		if (wasInputProvidedThisFrame)
		{
			FireClickEvent();
		}
	}

	private void FireClickEvent()
	{
		// Inactive buttons ignore the hotkey, so hidden menus do not respond.
		if (Button.gameObject.activeInHierarchy)
			Button.onClick.Invoke();
	}
}
