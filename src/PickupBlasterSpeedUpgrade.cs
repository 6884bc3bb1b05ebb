/*
 * Pickup asset that asks the running GhostBlasterGame to multiply blaster speed by SpeedIncrease
 * for Duration, logging first in debug mode.
 */
using GhostBlasters;
using UnityEngine;


[CreateAssetMenu(fileName = "PickupBlasterSpeedUpgrade", menuName = "GhostBlasters/Pickups/Blaster Speed Upgrade", order = 3)]
public class PickupBlasterSpeedUpgrade : BasePickup
{
    [Tooltip("Modifier value of 1 means 100% -> 2 means 200%. Value is calculated speed = original * modifier")]
    public float SpeedIncrease = 1.1f;
    public float Duration = 10f;

    public override void ExecutePickupEffect()
    {
        if (ArcadeInteractable.IsDebugMode) Debug.Log("PickupBlasterSpeedUpgrade");
        GhostBlasterGame.Instance.ApplyBlasterSpeedUpgrade(SpeedIncrease, Duration);
    }
}
