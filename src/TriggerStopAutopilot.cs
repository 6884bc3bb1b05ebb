/*
 * Turns autopilot off when a collider tagged "Player" enters this trigger, but only if the manager
 * exists and autopilot is running.
 */
using UnityEngine;
using Lanmevia;

public class TriggerStopAutopilot : MonoBehaviour
{
    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            if (Singleton<AutoPilotManager>.HasInstance && Singleton<AutoPilotManager>.Instance.AutoPilotActive)
            {
                Singleton<AutoPilotManager>.Instance.DisableAutoPilot();
            }

        }
    }
}
