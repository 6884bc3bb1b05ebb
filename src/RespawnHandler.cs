using System.Collections;
using Lanmevia;
using UnityEngine;

/// <summary>
/// Base for hazard volumes: it finds the respawn teleport nearest the player's root and moves
/// player and camera there after DelayBeforeTeleport seconds.
/// </summary>
[RequireComponent(typeof(Collider))]
public class RespawnHandler : MonoBehaviour
{
    public LayerMask mask;
    public float DelayBeforeTeleport = 0.1f;
    
    internal Collider collider;
    internal bool isHandelingCollision;
    
    /// <summary>
    /// Attempts to respawn the player by finding the closest respawn teleport to the given transform,
    /// and then teleporting the player and camera to that location. Only works if the player is in a valid state.
    /// </summary>
    public void ResetPlayer(Transform transform)
    {
        // With no camera controller nothing happens, and the caller's isHandelingCollision flag is
        // never reset.
        CustomCameraController temp = FindObjectOfType<CustomCameraController>();
        
        // Check if the camera isn't null, as if that is, we can't respawn safely
        if (temp != null)
        {
            // Check if the player is outside of the car. If they are, then respawn them in the vehicle instead
            if (!PlayerManager.Instance.IsInVehicle)
            {
                // A player on foot is put back into the vehicle and the teleport search is
                // skipped.
                WorldTransition transition = FindObjectOfType<WorldTransition>();
                    
                if (transition != null)
                {
                    transition.TransitionToVehicle(null, true, false);
                    isHandelingCollision = false;
                    return;
                }
            }

            PlayerTeleport[] teleports = PlayerManager.Instance.RespawnTeleports.ToArray();
            PlayerTeleport closestTeleport = null;
            // Starts at infinity so the first teleport always wins; an empty list leaves
            // closestTeleport null and no teleport runs.
            float closestDistance = Mathf.Infinity;

            for (int i = 0; i < teleports.Length; i++)
            {
                // Distance is taken from the root object, so a child collider such as a foot still
                // measures from the whole player.
                float tempDistance = Vector3.Distance(transform.root.gameObject.transform.position, teleports[i].transform.position);

                if (tempDistance < closestDistance)
                {
                    closestDistance = tempDistance;
                    closestTeleport = teleports[i];
                }
            }

            if (closestTeleport != null)
            {
                StartCoroutine(TeleportDelayed(DelayBeforeTeleport, closestTeleport, temp));
            }
        }
    }

    IEnumerator TeleportDelayed(float delay, PlayerTeleport teleport, CustomCameraController camera)
    {
        // The flag is cleared only after the teleport, so contacts during the delay are ignored.
        yield return new WaitForSeconds(delay);

        teleport.Teleport(true, true, true, true);
        isHandelingCollision = false;
        camera.enabled = true;

        Rigidbody rb = camera.GetComponent<Rigidbody>();

        if (rb != null)
        {
            rb.isKinematic = false;
        }
    }
}
