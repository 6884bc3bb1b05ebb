using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Keeps one menu entry selected in the EventSystem, recovering when the selection is lost or
/// becomes inactive.
/// </summary>
public class MenuSelectedObjectHandler : MonoBehaviour
{
	[SerializeField]
	private GameObject selectedItem;
	
	// The last object selected. Assign to select on start.
	public GameObject SelectedItem
	{
		get => selectedItem;
		set
		{
			selectedItem = value;
			OnLastSelectedChange();
		}
	}

	// Candidate objects to select when nothing valid is selected
	public GameObject[] menuItems;

	// The EventSystem used to select objects (automatically grabbed)
	private EventSystem EventSystem => EventSystem.current;

	// Routine used to select empty object after one frame.
	private Coroutine routine;
	private bool RoutineRunning => routine != null;
	
	public EventSystemController overrideController;

	/// <summary>
	/// Another EventSystemController is switched off while this handler owns selection and restored
	/// on disable.
	/// </summary>
	private void OnEnable()
	{
		if (overrideController)
		{
			overrideController.enabled = false;
		}
		
		if (SelectedItem != null)
			routine = StartCoroutine(ChangeFocus());
	}

	private void OnDisable()
	{
		if (overrideController)
		{
			overrideController.enabled = true;
		}
	}

	/// <summary>
	/// Skipped while a game load is in progress.
	/// </summary>
	private void LateUpdate()
	{
		if (EventSystem == null || GameManager.IsGameLoading) return;
		if (SelectedItem == null)
		{
			SelectedItem = FindSelectableObject();
		}
		else if(SelectedItem != EventSystem.currentSelectedGameObject ||
		        !SelectedItem.activeInHierarchy)
		{
			// While the one-frame refocus is pending, no new selection is decided.
			if (!RoutineRunning)
			{
				if (EventSystem.currentSelectedGameObject == null ||
				    !EventSystem.currentSelectedGameObject.activeInHierarchy)
				{
					if (SelectedItem == null ||
					    !SelectedItem.activeInHierarchy)
					{
						SelectedItem = FindSelectableObject();
					}
					else
					{
						if (routine == null)
						{
							routine = StartCoroutine(ChangeFocus());
						}
					}
				}
				else
				{
					// A valid object selected elsewhere, such as by navigation, becomes the
					// remembered item.
					SelectedItem = EventSystem.currentSelectedGameObject;
				}
			}
		}
	}

	private void OnLastSelectedChange()
	{
		if (routine == null)
		{
			routine = StartCoroutine(ChangeFocus());
		}
	}

	/// <summary>
	/// Returns the first active menu item with a Selectable, in array order; null when none
	/// qualify.
	/// </summary>
	private GameObject FindSelectableObject()
	{
		for (var i = 0; i < menuItems.Length; i++)
		{
			if (menuItems[i].GetComponent<Selectable>() && menuItems[i].activeInHierarchy)
			{
				return menuItems[i];
			}
		}

		Debug.LogErrorFormat(gameObject, "Can't find GameObject to select in menu");
		return null;
	}

	// This trick lets the buttons of your menu be highlighted correctly
	// when the menu is navigated using directional input, and then deselected
	// when the mouse is used.
	private IEnumerator ChangeFocus()
	{
		if (SelectedItem == null || !SelectedItem.activeInHierarchy)
		{
			// The stored item is replaced with the first valid candidate, if any.
			selectedItem = FindSelectableObject();
			if (selectedItem == null)
			{
				// Wait a frame so the caller has stored this routine before it is cleared.
				yield return null;
				routine = null;
				yield break;
			}
		}
		
		
		// Clearing the selection for one frame before reselecting makes the button get a fresh
		// select event and redraw its highlight.
		EventSystem.SetSelectedGameObject(null);
		EventSystem.firstSelectedGameObject = null;
		yield return null;
		if (EventSystem != null)
		{
			EventSystem.SetSelectedGameObject(selectedItem);
			EventSystem.firstSelectedGameObject = selectedItem;
		}

		// Cleared so later refocus in LateUpdate and OnLastSelectedChange can start again.
		routine = null;
	}
}
