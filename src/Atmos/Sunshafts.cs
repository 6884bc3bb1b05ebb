using System;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace Atmos
{
    /// <summary>
    /// Post-processing settings for light shafts from the sun, placed by the sunshaft casters.
    /// </summary>
    [Serializable]
    public sealed class Sunshafts : PostProcessEffectSettings
    {
        public enum BlendMode
        {
            Screen,
            Add
        }

        [Serializable]
        public sealed class BlendModeParameter : ParameterOverride<BlendMode>
        {
        }

        /// <summary>
        /// World position of the sun that the shafts radiate from.
        /// </summary>
        public static Vector3 sunPosition;

        public BlendModeParameter blendMode = new BlendModeParameter { value = BlendMode.Screen };
        public ColorParameter sunThreshold = new ColorParameter { value = Color.black };
        public BoolParameter useCasterColor = new BoolParameter { value = true };
        public BoolParameter useCasterIntensity = new BoolParameter { value = false };
        public BoolParameter highQuality = new BoolParameter { value = false };
        public FloatParameter falloff = new FloatParameter { value = 1f };
        public FloatParameter length = new FloatParameter { value = 1f };
    }
}
