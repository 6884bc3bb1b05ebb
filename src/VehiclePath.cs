/*
 * A route as a stack of nodes plus its length. Path stays null until Init runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public struct VehiclePath
{
    public Stack<AINode> Path;
    public float PathLength;

    public void Init()
    {
        Path = new Stack<AINode>();
        PathLength = 0;
    }
}
