/*
 * Clears IntroTutorial.WaitForStepCompletion on the first mail delivery, then deactivates itself,
 * which unsubscribes it.
 */
using Lanmevia;
using UnityEngine;

public class IntroDeliverMailListener : MonoBehaviour
{
    private void OnEnable()
    {
        PlayerManager.OnMailDelivered += OnMailDelivered;
    }


    private void OnDisable()
    {
        PlayerManager.OnMailDelivered -= OnMailDelivered;
    }

    public void OnMailDelivered(Mail mail)
    {
        IntroTutorial.WaitForStepCompletion = false;
        this.gameObject.SetActive(false);
    }
}
