/*
 * Publishes this object's transform as a static Instance while enabled and clears it when
 * disabled.
 */
using UnityEngine;

public class StreamingTransform : MonoBehaviour
{
    public static Transform Instance;

    public static bool HasInstance;

    void OnEnable()
    {
        Instance = transform;
        HasInstance = true;
    }

    void OnDisable()
    {
        Instance = null;
        HasInstance = false;
    }
}
