/*
 * A pickup asset that hands Multiplier and Duration to the running game's ApplyScoreMultiplier.
 * With the default 2, scores count double, as the tooltip's formula shows.
 */
using UnityEngine;
using static ArcadeInteractable;
using Lanmevia;
using GhostBlasters;

[CreateAssetMenu(fileName = "PickupScoreMultiplier", menuName = "GhostBlasters/Pickups/Score Multiplier", order = 2)]
public class PickupScoreMultiplier : BasePickup
{
    [Tooltip("Modifier value of 1 means 100% -> 2 means 200%. Value is calculated score = original * modifier")]
    public float Multiplier = 2f;
    public float Duration = 10f;

    public override void ExecutePickupEffect()
    {
        if(IsDebugMode) Debug.Log("PickupScoreMultiplier");

        GhostBlasterGame.Instance.ApplyScoreMultiplier(Multiplier, Duration);
    }
}
