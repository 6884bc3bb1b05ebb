/*
 * Each frame, moves this object to the player's or vehicle's position projected onto a 2D plane,
 * casts a 2D ray from origin, and writes the resulting ambience region to
 * AudioControllerFMOD.AmbienceRegion. The tag of the hit collider is looked up in regions, and the
 * chosen region is kept in a field between frames.
 */
using System.Collections.Generic;
using UnityEngine;

public class AudioRegionRaycaster : MonoBehaviour
{
    public Transform origin;
    public Vector3 direction = Vector3.down;
    public LayerMask layerMask;

    public Dictionary<string, AmbienceRegion> regions = new Dictionary<string, AmbienceRegion>
    {
        { "AudioRegion_Lake",  AmbienceRegion.Lake },
        { "AudioRegion_Town",  AmbienceRegion.Town },
        { "AudioRegion_Woods", AmbienceRegion.Forest },
        { "AudioRegion_Field", AmbienceRegion.Field },
    };

    private const AmbienceRegion DEFAULT = AmbienceRegion.Forest;
    [SerializeField] private AmbienceRegion region = AmbienceRegion.Town;
    private bool      isVehicle      = false;
    private Vector3   playerPosition = Vector3.zero;

    private void Update()
    {
        // The whole frame is skipped unless PlayerManager exists and both its Vehicle and
        // PlayerController are set, even when the player is on foot.
        if (!Lanmevia.Singleton<PlayerManager>.HasInstance || Lanmevia.Singleton<PlayerManager>.Instance.Vehicle == null || Lanmevia.Singleton<PlayerManager>.Instance.PlayerController == null)
        {
            return;
        }

        isVehicle = Lanmevia.Singleton<PlayerManager>.Instance.IsInVehicle;

        playerPosition       = isVehicle ? Lanmevia.Singleton<PlayerManager>.Instance.Vehicle.transform.position : Lanmevia.Singleton<PlayerManager>.Instance.PlayerController.transform.position;
        // World x and z become plane x and y, so a player at (12, 3, -40) puts this object at (12,
        // -40, 0).
        transform.position   = new Vector3(playerPosition.x, playerPosition.z, 0f);

        var hit = Physics2D.Raycast(origin.position, direction, Mathf.Infinity, layerMask);

        if (hit.transform != null)
        {
            // An unknown tag keeps the last region, which is still written again below.
            if (regions.ContainsKey(hit.transform.tag))
            {
                region = regions[hit.transform.tag];
            }

            AudioControllerFMOD.AmbienceRegion = region;
        }
        else
        {
            // A miss sends Forest but leaves the stored region unchanged.
            AudioControllerFMOD.AmbienceRegion = DEFAULT;
        }
    }
}
