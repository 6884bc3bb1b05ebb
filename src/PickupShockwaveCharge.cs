/*
 * A pickup asset that passes PickupAmount, one by default, to the running game's
 * ApplyShockwaveCharge method as added charges.
 */
using UnityEngine;
using static ArcadeInteractable;
using Lanmevia;
using GhostBlasters;

[CreateAssetMenu(fileName = "PickupShockwaveCharge", menuName = "GhostBlasters/Pickups/Shockwave Charge", order = 6)]
public class PickupShockwaveCharge : BasePickup
{
    [Tooltip("The amount of charges being picked up from this one pickup")]
    public int PickupAmount = 1;

    public override void ExecutePickupEffect()
    {
        if(IsDebugMode) Debug.Log("PickupShockwaveCharge");

        GhostBlasterGame.Instance.ApplyShockwaveChargePickup(PickupAmount);
    }
}
