/*
 * While active, marks the menu as open, and on release of the UI Back or StartMenu action
 * activates ObjectsToEnable and then deactivates ObjectsToDisable.
 */
using UnityEngine;
using Lanmevia;

public class CloseMenuOnInput : MonoBehaviour
{
    public GameObject[] ObjectsToEnable;
    public GameObject[] ObjectsToDisable;

    private void OnEnable()
    {
        GameManager.IsMenuOpen = true;
        VCPController.SetMenuEnabled();
    }

    private void Update()
    {
        if (gameObject.activeInHierarchy)
        {
            if (Singleton<InputManager>.Instance.PlayerInput.UIPlayerActions.Back.WasReleased || Singleton<InputManager>.Instance.PlayerInput.UIPlayerActions.StartMenu.WasReleased)
            {
                UpdateStates();
            }
        }
    }

    private void UpdateStates()
    {
        // Enabling runs before disabling, so an object listed in both arrays ends up inactive.
        foreach (GameObject ui in ObjectsToEnable)
        {
            ui.SetActive(true);
        }

        foreach (GameObject ui in ObjectsToDisable)
        {
            ui.SetActive(false);
        }
    }
}
