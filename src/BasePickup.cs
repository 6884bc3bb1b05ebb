/*
 * Base asset for pickups; each subclass applies its effect in ExecutePickupEffect.
 */
using UnityEngine;

public abstract class BasePickup : ScriptableObject
{
    public string description = "What do";
    public abstract void ExecutePickupEffect();
}
