/*
 * A pickup asset that passes DamageIncrease and Duration to the running game's
 * ApplyShockwaveDamageUpgrade. The default 1.1 scales damage to 110% by the tooltip's formula.
 */
using UnityEngine;
using static ArcadeInteractable;
using Lanmevia;
using GhostBlasters;

[CreateAssetMenu(fileName = "PickupShockwavePowerUpgrade", menuName = "GhostBlasters/Pickups/Shockwave Power Upgrade", order = 6)]
public class PickupShockwavePowerUpgrade : BasePickup
{
    [Tooltip("Modifier value of 1 means 100% -> 2 means 200%. Value is calculated damage = original * modifier")]
    public float DamageIncrease = 1.1f;
    public float Duration = 10f;

    public override void ExecutePickupEffect()
    {
        if(IsDebugMode) Debug.Log("PickupShockwavePowerUpgrade");

        GhostBlasterGame.Instance.ApplyShockwaveDamageUpgrade(DamageIncrease, Duration);
    }
}
