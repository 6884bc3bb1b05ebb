/*
 * Completes the look tutorial step. Once either camera axis input is pressed, it stops listening,
 * and after disableDelay seconds it clears the tutorial wait and deactivates itself. OnEnable
 * resets all state so the step can be reused.
 */
using Lanmevia;
using InControl;
using UnityEngine;

public class IntroLookListener : MonoBehaviour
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
            if (Singleton<InputManager>.Instance.PlayerInput.CameraPlayerActions.CameraHorizontal.IsPressed
                || Singleton<InputManager>.Instance.PlayerInput.CameraPlayerActions.CameraVertical.IsPressed)
            {
                completedInputRequirement = true;
                listenForInput = false;
            }

        }
        if (completedInputRequirement)
        {
            // Adds scaled frame time, so with disableDelay 2 at 60 fps the step ends after about
            // 120 frames.
            secondsAfterInputCounter += Time.deltaTime;
            if (secondsAfterInputCounter >= disableDelay)
            {
                IntroTutorial.WaitForStepCompletion = false;
                gameObject.SetActive(false);
                secondsAfterInputCounter = 0;
            }
        }
    }
}
