/*
 * Shows the controller hint when the last input came from a device binding, and the clickable
 * button otherwise; this is re-checked every frame.
 */
using InControl;
using UnityEngine;

public class MenuButtonControllerSwitch : MonoBehaviour
{
	[SerializeField] 
	private GameObject clickableButton = null;
	[SerializeField] 
	private GameObject controllerHint = null;

	private void Update()
	{
		SetElements();
	}

	private void SetElements()
	{
		var controller = Lanmevia.Singleton<InputManager>.Instance.PlayerInput.RebindingActions.LastInputType == BindingSourceType.DeviceBindingSource;
		clickableButton.SetActive(!controller);
		controllerHint.SetActive(controller);
	}
}
