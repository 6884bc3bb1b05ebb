/*
 * String-valued Lua asset whose constructor sets the inherited Type to typeof(string).
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "LuaString", menuName = "Create Lua/String", order = 1)]
public class LuaString : LuaBase
{
    public string Value;

    public LuaString()
    {
        Type = typeof(string);
    }
}
