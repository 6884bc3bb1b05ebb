/*
 * Respawns the player through the inherited ResetPlayer when a collider on a masked layer touches
 * this object's trigger colliders during the Workday state. It also lets dialogue Lua scripts
 * switch those triggers on and off. On enable it sorts the object's colliders into trigger and
 * solid lists, registers the two Lua functions, and publishes itself on GameManager; on disable it
 * unregisters the functions. The inherited isHandelingCollision flag blocks a second respawn until
 * RespawnHandler clears it.
 */
using System.Collections.Generic;
using Lanmevia;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using static PixelCrushers.DialogueSystem.SymbolExtensions;

public class IceCollisionHandler : RespawnHandler
{
    private List<Collider> triggerColliders = new List<Collider>();
    private List<Collider> collisionColliders = new List<Collider>();


    private void OnEnable()
    {
        ValidateTriggers();

        RegisterLuaFunctions();

        GameManager.Instance.IceCollisionHandler = this;
    }

    private void OnDisable()
    {
        UnregisterLuaFunctions();
    }

    private void ValidateTriggers()
    {
        triggerColliders.Clear();

        int count = 0;

        // Only trigger colliders go into the list that the Lua functions toggle, so solid
        // colliders stay enabled.
        foreach (Collider collider in GetComponents<Collider>())
        {
            if (collider.isTrigger)
            {
                count++;
                triggerColliders.Add(collider);
            }
            else
            {
                collisionColliders.Add(collider);
            }
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (GameManager.Instance.FlowHandler.CurrentState == FlowHandler.State.Workday)
            if (other.gameObject.layer.IsLayerInMask(mask) && !isHandelingCollision)
            {
                isHandelingCollision = true;
                Debug.Log("Respawning via IceCollisionHandler");
                ResetPlayer(other.transform);
            }
    }

    /// <summary>
    /// Repeats the entry check on every physics step while the overlap lasts. A player who is still
    /// inside when the previous respawn finishes is therefore respawned again.
    /// </summary>
    private void OnTriggerStay(Collider other)
    {
        if (!isHandelingCollision)
            OnTriggerEnter(other);
    }

    void RegisterLuaFunctions()
    {
        // EnableIceRespawning is public, so lookup by name with default reflection flags finds it.
        // DisableIceRespawning is private, so it is resolved through an expression instead.
        Lua.RegisterFunction("EnableIceRespawning", this, typeof(IceCollisionHandler).GetMethod("EnableIceRespawning"));
        Lua.RegisterFunction("DisableIceRespawning", this, GetMethodInfo(() => DisableIceRespawning()));
    }

    void UnregisterLuaFunctions()
    {
        Lua.UnregisterFunction("EnableIceRespawning");
        Lua.UnregisterFunction("DisableIceRespawning");
    }

    public void EnableIceRespawning()
    {
        foreach(Collider trigger in triggerColliders)
        {
            trigger.enabled = true;
        }
    }

    void DisableIceRespawning()
    {
        foreach (Collider trigger in triggerColliders)
        {
            trigger.enabled = false;
        }
    }
}
