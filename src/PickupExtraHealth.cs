/*
 * A pickup asset whose effect adds Health, 1 by default, to the running game's player script.
 */
using UnityEngine;
using static ArcadeInteractable;
using Lanmevia;
using GhostBlasters;

[CreateAssetMenu(fileName = "PickupExtraHealth", menuName = "GhostBlasters/Pickups/Extra Health", order = 0)]
public class PickupExtraHealth : BasePickup
{
    public int Health = 1;

    public override void ExecutePickupEffect()
    {
        if(IsDebugMode) Debug.Log("PickupExtraHealth");

        GhostBlasterGame.Instance.PlayerScript.AddHealth(Health);
    }
}
