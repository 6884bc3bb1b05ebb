/*
 * Float-valued Lua asset whose constructor sets the inherited Type to typeof(float).
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "LuaFloat", menuName = "Create Lua/Float", order = 1)]
public class LuaFloat : LuaBase
{
    public float Value;

    public LuaFloat()
    {
        Type = typeof(float);
    }
}
