/*
 * Colors a label by the state of its Selectable. The label shows the disabled color when the
 * Selectable is non-interactable, and otherwise the selected or unselected color as OnSelect and
 * OnDeselect are called. If a manager is assigned, its colors replace the ones set here on each
 * enable.
 */
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Selectable))]
public class SelectableTextChanger : MonoBehaviour
{
	public Text textToChange;
	private Selectable thisInteractable;

	public OptionContainerManager manager;

	public Color selectedColor,unselectedColor,disabledColor;

	public Selectable ThisInteractable
	{
		get
		{
			if (thisInteractable == null)
			{
				thisInteractable = GetComponent<Selectable>();
			}
			return thisInteractable;
		}
	}
	
	public bool ManagerDoesntExist => manager == null;

	private void OnEnable()
	{
		if (manager != null)
		{
			unselectedColor = manager.unselectedColor;
			selectedColor = manager.selectedColor;
			disabledColor = manager.disabledColor;
		}
		SelectRightColor(false);
	}

	public void OnSelect()
	{
		SelectRightColor(true);
	}
	
	public void OnDeselect()
	{
		SelectRightColor(false);
	}
	
	private void SelectRightColor(bool enabled)
	{
		// Non-interactable wins over selection, so a disabled control never shows the selected
		// color.
		if (!ThisInteractable.interactable)
		{
			textToChange.color = disabledColor;
		}
		else
		{
			textToChange.color = enabled ? selectedColor : unselectedColor;
		}
	}
}
