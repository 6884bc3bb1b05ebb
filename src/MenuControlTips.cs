/*
 * Each frame chooses which action prompts to show from the last input type. Device input shows
 * either the PS pair or the standard pair, depending on LakeExtensions.GetControllerType; any
 * other input hides all four prompts. Unassigned objects are skipped.
 */
using InControl;
using UnityEngine;

public class MenuControlTips : MonoBehaviour
{
	[SerializeField] 
	private GameObject action1Object;
	[SerializeField] 
	private GameObject action2Object;

	[SerializeField]
	private GameObject action1ObjectPS;
	[SerializeField]
	private GameObject action2ObjectPS;
	/// <summary>
	/// This only affects the second prompt of whichever pair is shown. ShowAction2 sets it, and the
	/// next Update applies it.
	/// </summary>
	[SerializeField]
	private bool showAction2 = true;

	private void Update()
	{
		UpdateUI();
	}

	private void UpdateUI()
	{
		var controller = Lanmevia.Singleton<InputManager>.Instance.PlayerInput.RebindingActions.LastInputType == BindingSourceType.DeviceBindingSource;
		if (controller)
		{
			if (LakeExtensions.GetControllerType() == LakeExtensions.ControllerType.Playstation)
			{
				if(action1Object != null) action1Object.SetActive(false);
				if(action2Object != null) action2Object.SetActive(false);
				if(action1ObjectPS != null) action1ObjectPS.SetActive(true);
				if(action2ObjectPS != null) action2ObjectPS.SetActive(showAction2);
			}
			else
			{
				if(action1ObjectPS != null) action1ObjectPS.SetActive(false);
				if(action2ObjectPS != null) action2ObjectPS.SetActive(false);
				if(action1Object != null) action1Object.SetActive(true);
				if(action2Object) action2Object.SetActive(showAction2);
			}
		}
		else
		{
			// Input that is not from a device binding hides every prompt.
			if(action1ObjectPS != null) action1ObjectPS.SetActive(false);
			if(action2ObjectPS != null) action2ObjectPS.SetActive(false);
			if(action1Object != null) action1Object.SetActive(false);
			if(action2Object) action2Object.SetActive(false);
		}
	}

	public void ShowAction2(bool show)
	{
		showAction2 = show;
	}
}
