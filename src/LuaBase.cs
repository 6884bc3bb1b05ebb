/*
 * Named asset carrying a System.Type, which each typed subclass sets.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "LuaBase", menuName = "Create Lua/Base", order = 1)]
public class LuaBase : ScriptableObject
{
    public string Name;
    public Type Type;
}
