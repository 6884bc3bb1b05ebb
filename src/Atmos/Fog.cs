/*
 * Declares the settings of a fog post-processing effect as overridable parameters, each with a
 * default. They cover where the fog colour comes from, whether distance and height fog apply, and
 * their densities, start distance and height.
 */
using System;
using UnityEngine.Rendering.PostProcessing;

namespace Atmos
{
    /// <summary>
    /// Post-processing settings for distance and height fog, which replace the built-in fog.
    /// </summary>
    [Serializable]
    public sealed class Fog : PostProcessEffectSettings
    {
        public enum FogColorSource
        {
            FromSkybox,
            FromColor
        }

        /// <summary>
        /// A concrete, serializable subclass, so the enum can be held and overridden like the bool
        /// and float parameters below.
        /// </summary>
        [Serializable]
        public sealed class FogColorSourceParameter : ParameterOverride<FogColorSource>
        {
        }

        public FogColorSourceParameter colorSource = new FogColorSourceParameter { value = FogColorSource.FromSkybox };
        public BoolParameter distanceFog = new BoolParameter { value = true };
        public BoolParameter heightFog = new BoolParameter { value = true };
        public FloatParameter globalDensity = new FloatParameter { value = 0f };
        public FloatParameter fogStartDistance = new FloatParameter { value = 0f };
        public FloatParameter heightDensity = new FloatParameter { value = 0f };
        public FloatParameter height = new FloatParameter { value = 0f };
    }
}
