// Stand-in for an asset-store demo character controller that GUIControls names in a field it
// never reads.
using UnityEngine;

public class CrafterController : MonoBehaviour
{
}
