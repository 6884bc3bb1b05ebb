/*
 * Keeps a vector's three floats in a plain serializable class. It is built from a Vector3 by
 * constructor or explicit cast and turned back with ToVector3. ToString joins the values with
 * commas, as in 1, 2, 3.
 */
using System;
using UnityEngine;

[Serializable]
public class SerializedVector3 : IPersistentData
{
    public float x, y, z;

    public SerializedVector3()
    {
        x = y = z = 0;
    }

    public SerializedVector3(Vector3 vector)
    {
        x = vector.x;
        y = vector.y;
        z = vector.z;
    }

    public SerializedVector3(float x, float y, float z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public static explicit operator SerializedVector3(Vector3 classA)
    {
        return new SerializedVector3(classA.x, classA.y, classA.z);
    }

    public override string ToString()
    {
        return x + ", " + y + ", " + z;
    }

    public Vector3 ToVector3()
    {
        return new Vector3(x, y, z);
    }
}
