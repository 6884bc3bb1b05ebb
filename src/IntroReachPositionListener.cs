/*
 * Ends a tutorial step when a Player-tagged collider enters or stays in this trigger. It clears
 * the tutorial wait, deactivates the object and then invokes OnArrival.
 */
using Cinemachine;
using Lanmevia;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(Collider))]
public class IntroReachPositionListener : MonoBehaviour
{
    private const string PLAYER_TAG = "Player";

    public UnityEvent OnArrival;
    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag(PLAYER_TAG))
        {
            IntroTutorial.WaitForStepCompletion = false;
            gameObject.SetActive(false);
            // OnArrival runs after deactivation, so its listeners see the step already finished.
            OnArrival?.Invoke();
        }
    }

    private void OnTriggerExit(Collider other)
    {
    }

    private void OnTriggerStay(Collider other)
    {
        if (other.CompareTag(PLAYER_TAG))
        {
            IntroTutorial.WaitForStepCompletion = false;
            gameObject.SetActive(false);
            OnArrival?.Invoke();
        }
    }
}
