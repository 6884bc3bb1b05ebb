/*
 * Logs a message whenever any collider enters this object's trigger.
 */
using UnityEngine;

public class TriggerZone : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        Debug.Log("Entered trigger zone!");
    }
}
