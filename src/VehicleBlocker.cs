/*
 * Uses this object's solid collider as a barrier that exists only while the player is in a
 * vehicle. Each frame it checks PlayerManager, and outside a vehicle the collider is off. Inside a
 * vehicle it is on, or, when useDatabaseConditions is set, on only if every listed Dialogue System
 * condition equals the live Lua variable of the same name. A condition whose variable does not
 * exist is ignored, apart from an optional error log.
 */
using Lanmevia;
using PixelCrushers.DialogueSystem;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class VehicleBlocker : MonoBehaviour
{
    [SerializeField] private bool showDebug = false;
    [SerializeField] private bool useDatabaseConditions = true;
    [SerializeField] private List<LuaBase> databaseConditions = new List<LuaBase>();
    private Collider _collider;
    /// <summary>
    /// Caches the first non-trigger collider on this object, so trigger colliders are never chosen;
    /// with none, the property yields null.
    /// </summary>
    private Collider Collider
    {
        get
        {
            if (!_collider)
            {
                Collider[] colliders = GetComponents<Collider>();

                if (colliders != null)
                {
                    _collider = colliders.FirstOrDefault(x=> x.isTrigger == false);
                }
            }
            return _collider;
        }
    }

    private void Update()
    {
        if (Singleton<PlayerManager>.Instance.IsInVehicle)
        {
            if (useDatabaseConditions)
            {
                Collider.enabled = IsBlockingAllowed();
            }
            else
            {
                Collider.enabled = true;
            }
            
        }
        else
        {
            Collider.enabled = false;
        }
    }

    /// <summary>
    /// Starts true and turns false on any mismatch, so an empty list allows blocking. The loop
    /// keeps going after a failure, so every failing condition is logged when showDebug is on.
    /// </summary>
    private bool IsBlockingAllowed()
    {
        bool IsNotBlockBuses = true;

        for (int i = 0; i < databaseConditions.Count; i++)
        {
            if (PixelCrushers.DialogueSystem.DialogueLua.DoesVariableExist(databaseConditions[i].Name))
            {
                if(DoTypesMatch(databaseConditions[i]) == false)
                {
                    IsNotBlockBuses = false;

                    if (showDebug)
                    {
                        Debug.LogError("DialogueTrigger: " + gameObject.name + " -> " + databaseConditions[i].Name + " condition doesn't check out.");
                    }
                }
            }
            else
            {
                if (showDebug)
                {
                    Debug.LogError("DialogueTrigger: " + gameObject.name + " -> " + databaseConditions[i].Name + " doesn't exist.");
                }
            }
        }

        return IsNotBlockBuses;
    }

    /// <summary>
    /// Compares a stored condition with the current Lua value by the condition's declared Type, and
    /// any type other than int, string, bool or float counts as a match. Example: a LuaInt holding
    /// 3 against a variable reading 2 returns false. Floats use exact equality.
    /// </summary>
    public bool DoTypesMatch(LuaBase variable)
    {
        if (variable.Type == typeof(int))
        {
            LuaInt int1 = variable as LuaInt;
            int int2 = DialogueLua.GetVariable(variable.Name).AsInt;

            if(int1.Value != int2)
            {
                return false;
            }
        }

        if (variable.Type == typeof(string))
        {
            LuaString string1 = variable as LuaString;
            string string2 = DialogueLua.GetVariable(variable.Name).AsString;

            if (string1.Value != string2)
            {
                return false;
            }
        }

        if (variable.Type == typeof(bool))
        {
            LuaBool bool1 = variable as LuaBool;
            bool bool2 = DialogueLua.GetVariable(variable.Name).AsBool;

            if (bool1.Value != bool2)
            {
                return false;
            }
        }

        if (variable.Type == typeof(float))
        {
            LuaFloat float1 = variable as LuaFloat;
            float float2 = DialogueLua.GetVariable(variable.Name).AsFloat;

            if (float1.Value != float2)
            {
                return false;
            }
        }

        return true;
    }
}
