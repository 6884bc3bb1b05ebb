/*
 * Sets the shared AudioControllerFMOD.IsInTunnel flag from trigger volumes touched by the object
 * tagged Player.
 */
using UnityEngine;

public class TunnelTrigger : MonoBehaviour
{
    [Tooltip("Should this script mark the player as being in a tunnel (or false for no/outside tunnel, usefull when exiting a tunnel)")]
    public bool IsTunnel = true;
    [Tooltip("Should this script mark the player as being outside a tunnel when player leaves the trigger?")]
    public bool UseTriggerExit;

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            AudioControllerFMOD.IsInTunnel = IsTunnel;
        }
    }

    /// <summary>
    /// The flag is written again on every physics step while the player stays inside, so it holds
    /// even if another trigger changed it meanwhile.
    /// </summary>
    private void OnTriggerStay(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            AudioControllerFMOD.IsInTunnel = IsTunnel;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        // Leaving writes the opposite of IsTunnel, so a tunnel volume with this option on marks
        // the player as outside again.
        if (UseTriggerExit && other.CompareTag("Player"))
        {
            AudioControllerFMOD.IsInTunnel = !IsTunnel;
        }
    }
}
