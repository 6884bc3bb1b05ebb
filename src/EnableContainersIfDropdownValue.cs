/*
 * Makes each listed object's Selectable interactable only while the dropdown shows the configured
 * index. It subscribes on enable and applies the current value at once, so the state is right
 * before the first change.
 */
using UnityEngine;
using UnityEngine.UI;

public class EnableContainersIfDropdownValue : MonoBehaviour
{
	[SerializeField] private Dropdown dropdown;
	[SerializeField] private int valueToEnableOn;
	[SerializeField] private GameObject[] objectsToControl;

	public Dropdown Dropdown
	{
		get
		{
			if (dropdown == null)
			{
				dropdown = GetComponent<Dropdown>();
			}
			return dropdown;
		}
	}

	private void OnEnable()
	{
		Dropdown.onValueChanged.AddListener(OnChange);

		OnChange(Dropdown.value);
	}

	private void OnChange(int newValue)
	{
		for (int i = 0; i < objectsToControl.Length; i++)
		{
			objectsToControl[i].GetComponent<Selectable>().interactable = newValue == valueToEnableOn;
		}
	}
}
