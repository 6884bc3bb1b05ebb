/*
 * Completes the map tutorial step when the map toggle is released and the player has not paused.
 * It clears the tutorial wait, deactivates itself, toggles both object lists and allows AI cars to
 * spawn. Enabling it drops the player camera's priority to 0.
 */
using Cinemachine;
using Lanmevia;
using InControl;
using UnityEngine;

public class IntroOpenMapListener : MonoBehaviour
{
    public GameObject[] ObjectsToEnable;
    public GameObject[] ObjectsToDisable;

    private void OnEnable()
    {
        Singleton<GameManager>.Instance.PlayerCamera.Priority = 0;
    }

    private void Update()
    {
        if (gameObject.activeInHierarchy)
        {
            if (Singleton<InputManager>.Instance.PlayerInput.MapPlayerActions.ToggleMap.WasReleased)
            {
                if (!GameManager.IsGamePausedByPlayer)
                {
                    IntroTutorial.WaitForStepCompletion = false;
                    // Deactivating does not stop the rest of this call, so the lists are still
                    // toggled afterwards.
                    gameObject.SetActive(false);
                    UpdateObjectsToEnable();
                    UpdateObjectsToDisable();
                    AICarManager.AllowSpawningCars = true;
                }
            }
        }
    }

    private void UpdateObjectsToDisable()
    {
        if (ObjectsToDisable != null)
        {
            foreach (GameObject GAM in ObjectsToDisable)
            {
                GAM.gameObject.SetActive(false);
            }
        }
    }

    private void UpdateObjectsToEnable()
    {
        if (ObjectsToEnable != null)
        {
            foreach (GameObject GAM in ObjectsToEnable)
            {
                GAM.gameObject.SetActive(true);
            }
        }
    }
}
