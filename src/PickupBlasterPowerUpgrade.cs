/*
 * Pickup asset that asks the running GhostBlasterGame to multiply blaster damage by DamageIncrease
 * for Duration, logging first in debug mode.
 */
using GhostBlasters;
using UnityEngine;


[CreateAssetMenu(fileName = "PickupBlasterPowerUpgrade", menuName = "GhostBlasters/Pickups/Blaster Power Upgrade", order = 4)]
public class PickupBlasterPowerUpgrade : BasePickup
{
    [Tooltip("Modifier value of 1 means 100% -> 2 means 200%. Value is calculated damage = original * modifier")]
    public float DamageIncrease = 1.1f;
    public float Duration = 10f;

    public override void ExecutePickupEffect()
    {
        if (ArcadeInteractable.IsDebugMode) Debug.Log("PickupBlasterPowerUpgrade");
        GhostBlasterGame.Instance.ApplyBlasterDamageUpgrade(DamageIncrease, Duration);
    }
}
