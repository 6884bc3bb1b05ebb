/*
 * Bool-valued Lua asset whose constructor sets the inherited Type to typeof(bool).
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "LuaBool", menuName = "Create Lua/Bool", order = 1)]
public class LuaBool : LuaBase
{
    public bool Value;

    public LuaBool()
    {
        Type = typeof(bool);
    }
}
