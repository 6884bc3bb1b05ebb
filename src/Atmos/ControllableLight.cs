/*
 * Switches a group of lights, GameObjects, renderers and emissive surfaces on or off together.
 * Each instance registers with LightController while enabled. The parameterless SetActivation asks
 * that controller whether the current time is in the allowed range. The bool overload applies
 * alwaysOn and invert, then switches everything either at once or after a seeded random delay.
 * SetState does the toggling and filters lights and renderers by importance against the shared
 * maxImportance; OnDisable always forces everything off.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Atmos
{
    [ExecuteAlways]
    public partial class ControllableLight : MonoBehaviour
    {
        [Tooltip("The ID is used as a seed for the random activation delay, match the ID with another light to have them activate simultaniously.\n\nLeave to 0 for it to randomize at runtime")]
        public int lightID;
        [Tooltip("Will delay enabling between 0 seconds and this value")]
        public float maxDelayTime = 2;

        [Tooltip("Lights will always stay on, regardless of the time of day")]
        public bool alwaysOn;
        [Tooltip("Light will be on, whenever non-inverted lights would be off")]
        public bool invert;

        [Tooltip("Fades out the light range based on camera distance. Disable if light range is animated or modified at runtime")]
        public bool fadeRange = true;

        [Tooltip("Enabled shadows regardless of quality settings")]
        public bool forceShadowsOn;
        public bool forceShadowsOff;
        public bool forceResolution;
        public LightShadowResolution overrideShadowResolution;

        [Header("Quality/performance")]
        [Tooltip("Force to apply on a (cheaper) per-vertex basis for transparent materials and characters")]
        public bool forcePerVertex = true;

        public bool allowSoftShadows = true;

        [Header("Objects to toggle")]
        public GameObject[] objects;

        [Header("Components to toggle")]
        [Tooltip("Renderers will be enabled/disabled")]
        public ConditionalRenderer[] renderers;

        [System.Serializable]
        public class ConditionalRenderer
        {
            public LightImportance importance;
            public Renderer renderer;
        }

        [Tooltip("Shader emission will be toggled for this renderers")]
        public MeshRenderer[] surfaces;

        [Tooltip("Lights will be enabled/disabled")]
        public ConditionalLight[] lights;

        [System.Serializable]
        public class ConditionalLight
        {
            public LightImportance importance;
            public Light light;
        }

        /// <summary>
        /// Shared by all instances; SetShaderEmission refills it from each renderer before writing,
        /// so it holds only that renderer's values when written back.
        /// </summary>
        static MaterialPropertyBlock props;

        /// <summary>
        /// SetState compares the numeric values. Vital (0) stays on at every maxImportance, while
        /// Optional (2) is lit only when maxImportance is Optional.
        /// </summary>
        public enum LightImportance
        {
            Vital,
            NiceToHave,
            Optional
        }

        public static LightImportance maxImportance = LightImportance.Optional;

        bool isLoaded;

        void OnEnable()
        {
            isLoaded = true;
            // A zero ID is replaced only in play mode, by a value from 1000 to 9998, because the
            // integer Random.Range excludes its upper bound; lights left at 0 thus get their own
            // delay.
            if(Application.isPlaying && lightID == 0)
            {
                lightID = Random.Range(1000, 9999);
            }

            if(props == null)
            {
                props = new MaterialPropertyBlock();
            }
            LightController.RegisterLight(this);
        }

        [HideInInspector]
        public float baseRange;

        void OnValidate()
        {
            if(lights.Length > 0)
            {
                // Skipped in play mode, so a range changed at runtime is never captured as the
                // base.
                if(!Application.isPlaying && lights[0].light != null)
                {
                    baseRange = lights[0].light.range;
                }
            }
        }

        void OnDestroy()
        {
            LightController.UnregisterLight(this);
            GraphicsManager.OnChangeGraphicsQuality -= SetQuality;
        }
        void Start()
        {
            isLoaded = true;
            // Quality changes re-run SetQuality through this event, and the call below applies the
            // current quality once; OnDestroy removes the handler.
            GraphicsManager.OnChangeGraphicsQuality += SetQuality;
            SetQuality();
        }

        void OnDisable()
        {
            LightController.UnregisterLight(this);
            SetState(false);
        }

        public void SetActivation()
        {
            if (LightController.Instance)
            {
                SetActivation(LightController.Instance.IsAllowedTimeRange());
            }
        }

        public void SetActivation(bool on)
        {
            if (alwaysOn)
            {
                SetState(true);
                return;
            }

            // An inverted light turns on exactly when the controller asks normal lights to turn
            // off.
            if (invert) on = !on;

            if (on)
            {
                // The delay needs a coroutine, which Unity can start only on an active GameObject,
                // so otherwise the state is applied at once.
                if (isLoaded && maxDelayTime > 0 && gameObject.activeInHierarchy)
                {
                    // Seeding Unity's global random state with lightID plus the shared seed makes
                    // the delay depend only on those two numbers. Two lights with ID 1234 draw the
                    // same value in 0..maxDelayTime and switch on together.
                    Random.InitState(lightID + LightController.randomSeed);
                    StartCoroutine(DelayActivation(Random.Range(0, maxDelayTime)));
                    return;
                }

                SetState(true);
                return;
            }

            SetState(false);
        }

        WaitForSeconds activationDelay;

        IEnumerator DelayActivation(float delay)
        {
            activationDelay = new WaitForSeconds(delay);
            yield return activationDelay;
            SetState(true);
        }

        void SetState(bool value)
        {
            // While LakeExtensions reports a scene split in progress, nothing is changed.
            if (LakeExtensions.IsSplittingScene) return;

            //Objects
            if (objects != null)
            {
                for (int i = 0; i < objects.Length; i++)
                {
                    // Plain GameObjects ignore importance and follow value directly.
                    objects[i].SetActive(value);
                }
            }

            //Renderers
            if (renderers != null)
            {
                for (int i = 0; i < renderers.Length; i++)
                {
                    if (value)
                    {
                        // With maxImportance NiceToHave, a NiceToHave renderer (1 <= 1) turns on
                        // while an Optional one (2) stays off.
                        renderers[i].renderer.enabled = (int)renderers[i].importance <= (int)Atmos.ControllableLight.maxImportance;
                    }
                    else
                    {
                        renderers[i].renderer.enabled = false;
                    }
                }
            }

            //Surfaces
            if (surfaces != null)
            {
                for (int i = 0; i < surfaces.Length; i++)
                {
                    SetShaderEmission(surfaces[i], value);
                }
            }

            //Lights
            if (lights != null)
            {
                for (int i = 0; i < lights.Length; i++)
                {
                    if (value)
                    {
                        lights[i].light.enabled = (int)lights[i].importance <= (int)maxImportance;
                    }
                    else
                    {
                        lights[i].light.enabled = false;
                    }
                }
            }
        }

        void SetShaderEmission(Renderer r, bool state)
        {
            r.GetPropertyBlock(props);
            // Surfaces are toggled through a _LightOn float of 1 or 0 rather than by enabling the
            // renderer.
            props.SetFloat("_LightOn", state ? 1 : 0);
            r.SetPropertyBlock(props);
        }


    }
}
