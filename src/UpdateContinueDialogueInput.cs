/*
 * Shows the sprite the ControllerImageLibrary gives for the continue-dialogue action, and does
 * nothing when the library is missing or the application is quitting.
 */
using Lanmevia;

public class UpdateContinueDialogueInput : BaseUpdateInputDisplay
{
	public override void UpdateImage()
	{
		if (!Singleton<ControllerImageLibrary>.HasInstance || Singleton<ControllerImageLibrary>.applicationIsQuitting)
		{
			return;
		}

		Sprite.sprite = Singleton<ControllerImageLibrary>.Instance.FindSpriteForPlayerAction(Singleton<InputManager>.Instance.PlayerInput.DialogPlayerActions.ContinueDialogueLine);
	}
}
