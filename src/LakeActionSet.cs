using InControl;
using UnityEngine;

/// <summary>
/// Base for every action set; each instance registers itself with InputManager so save, load and
/// reset can loop over all of them.
/// </summary>
public abstract class LakeActionSet : PlayerActionSet
{
    public string SetName;

    public abstract void SetPlayerData();

    public abstract void AssignMinRequiredBindings();
    
    /// <summary>
    /// Initializes a new instance of the LakeActionSet class.
    /// The provided name should be unique to every subclass as it is the identifier that will be written to the file.
    /// </summary>
    protected LakeActionSet(string name)
    {
        SetName = name;
        // Touches InputManager.Instance, so no set may be constructed before the manager can be
        // resolved.
        InputManager.Instance.ActionSets.Add(this);
    }
}
