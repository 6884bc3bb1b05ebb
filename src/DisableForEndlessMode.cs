/*
 * Deactivates its own game object each time it is enabled while endless mode is on.
 */
using UnityEngine;

public class DisableForEndlessMode : MonoBehaviour {

	void OnEnable()
    {
        if (GameManager.EndlessMode)
            gameObject.SetActive(false);
	}
}
