/*
 * Trigger volume that lets the player's breath effect run indoors: entering sets ActivateInside on
 * PlayerManager's breath controller, staying keeps it set, and leaving clears it; each change is
 * followed by a refresh.
 */
using Lanmevia;
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class EnableBreathEffectIndoors : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("Player"))
            return;

        PlayerManager.Instance.PlayerBreathEffect.ActivateInside = true;
        PlayerManager.Instance.PlayerBreathEffect.Refresh();
    }

    private void OnTriggerStay(Collider other)
    {
        if (!other.CompareTag("Player"))
            return;

        PlayerManager.Instance.PlayerBreathEffect.ActivateInside = true;
        // Runs every physics step, so it only refreshes once the effect has stopped.
        PlayerManager.Instance.PlayerBreathEffect.RefreshIfDisabled();
    }

    private void OnTriggerExit(Collider other)
    {
        if (!other.CompareTag("Player"))
            return;

        PlayerManager.Instance.PlayerBreathEffect.ActivateInside = false;
        PlayerManager.Instance.PlayerBreathEffect.Refresh();
    }
}
