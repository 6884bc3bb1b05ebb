/*
 * Holds only an inspector header note and a text field, with no behaviour.
 */
using UnityEngine;

public class AddressStreamer : MonoBehaviour
{
    [Header("OBSOLETE! Used to enable child objects if a related streamed was loaded in + bake navmeshes")]
    public string text = "delete me";
}
