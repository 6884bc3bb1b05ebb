/*
 * Sets the street number the player is at. Entering stores Number in
 * PlayerManager.LastStreetNumber, and leaving writes -1 unless IgnoreExit is set. With
 * UpdateTriggerStay, the number is rewritten every physics step while the player stays inside. A
 * trigger whose Number is -1 also clears the number on entry.
 */
using Lanmevia;
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class StreetNumberChangeTrigger : MonoBehaviour
{
    private const string PLAYER_TAG = "Player";

    private Collider _collider;
    private Collider Collider
    {
        get
        {
            if (_collider == null)
            {
                _collider = GetComponent<Collider>();
            }

            return _collider;
        }
    }

    [Tooltip("The number to display. Set this value to -1 to allow this trigger to act as a clear/reset for the number shown.")]
    public int Number = -1;

    /// <summary>
    /// The value written to clear the shown number.
    /// </summary>
    private const int HIDE_STREET_NR = -1;

    [Tooltip("Set this to true to ignore resetting/clearing the number")]
    public bool IgnoreExit = false;

    [Tooltip("Allow this trigger to update with the OnTriggerStay function. Note that this could be costly in terms of performance when allowing many triggers to update.")]
    public bool UpdateTriggerStay = false;

    /// <summary>
    /// Forces the collider into trigger mode so the OnTrigger callbacks fire.
    /// </summary>
    private void OnEnable()
    {
        if (Collider != null)
        {
            if (!Collider.isTrigger)
            {
                Collider.isTrigger = true;
            }
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag(PLAYER_TAG))
        {
            Singleton<PlayerManager>.Instance.LastStreetNumber = Number;
        }
    }

    public void OnTriggerExit(Collider other)
    {
        if (other.CompareTag(PLAYER_TAG))
        {
            if(!IgnoreExit)
            {
                Singleton<PlayerManager>.Instance.LastStreetNumber = HIDE_STREET_NR;
            }
        }
    }

    /// <summary>
    /// Rewriting on stay restores this trigger's number after a neighbouring trigger's exit cleared
    /// it while the player is still inside this one.
    /// </summary>
    public void OnTriggerStay(Collider other)
    {
        if(!UpdateTriggerStay)
        {
            return;
        }

        if(!other.CompareTag(PLAYER_TAG))
        {
            return;
        }

        Singleton<PlayerManager>.Instance.LastStreetNumber = Number;
    }
}
