/*
 * Holds data for one lake section: center, radius, three layer objects and two cutoff distances.
 */
using UnityEngine;

public class LakeSection : MonoBehaviour
{
    public Vector2 Center;
    public float Radius;

    public GameObject CollisionLayer;

    public GameObject LargeLayer;

    public GameObject DetailLayer;

    public int LargeCutoffDist = -1;

    public int DetailCutoffDist = -1;
}
