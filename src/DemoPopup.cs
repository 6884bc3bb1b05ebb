/*
 * Hides this popup as soon as it is enabled if PersistentLoadingManager says the popup was already
 * shown.
 */
using UnityEngine;

public class DemoPopup : MonoBehaviour
{
	void OnEnable()
	{
		if (PersistentLoadingManager.HasShownPopup)
		{
			gameObject.SetActive(false);
		}
	}
}
