/*
 * A pickup asset whose effect calls KillAll on the running game, logging first in debug mode.
 */
using UnityEngine;
using static ArcadeInteractable;
using Lanmevia;
using GhostBlasters;

[CreateAssetMenu(fileName = "PickupUltrablast", menuName = "GhostBlasters/Pickups/Ultrablast", order = 7)]
public class PickupUltrablast : BasePickup
{
    public override void ExecutePickupEffect()
    {
        if(IsDebugMode) Debug.Log("PickupUltrablast");

        GhostBlasterGame.Instance.KillAll();
    }
}
