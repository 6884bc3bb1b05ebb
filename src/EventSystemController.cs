/*
 * Keeps a UI element selected for keyboard or gamepad navigation. Each frame, when the current
 * EventSystem has focus and nothing active is selected, it reselects the last remembered object.
 * If that object is gone or inactive, it falls back to active SetSelectedObject components, then
 * to a found Selectable.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class EventSystemController : MonoBehaviour
{
	private GameObject lastSelectedObject;
	private EventSystem mCurrent;

	/// <summary>
	/// Re-reads EventSystem.current on every access, so a switch to another event system is
	/// followed at once.
	/// </summary>
	private EventSystem Current
	{
		get
		{
			if (mCurrent == null)
			{
				mCurrent = EventSystem.current;
			}
			if (mCurrent != EventSystem.current)
			{
				mCurrent = EventSystem.current;
			}
			return mCurrent;
		}
	}

	public void Reset()
	{
		if (Current == null)
		{
			return;
		}

		Current.SetSelectedGameObject(null);
	}

	void Update()
	{
		if (this.Current == null)
		{
			return;
		}
		if (this.Current.alreadySelecting == false && this.Current.isFocused == true)
		{
			if (this.Current.currentSelectedGameObject == null || this.Current.currentSelectedGameObject.gameObject.activeInHierarchy == false)
			{
				if (this.lastSelectedObject == null || this.lastSelectedObject.gameObject.activeInHierarchy == false)
				{
					var selectableObject = false;
					// Every active SetSelectedObject is checked and selected in turn, so the last
					// one in the returned array ends up selected.
					var setSelectedObjects = FindObjectsOfType<SetSelectedObject>();
					foreach (var item in setSelectedObjects)
					{
						if (item != null && item.isActiveAndEnabled)
						{
							item.CheckSelection();
							this.Current.SetSelectedGameObject(item.gameObject);
							selectableObject = true;
						}
					}
					if (selectableObject == false)
					{
						// If the found Selectable is not interactable, nothing is selected and the
						// search repeats next frame.
						var newObject = FindObjectOfType<Selectable>();
						if (newObject != null && newObject.IsInteractable())
						{
							this.Current.SetSelectedGameObject(newObject.gameObject);
						}
					}
				}
				else
				{
					this.Current.SetSelectedGameObject(this.lastSelectedObject);
				}
			}

		}
		// Remembers the selection even while the EventSystem lacks focus.
		if (this.Current.currentSelectedGameObject != null && this.Current.currentSelectedGameObject != this.lastSelectedObject)
		{
			this.lastSelectedObject = this.Current.currentSelectedGameObject;
		}

	}
}
