/*
 * A pickup asset whose effect adds Lives, 1 by default, to the running game's player script.
 */
using UnityEngine;
using static ArcadeInteractable;
using Lanmevia;
using GhostBlasters;

[CreateAssetMenu(fileName = "PickupExtraLife", menuName = "GhostBlasters/Pickups/Extra Life", order = 0)]
public class PickupExtraLife : BasePickup
{
    public int Lives = 1;

    public override void ExecutePickupEffect()
    {
        if(IsDebugMode) Debug.Log("PickupExtraLife");

        GhostBlasterGame.Instance.PlayerScript.AddLives(Lives);

    }
}
