/*
 * Ends a tutorial step the first time a package is picked up from the truck inventory while this
 * object is active.
 */
using Lanmevia;
using InControl;
using UnityEngine;

public class IntroTakeParcelListener : MonoBehaviour
{
    private void OnEnable()
    {
        WorldSpaceMailTruckInventory.OnPickupPackage += Continue;
    }
    private void OnDisable()
    {
        WorldSpaceMailTruckInventory.OnPickupPackage -= Continue;
    }

    private void Continue()
    {
        IntroTutorial.WaitForStepCompletion = false;
        gameObject.SetActive(false);
    }
}
