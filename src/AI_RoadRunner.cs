using System;
using UnityEngine;

using Random = UnityEngine.Random;

/// <summary>
/// Different state the ai's 'MAIN STATE' can be within
/// </summary>
public enum AmbientCharacterState { Static, Move, Animate, Driving }

/// <summary>
/// Forest is 0 and so the default of an unassigned field.
/// </summary>
public enum AmbienceRegion
{
    Forest,
    Town,
    Lake,
    Field
}
