/*
 * Weather values blended by ProfileBlender. Desaturation scales HSV saturation by (1 - value) and
 * brightness scales HSV value. directLightMultiplier scales the sun and moon, the fog multiplier
 * scales density, and coverage and wind replace the lighting result.
 */
using UnityEngine;

namespace Atmos
{
    [CreateAssetMenu(fileName = "New Weather Profile.asset", menuName = "Atmos/Weather Profile")]
    public class WeatherProfile : Profile
    {
        [Range(0f, 1f)]
        public float skyDesaturation;
        [Range(0f, 1f)]
        public float ambientDesaturation;

        [Header("Weather params")]
        [Range(0f, 1f)]
        public float cloudCoverage;

        [Header("Lighting multipliers")]
        [Range(0f, 1f)]
        public float directLightMultiplier = 1f;
        [Range(0f, 1f)]
        public float skyBrightness = 1f;
        [Range(0f, 1.5f)]
        public float ambientBrightness = 1f;

        [Header("Atmosphere")]
        [Range(0f, 100f)]
        public float fogDensityMultiplier = 1f;

        [Range(0f, 5f)]
        public float windStrengthMultiplier = 1f;
    }
}
