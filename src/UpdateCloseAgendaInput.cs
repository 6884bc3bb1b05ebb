/*
 * Chooses which action's sprite to show for closing the agenda. CloseAgenda's sprite is used if
 * that action has a binding of the kind matching the last input type; otherwise ToggleAgenda's
 * sprite is used.
 */
using Lanmevia;
using InControl;

public class UpdateCloseAgendaInput : BaseUpdateInputDisplay
{
	public override void UpdateImage()
	{
		// Leaves the sprite unchanged while the image library is absent or the application is
		// quitting.
		if (!Singleton<ControllerImageLibrary>.HasInstance || Singleton<ControllerImageLibrary>.applicationIsQuitting)
		{
			return;
		}

		bool keyboardBinding = false;
		if (Singleton<InputManager>.Instance.PlayerInput.UIPlayerActions.CloseAgenda.Bindings.Count > 0)
		{
			foreach (var binding in Singleton<InputManager>.Instance.PlayerInput.UIPlayerActions.CloseAgenda.Bindings)
			{
				// After device input, a DeviceBindingSource counts as a match; after any other
				// input type, a KeyBindingSource does.
				if (Singleton<InputManager>.Instance.PlayerInput.RebindingActions.LastInputType == BindingSourceType.DeviceBindingSource)
				{
					if (binding as DeviceBindingSource != null)
					{
						keyboardBinding = true;
					}
				}
				else if (binding as KeyBindingSource != null)
				{
					keyboardBinding = true;
				}
			}
		}
		Sprite.sprite = Singleton<ControllerImageLibrary>.Instance.FindSpriteForPlayerAction(keyboardBinding ? Singleton<InputManager>.Instance.PlayerInput.UIPlayerActions.CloseAgenda : Singleton<InputManager>.Instance.PlayerInput.UIPlayerActions.ToggleAgenda);
	}
}
