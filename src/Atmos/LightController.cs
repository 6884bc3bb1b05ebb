/*
 * Switches registered lights on or off by time of day and weather, and shrinks light ranges as the
 * camera moves away. Lights add themselves to a static list; each Update computes whether lights
 * are allowed, fades their ranges, and only when that result changes activates or deactivates
 * every listed light and sets _LightIntensity to 1 or 0. Because lightsOn is static, a light that
 * registers later receives the current state at once.
 */
using System;
using System.Collections.Generic;
using Lanmevia;
using UnityEngine;

namespace Atmos
{
    [ExecuteInEditMode]
    public class LightController : MonoBehaviour
    {
        public static LightController Instance;
        /// <summary>
        /// Override the usage of lights altogether
        /// (quality/performance control measure)
        /// </summary>
        [Tooltip("Override the usage of lights altogether (quality/performance control measure)")]
        public bool enableLights;
        /// <summary>
        /// Static result of the last IsAllowedTimeRange call; RegisterLight reads it to give new
        /// lights the current state.
        /// </summary>
        public static bool lightsOn;

        [Space]
        [Range(0f,1f)]public float lightEnableTime = .75f;
        [Range(0f,1f)]public float lightDisableTime = .3f;

        /// <summary>
        /// Reseeded with a new random integer from 0 to 999 on every activation change.
        /// </summary>
        public static int randomSeed = 0;

        /// <summary>
        /// In FadeLightRanges, range = Lerp(baseRange, 0, Clamp01((d − 75) / 100)) with these
        /// defaults; at a camera distance of 125 that gives half of baseRange, and zero from 175
        /// on.
        /// </summary>
        public float fadeStartDist = 75f;
        public float fadeEndDist = 100f;

        [Space]
        [Range(0f, 1f)]
        public float weatherToggleThreshold = .7f;

        [Space]
        public static List<ControllableLight> Lights = new List<ControllableLight>();
        void OnEnable()
        {
            Instance = this;
        }

        void OnDisable()
        {
            Instance = null;
        }

        public static void RegisterLight(ControllableLight l)
        {
            if (!Lights.Contains(l))
            {
                Lights.Add(l);
            }
            // Applied even when the light was already listed, so re-registering also resyncs its
            // state.
            l.SetActivation(lightsOn);
        }

        public static void UnregisterLight(ControllableLight l)
        {
            if (Lights.Contains(l))
            {
                Lights.Remove(l);
            }
        }

        bool isAllowed;

        /// <summary>
        /// Is set to true as soon as tod is between two timelines
        /// </summary>
        bool m_lightsOn;

        public bool IsAllowedTimeRange()
        {
            if (TimeController.Instance == null)
            {
                return false;
            }

            if (!enableLights)
            {
                return false;
            }

            // OR rather than AND is used because the allowed period wraps around midnight.
            isAllowed = TimeController.Instance.DayTimeline <= lightDisableTime
                                    || TimeController.Instance.DayTimeline >= lightEnableTime;

            // Weather can only add permission; it never turns lights off.
            if (WeatherController.Instance)
                isAllowed = isAllowed || WeatherController.Instance.timeline >= weatherToggleThreshold;

            return isAllowed;
        }

        void Update()
        {
            lightsOn = IsAllowedTimeRange();

            FadeLightRanges();

            // Lights are switched only on a change of state; m_lightsOn starts false, so nothing
            // is called on the first frame if lights are off then.
            if (m_lightsOn != lightsOn)
            {
                m_lightsOn = lightsOn;
                SetLightActivation();
            }
        }

        /// <summary>
        /// Fade out point lights.
        /// The range is reduced using the distance of the camera to the light
        /// </summary>
        void FadeLightRanges()
        {
            if (!CameraManager.HasInstance)
            {
                return;
            }

            for (int i = 0; i < Lights.Count; i++)
            {
                // Only entries flagged fadeRange that have a lights array are faded; all of their
                // sub-lights share the entry's baseRange.
                if (Lights[i].lights != null && Lights[i].fadeRange)
                {
                    for (int j = 0; j < Lights[i].lights.Length; j++)
                    {
                        distToLight = (Lights[i].lights[j].light.transform.position - CameraManager.Instance.MainCamera.transform.position).magnitude;
                        Lights[i].lights[j].light.range = Mathf.Lerp(Lights[i].baseRange, 0f, Mathf.Clamp01((distToLight - fadeStartDist) / fadeEndDist));
                    }
                }
            }
        }

        private static float distToLight;

        #region EVENTS
        public void SetLightActivation()
        {
            randomSeed = (int)UnityEngine.Random.Range(0f, 999f);
            if (lightsOn)
                ActivateLights();
            else
                DeactivateLights();
        }

        public void ActivateLights()
        {
            foreach (ControllableLight l in Lights)
            {
                // Destroyed entries convert to false and are skipped, but they remain in the list.
                if (l)
                    l.SetActivation(true);
            }

            Shader.SetGlobalFloat("_LightIntensity", 1f);
        }

        public void DeactivateLights()
        {
            foreach (ControllableLight l in Lights)
            {
                if (l)
                    l.SetActivation(false);
            }

            Shader.SetGlobalFloat("_LightIntensity", 0f);
        }

        void OnQualityChange()
        {
        }
        #endregion
    }
}
