/*
 * A serializable pairing of a joint transform with a float effect value.
 */
using System;
using UnityEngine;

[Serializable]
public class NonAffectedJoints
{
    public Transform joint;
    public float effect;
}
