/*
 * Trigger volume that sets the global ambience region when a collider tagged PlayerTag enters,
 * stays in or leaves it, and each phase has its own flag. Enter and stay write Region, while exit
 * writes DefaultRegion. By default only enter is active.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class AudioTriggerSetAmbienceRegion : MonoBehaviour
{
    public string PlayerTag = "Player";
    public bool UpdateOnEnter = true;
    public AmbienceRegion Region;
    public AmbienceRegion DefaultRegion;
    public bool UpdateOnStay;
    public bool UpdateOnExit;

    private void OnTriggerEnter(Collider other)
    {
        if (UpdateOnEnter && other.CompareTag(PlayerTag))
        {
            AudioControllerFMOD.AmbienceRegion = Region;
        }
    }

    private void OnTriggerStay(Collider other)
    {
        // Stay fires on every physics step while the overlap lasts, so Region is written again
        // each step.
        if (UpdateOnStay && other.CompareTag(PlayerTag))
        {
            AudioControllerFMOD.AmbienceRegion = Region;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (UpdateOnExit && other.CompareTag(PlayerTag))
        {
            // Leaving restores DefaultRegion.
            AudioControllerFMOD.AmbienceRegion = DefaultRegion;
        }
    }
}
