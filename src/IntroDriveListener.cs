/*
 * Finishes the intro driving step when the player, in a vehicle with an active controller, presses
 * throttle. Enabling sets the player camera priority to 0. On throttle it releases the tutorial
 * wait and toggles the configured objects. It also enables AI car spawning and makes any
 * skip-intro button non-interactable.
 */
using Cinemachine;
using Lanmevia;
using UnityEngine;
using UnityEngine.UI;

public class IntroDriveListener : MonoBehaviour
{
    public GameObject[] ObjectsToEnable;
    public GameObject[] ObjectsToDisable;

    private void OnEnable()
    {
        GameManager.Instance.PlayerCamera.Priority = 0;
    }

    void Update()
    {
        if (!PlayerManager.Instance.IsInVehicle)
            return;
        
        if ((this.gameObject.activeInHierarchy &&
             GameManager.Instance.VehicleController.gameObject.activeInHierarchy &&
             InputManager.Instance.PlayerInput.VehiclePlayerActions.ThrottleAxis.WasPressed) )
        {
            IntroTutorial.WaitForStepCompletion = false;
            // Deactivating stops Update, so this block runs only once.
            this.gameObject.SetActive(false);

            Debug.Log("Start game after intro");

            // A null array is skipped.
            if (ObjectsToEnable != null)
            {
                foreach (var go in ObjectsToEnable)
                {
                    go.gameObject.SetActive(true);
                }
            }

            if (ObjectsToDisable != null)
            {
                foreach (var go in ObjectsToDisable)
                {
                    go.gameObject.SetActive(false);
                }
            }


            AICarManager.AllowSpawningCars = true;

            if (GameManager.Instance.SkipIntroButton != null)
            {
                GameManager.Instance.SkipIntroButton.interactable = false;
            }
        }
    }
}
