/*
 * Records which street the player is on: entering this trigger stores Street as the player's
 * LastStreet, and leaving resets it to Main_Street unless TriggerExit is off.
 */
using Lanmevia;
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class StreetChangeTriggerSimple : MonoBehaviour
{
    public Street Street = Street.Lake_Road;
    private const Street defaultFallback = Street.Main_Street;
    private const string PLAYER_TAG = "Player";
    public bool TriggerExit = true;

    /// <summary>
    /// Forces the collider into trigger mode so the OnTrigger callbacks fire.
    /// </summary>
    private void OnEnable()
    {
        Collider col = GetComponent<Collider>();
        if (col != null && !col.isTrigger)
        {
            col.isTrigger = true;
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag(PLAYER_TAG))
        {
            Singleton<PlayerManager>.Instance.LastStreet = this.Street;
        }
    }

    /// <summary>
    /// With overlapping triggers, whichever enter or exit event comes last sets the value.
    /// </summary>
    public void OnTriggerExit(Collider other)
    {
        if(TriggerExit)
        {
            if (other.CompareTag(PLAYER_TAG))
            {
                Singleton<PlayerManager>.Instance.LastStreet = defaultFallback;
            }
        }
    }
}
