/*
 * Completes the walk tutorial step. The first frame with walk input starts a timer, and after
 * disableDelay seconds it clears the tutorial wait and deactivates itself. OnEnable resets all
 * state.
 */
using Lanmevia;
using InControl;
using UnityEngine;

public class IntroWalkListener : MonoBehaviour
{
    public float disableDelay = 2;
    private bool listenForInput;
    private float secondsAfterInputCounter;
    private bool completedInputRequirement;
    private void OnEnable()
    {
        secondsAfterInputCounter = 0;
        completedInputRequirement = false;
        listenForInput = true;
    }
    private void Update()
    {
        if (listenForInput)
        {
            if (Singleton<InputManager>.Instance.PlayerInput.Walk.IsPressed)
            {
                completedInputRequirement = true;
                listenForInput = false;
            }

        }
        if (completedInputRequirement)
        {
            secondsAfterInputCounter += Time.deltaTime;
            if (secondsAfterInputCounter >= disableDelay)
            {
                IntroTutorial.WaitForStepCompletion = false;
                gameObject.SetActive(false);
                // Reset so the counter starts from zero; OnEnable also resets it when the step is
                // reused.
                secondsAfterInputCounter = 0;
            }
        }
    }
}
