/*
 * Asset holding the weather profile list, precipitation, lightning and cloud tuning values, and
 * named timeline keyframes. The keyframe list is serialized, but name lookups go through a
 * dictionary that only RefreshKeyframeLookup rebuilds. RefreshKeyframeLookup must therefore run
 * after the list changes and before GetKeyframeTime.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Atmos
{
    [CreateAssetMenu(fileName = "New Weather Settings", menuName = "Atmos/Weather Settings")]
    public class WeatherSettings : ScriptableObject
    {
        /// <summary>
        /// ProfileBlender searches these against the weather timeline by each profile's blendEnd.
        /// </summary>
        public WeatherProfile[] profiles;

        #region Rain
        [Header("Rain")]
        public Vector2 rainMinMax = new Vector2(0.4f, 0.9f);
        [Range(0f, 1f)]
        public float rainThreshold = 0.7f;
        [Tooltip("Quick hack, different threshold for winter so snow can start to fall even with overcast weather")]
        public float rainThresholdWinter = 0.5f;
        public int maxRainParticles = 1000;
        [Range(0f, 1f)]
        public float rainGustThreshold = 0.85f;
        [Range(0f, 1f)]
        public float thunderStormThreshold = 0.95f;
        #endregion

        #region Snow
        [Header("Snow")]
        public Vector2 snowMinMax = new Vector2(0.3f, 0.5f);

        [Tooltip("If the accumulation rate is very low, very few particles will emit. Use this multiplier to artificially increase them for best visual result")]
        public int maxSnowParticlesMultiplier = 1;
        public int maxSnowParticles = 4000;

        [Tooltip("Percentage per second")]
        public float snowAccumulationRate = 0.1f;
        public float snowMeltRate = 0.01f;

        public float snowFogDensityAdd = 0.08f;
        public int snowTemperatureThreshold;
        #endregion

        #region Lighting
        [Header("Lighting/thunder")]
        public float lightningDuration = 0.75f;
        public Vector2 lightningStrikeMinMaxDelay = new Vector2(30f, 60f);
        public float lightningStrikeHeight = 500;
        [ColorUsage(false, true)]
        public Color lightningColor = Color.white;
        #endregion

        #region Cloud coverage
        [Header("Cloud coverage curves")]
        public AnimationCurve cloudClipping = AnimationCurve.Constant(0f, 1f, 0.5f);
        public AnimationCurve cloudBrightness = AnimationCurve.Constant(0f, 1f, 1f);
        public AnimationCurve cloudDensity = AnimationCurve.Constant(0f, 1f, 0f);
        #endregion


        #region Timeline keyframes

        [Header("Timeline/keyframes")]
        public List<Keyframe> keyframes = new List<Keyframe>();
        /// <summary>
        /// Unity does not serialize dictionaries, so this is empty after load until
        /// RefreshKeyframeLookup runs.
        /// </summary>
        Dictionary<string, float> keyframeLookup = new Dictionary<string, float>();
        [HideInInspector]
        public string[] weatherTypes;

        /// <summary>
        /// Dictionary.Add throws on a repeated or null name, so keyframe names must be unique and
        /// set; weatherTypes then mirrors the names in list order.
        /// </summary>
        public void RefreshKeyframeLookup()
        {
            keyframeLookup.Clear();

            foreach (Keyframe k in keyframes)
            {
                keyframeLookup.Add(k.name, k.position);
            }

            weatherTypes = new string[keyframes.Count];
            for (int i = 0; i < weatherTypes.Length; i++)
            {
                weatherTypes[i] = keyframes[i].name;
            }
        }

        float m_KeyframeTime;
        /// <summary>
        /// Returns the keyframe's position from 0 to 1, or -1 with a log message when the name is
        /// missing or the lookup was never refreshed.
        /// </summary>
        public float GetKeyframeTime(string name)
        {
            m_KeyframeTime = -1f;

            if (!keyframeLookup.TryGetValue(name, out m_KeyframeTime))
            {
                m_KeyframeTime = -1f;
                Debug.Log("No weather keyframe was found with the name \"" + name + "\"");
            }


            return m_KeyframeTime;
        }

        [System.Serializable]
        public class Keyframe
        {
            [Range(0f, 1f)]
            public float position;
            public string name = "Weather";
        }



        #endregion
    }
}
