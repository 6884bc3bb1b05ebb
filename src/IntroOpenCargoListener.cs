/*
 * Ends a tutorial step when the cargo door animation opens or closes, depending on Mode, through
 * PlayerManager static events hooked in OnEnable and removed in OnDisable. In Open mode, releasing
 * close-inventory also ends the step, after setting a 3-second tutorial wait.
 */
using Lanmevia;
using InControl;
using UnityEngine;

public class IntroOpenCargoListener : MonoBehaviour
{
    public enum DoorMode
    {
        Open,
        Close
    }

    public DoorMode Mode = DoorMode.Open;


    private void OnEnable()
    {
        if (Mode == DoorMode.Open)
        {
            PlayerManager.OnAnimateCargoOpen += Continue;
        }

        else
        {
            PlayerManager.OnAnimateCargoClose += Continue;
        }

    }
    private void OnDisable()
    {
        PlayerManager.OnAnimateCargoClose -= Continue;
        PlayerManager.OnAnimateCargoOpen -= Continue;
    }

    private void Continue()
    {
        IntroTutorial.WaitForStepCompletion = false;
        gameObject.SetActive(false);
    }

    void Update()
    {
        if (Mode == DoorMode.Open)
        {
            if (Singleton<InputManager>.Instance.PlayerInput.InventoryPlayerActions.CloseInventory.WasReleased)
            {
                IntroTutorial.currentWaitDuration = 3.0f;
                Continue();
            }
        }
    }
}
