/*
 * Holds the map from interior name to its door pair, which InteractableDoor instances fill as they
 * are enabled, and exposes four functions to Dialogue System Lua so conversations can move the
 * player in or out. SetInterior teleports through the named pair's outside door and remembers that
 * pair; SetExterior later uses the remembered pair's inside door to bring the player back out.
 * Both also switch the interior ambience controller. The two "Simple" functions only flip the FMOD
 * inside flag. Functions are registered in Start and unregistered in OnDestroy unless the
 * application is quitting.
 */
using System.Collections.Generic;
using Lanmevia;
using PixelCrushers.DialogueSystem;
using UnityEngine;

public class DoorManager : Singleton<DoorManager>
{
    
    [SerializeField]
    public Dictionary<string, DoorContent> Doors = new Dictionary<string, DoorContent>();

    /// <summary>
    /// Set only by SetInterior with a known name; until then SetExterior changes ambience but moves
    /// no one.
    /// </summary>
    private DoorContent lastInteractedDoor;

    public bool debugging;

    void Start()
    {
        RegisterLuaFunctions();
    }

    void OnDestroy()
    {
        // During application quit the unregister step is skipped.
        if(HasInstance && !applicationIsQuitting)
        {
            UnregisterLuaFunctions();
        }
    }

    void RegisterLuaFunctions()
    {
        // The lambda only supplies the method's signature; string.Empty is never passed at
        // runtime. The Lua name equals the C# method name.
        Lua.RegisterFunction(nameof(SetInterior), this, SymbolExtensions.GetMethodInfo(() => SetInterior(string.Empty)));
        Lua.RegisterFunction(nameof(SetExterior), this, SymbolExtensions.GetMethodInfo(() => SetExterior()));
        // These Lua names differ from the method names, so UnregisterLuaFunctions has to repeat
        // the same literals.
        Lua.RegisterFunction("SetInteriorSimple", this, SymbolExtensions.GetMethodInfo(() => SetInteriorAmbienceOnly()));
        Lua.RegisterFunction("SetExteriorSimple", this, SymbolExtensions.GetMethodInfo(() => SetExteriorAmbienceOnly()));
    }

    void UnregisterLuaFunctions()
    {
        Lua.UnregisterFunction(nameof(SetInterior));
        Lua.UnregisterFunction(nameof(SetExterior));
        Lua.UnregisterFunction("SetInteriorSimple");
        Lua.UnregisterFunction("SetExteriorSimple");
    }

    void Test()
    {
        foreach (KeyValuePair<string, DoorContent> door in Doors)
        {
            if (debugging)
            {
                Debug.Log(door.Key + ", " + door.Value.insideDoor.interiorName + ", " + door.Value.outsideDoor.interiorName, door.Value.insideDoor.gameObject);
            }
        }
    }

    void SetInteriorAmbienceOnly()
    {
        AudioControllerFMOD.IsInside = true;
    }

    void SetExteriorAmbienceOnly()
    {
        AudioControllerFMOD.IsInside = false;
    }

    void SetInterior(string interiorName)
    {
        if (debugging)
        {
            Debug.Log("SetInterior: " + interiorName);
        }

        // An unknown name skips the teleport and leaves lastInteractedDoor unchanged, but the
        // ambience below still switches to interior.
        if (Doors.ContainsKey(interiorName))
        {
            var door = Doors[interiorName];
            if (door.outsideDoor != null)
            {
                // For an outside door, CommandTeleportPlayer moves the player to the inside door's
                // teleportLocation.
                door.outsideDoor.CommandTeleportPlayer();
            }
            lastInteractedDoor = door;
        }

        if (GameManager.HasInstance && GameManager.Instance.InteriorAmbienceController != null)
            GameManager.Instance.InteriorAmbienceController.SetInterior(true);
    }

    void SetExterior()
    {
        if (debugging)
        {
            Debug.Log("SetExterior");
        }

        if (lastInteractedDoor != null && lastInteractedDoor.insideDoor != null)
        {
            // For an inside door, CommandTeleportPlayer moves the player to the outside door's
            // teleportLocation.
            lastInteractedDoor.insideDoor.CommandTeleportPlayer();
        }

        if (GameManager.HasInstance && GameManager.Instance.InteriorAmbienceController != null)
            GameManager.Instance.InteriorAmbienceController.SetInterior(false);
    }
}
