/*
 * Component that carries three boolean options, all enabled by default, with no behaviour of its
 * own.
 */
using UnityEngine;

namespace MileRio
{
    public class SmartCombineObject : MonoBehaviour
    {
        public bool extractColliders = true;
        public bool combineMeshes = true;
        public bool reparentObjects = true;
    } 
}
