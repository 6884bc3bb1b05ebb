/*
 * Caps the truck's forward top speed while a Player-tagged collider is inside the trigger and the
 * player is in the vehicle, reapplying the cap each physics step. It restores baseTruckMaxSpeed on
 * exit.
 */
using Lanmevia;
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class TruckSpeedArea : MonoBehaviour
{
    /// <summary>
    /// The default of 16 m/s is 57.6 km/h.
    /// </summary>
    [SerializeField][Tooltip("New topspeed of the truck in m/s (* 3,6 for km/h)")] 
    private float truckSpeed = 16.0f;
    
    private void OnTriggerStay(Collider other)
    {
        if (Singleton<PlayerManager>.Instance.IsInVehicle == false) return;
        if (other.CompareTag("Player") == false) return;
        Singleton<PlayerManager>.Instance.Vehicle.maxSpeedForward = truckSpeed;
    }

    private void OnTriggerExit(Collider other)
    {
        if (Singleton<PlayerManager>.Instance.IsInVehicle == false) return;
        if (other.CompareTag("Player") == false) return;
        Singleton<PlayerManager>.Instance.Vehicle.maxSpeedForward = Singleton<PlayerManager>.Instance.baseTruckMaxSpeed;
    }
}
