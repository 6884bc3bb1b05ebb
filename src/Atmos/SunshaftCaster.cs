/*
 * Component that sits beside a light and, each frame, sends a point infinitely far behind the
 * light's facing to Sunshafts.sunPosition. It copies the light's color and intensity into static
 * fields shared by every instance.
 */
using UnityEngine;

namespace Atmos { 
[ExecuteInEditMode]
[RequireComponent(typeof(Light))]
internal sealed class SunshaftCaster : MonoBehaviour
{
    Vector3 sunPosition;
    Light sunLight;
    
    public static Color color;
    public static float intensity;

    private void OnEnable()
    {
        sunPosition = transform.position;

        if (!sunLight)
        {
            sunLight = GetComponent<Light>();

            if (sunLight)
            {
                color = sunLight.color;
                intensity = sunLight.intensity;
            }
        }
    }

    private void OnDisable()
    {
        // Disabling resets the shared sun position to zero.
        sunPosition = Vector3.zero;
        Sunshafts.sunPosition = Vector3.zero;
    }

    private void Update()
    {
        Vector3 back = -this.transform.forward;
        // Zero axes are checked first because 0 times infinity gives NaN, so a back vector of
        // (0,1,0) becomes (0, +inf, 0).
        sunPosition = new Vector3(
            back.x == 0f ? 0f : back.x * Mathf.Infinity,
            back.y == 0f ? 0f : back.y * Mathf.Infinity,
            back.z == 0f ? 0f : back.z * Mathf.Infinity);
        Sunshafts.sunPosition = sunPosition;
        
        if (sunLight)
        {
            color = sunLight.color;
            intensity = sunLight.intensity;
        }
    }
}
}
