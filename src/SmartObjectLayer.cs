/*
 * Tags an object as belonging to the Large or Detail layer.
 */
using UnityEngine;

public class SmartObjectLayer : MonoBehaviour
{
    public enum Layer
    {
        Large,
        Detail,
    }

    public Layer layer = Layer.Detail;
}
