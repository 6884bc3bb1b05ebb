/*
 * A pickup asset that passes SpeedIncrease and Duration to the running game's
 * ApplyShockwaveSpeedUpgrade. The default 1.1 gives a factor of 110% by the tooltip's formula.
 */
using UnityEngine;
using static ArcadeInteractable;
using Lanmevia;
using GhostBlasters;

[CreateAssetMenu(fileName = "PickupShockwaveSpeedUpgrade", menuName = "GhostBlasters/Pickups/Shockwave Speed Upgrade", order = 5)]
public class PickupShockwaveSpeedUpgrade : BasePickup
{
    [Tooltip("Modifier value of 1 means 100% -> 2 means 200%. Value is calculated damage = original * modifier")]
    public float SpeedIncrease = 1.1f;
    public float Duration = 10f;

    public override void ExecutePickupEffect()
    {
        if(IsDebugMode) Debug.Log("PickupShockwaveSpeedUpgrade");

        GhostBlasterGame.Instance.ApplyShockwaveSpeedUpgrade(SpeedIncrease, Duration);
    }
}
