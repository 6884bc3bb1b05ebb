/*
 * Declares an empty edit-mode component with no fields or behaviour.
 */
using UnityEngine;
using Lanmevia;
using PlayerPrefsWrapping;

[ExecuteInEditMode]
public class LightQuality : MonoBehaviour
{
}
