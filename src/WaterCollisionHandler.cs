/*
 * Respawns the player through the inherited ResetPlayer when a collider on a masked layer enters
 * this object's collider during the Workday state. OnEnable forces that collider to be a trigger
 * so entry events fire. The isHandelingCollision flag blocks repeat respawns until the current one
 * finishes.
 */
using Lanmevia;
using UnityEngine;

public class WaterCollisionHandler : RespawnHandler
{
    private void OnEnable()
    {
        collider = GetComponent<Collider>();

        if (collider != null)
        {
            collider.isTrigger = true;
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (GameManager.Instance.FlowHandler.CurrentState == FlowHandler.State.Workday)
            if (other.gameObject.layer.IsLayerInMask(mask) && !isHandelingCollision)
            {
                isHandelingCollision = true;
                Debug.Log("Respawning via WaterCollisionHandler");
                ResetPlayer(other.transform);
            }
    }

    private void OnTriggerExit(Collider other)
    {
        // This only writes a log message and has no effect on respawning.
        if (other.gameObject.layer == (int)mask && !isHandelingCollision)
        {
            Debug.Log("Player exit water");
        }
    }
}
