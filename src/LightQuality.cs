using UnityEngine;
using Lanmevia;
using PlayerPrefsWrapping;
using Decals;

[ExecuteInEditMode]
public class LightQuality : MonoBehaviour
{
}
