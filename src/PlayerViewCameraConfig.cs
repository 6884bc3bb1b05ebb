/*
 * Holds inspector-set view values for a camera: a look-at point plus distance, height and damping
 * numbers, with no logic of its own.
 */
using UnityEngine;

public class PlayerViewCameraConfig : MonoBehaviour
{
    public Transform lookAtPoint;

    public float viewMinHeight;
    public float viewDistance = 10f;
    public float viewHeight = 3.5f;

    public float viewDamping = 3f;

    public float viewMinDistance = 3.8f;
}
