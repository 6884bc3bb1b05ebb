/*
 * Int-valued Lua asset whose constructor sets the inherited Type to typeof(int).
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "LuaInt", menuName = "Create Lua/Int", order = 1)]
public class LuaInt : LuaBase
{
    public int Value;

    public LuaInt()
    {
        Type = typeof(int);
    }
}
