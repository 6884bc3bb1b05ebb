/*
 * Each frame collects colliders within SphereCastRadius of this object on the chosen layers, and
 * draws the sphere green when any were hit, red otherwise.
 */
using UnityEngine;

public class OverlapSphereTest : MonoBehaviour
{
    Collider[] hits;

    public float SphereCastRadius = 5.0f;
    public bool InvertLayermask;
    public LayerMask Layers;

    void Update()
    {
        hits = null;

        int layerMask = Layers.value;

        if (InvertLayermask)
        {
            // Example: with only layer 8 selected (value 256), inverting gives ~256 = -257, which
            // is every layer but 8.
            layerMask = ~Layers.value;
        }

        hits = Physics.OverlapSphere(transform.position, SphereCastRadius, layerMask);
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        if (hits != null && hits.Length > 0)
        {
            Gizmos.color = Color.green;
        }
        Gizmos.DrawWireSphere(transform.position, SphereCastRadius);
    }



}
