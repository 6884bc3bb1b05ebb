// Stand-in for the engine's HeadLookController sample script: holds the point the head looks at;
// no bones are turned here.
using UnityEngine;

public class HeadLookController : MonoBehaviour
{
    public Vector3 target = Vector3.zero;
}
