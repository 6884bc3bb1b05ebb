/*
 * Tracks one sun and one moon directional light, picks which one dominates, and publishes their
 * direction, position and colour as global shader values every frame. Enabling stores the
 * component in the static Sun or Moon slot for its type and creates a fresh Orbit. The static
 * DetermineDominantLight fills MainLight, which each instance's Update passes to RenderSettings
 * and uses so that only the dominant light casts shadows. For the sun, a command buffer can also
 * copy the screen-space shadow mask into a global texture.
 */
using UnityEngine;
using UnityEngine.Rendering;
using AwesomeTechnologies.VegetationStudio;

namespace Atmos
{
    [ExecuteInEditMode]
    public class DirectionalLightController : MonoBehaviour
    {
        public Type type;

        [HideInInspector] public Light Light;
        public Transform lookAtTarget;

        public static DirectionalLightController Sun;
        public static DirectionalLightController Moon;

        public Orbit SunOrbit;
        public Orbit MoonOrbit;

        [Tooltip("Shadows are disabled when a light passes the horizon, will be reset to this shadow mode")]
        public LightShadows shadowCastingMode = LightShadows.Soft;

        [Range(0.1f, 1)]
        public float moonScale = 0.2f;

        [Tooltip("When enabled, the sun's screen-space shadow will be exposed as a global shader texture")]
        public bool exposeShadowMap;
        static int ssShadowMapID = Shader.PropertyToID("_ScreenSpaceShadowMap");

        public enum Type
        {
            Sun,
            Moon
        }

        public static Material sunMaterial;

        /// <summary>
        /// Static, so one buffer reference is kept for the sun's Light at shadowEvent.
        /// </summary>
        static CommandBuffer sunShadowCmd;
        const LightEvent shadowEvent = LightEvent.AfterScreenspaceMask;

        [Header("Debug")]
        public static float SunAltitude = 0;

        public float moonPhaseTimeline;

        public bool drawSunOrbit;
        public bool drawMoonOrbit;

        void OnValidate()
        {
            if (!Light)
            {
                Light = GetComponent<Light>();
            }
        }

        void OnEnable()
        {
            if (type == Type.Sun)
            {
                Sun = this;
                SunOrbit = new Orbit();
            }

            if (type == Type.Moon)
            {
                Moon = this;
                MoonOrbit = new Orbit();
            }


            if(exposeShadowMap && type == Type.Sun)
            {
                SetupShadowCmd();
            }
        }

        void SetupShadowCmd()
        {
            sunShadowCmd = new CommandBuffer();
            sunShadowCmd.name = "Expose shadow map";
            // The buffer runs after Unity builds the screen-space shadow mask. It copies the
            // active target into a 1024x1024 single-channel R8 texture, exposes it globally as
            // _ScreenSpaceShadowMap, then releases the temporary texture.
            sunShadowCmd.GetTemporaryRT(ssShadowMapID, 1024, 1024, 0, FilterMode.Bilinear, RenderTextureFormat.R8);
            sunShadowCmd.Blit(BuiltinRenderTextureType.CurrentActive, ssShadowMapID);
            sunShadowCmd.SetGlobalTexture(ssShadowMapID, ssShadowMapID);
            sunShadowCmd.ReleaseTemporaryRT(ssShadowMapID);
            // Attached to the registered Sun's light, so Sun must already be set, as OnEnable does
            // just before calling this.
            Sun.Light.AddCommandBuffer(shadowEvent, sunShadowCmd);
        }
        void CleanupShadowCmd()
        {
            if (sunShadowCmd != null)
            {
                Sun.Light.RemoveCommandBuffer(shadowEvent, sunShadowCmd);
                sunShadowCmd = null;
            }
        }
        public void ToggleShadowmapExposure(bool state)
        {
            if (type != Type.Sun) return;

            exposeShadowMap = state;

            if (state) SetupShadowCmd();

            if (!state) CleanupShadowCmd();
        }

        void OnDisable()
        {
            if (type == Type.Sun)
            {
                if (exposeShadowMap) CleanupShadowCmd();

                Sun = null;
                SunOrbit = null;
            }

            if(type == Type.Moon)
            {
                Moon = null;
                MoonOrbit = null;
            }
        }

        void OnDrawGizmos()
        {
            if (type == Type.Sun && SunOrbit != null)
            {
                if (drawSunOrbit) SunOrbit.DrawTimeMarkers();
            }

            if (type == Type.Moon)
            {
                if (drawMoonOrbit)
                {
                    if (MoonOrbit != null) MoonOrbit.DrawTimeMarkers();
                }
            }
        }

        public static Light MainLight;
        static Light m_MainLight;
        Light m_LastMainLight;

        public static void DetermineDominantLight()
        {
            // If only one of the two is registered, that one is dominant; if neither is, MainLight
            // keeps its previous value.
            if (!Moon && Sun)
            {
                MainLight = Sun.Light;
            }

            if(!Sun && Moon)
            {
                MainLight = Moon.Light;
            }

            if(!Sun || !Moon)
            {
                return;
            }

            if(Sun.SunOrbit == null)
            {
                return;
            }

            // With both present, the brighter light wins and a tie goes to the moon. A sun at a
            // positive altitude overrides this: a sun of 0.2 below the horizon against a moon of
            // 0.4 gives the moon, but the same sun above the horizon gives the sun.
            MainLight = Sun.Light.intensity > Moon.Light.intensity ? Sun.Light : Moon.Light;

            if(Sun.SunOrbit.Altitude > 0)
            {
                MainLight = Sun.Light;
            }
        }

        void Update()
        {
            RenderSettings.sun = MainLight;

            if(MainLight)
            {
                // Runs only when the dominant light changes; m_LastMainLight belongs to each
                // instance, so the sun and the moon each notice the change in their own Update.
                if(MainLight != m_LastMainLight)
                {
                    // The other light gets no shadows until it becomes dominant, when
                    // shadowCastingMode is restored.
                    Light.shadows = MainLight == Light ? shadowCastingMode : LightShadows.None;

                    //Re-apply directional light for vegetation studio
                    if(VegetationStudioManager.Instance)
                    {
                        VegetationStudioManager.Instance.Instance_SetSunDirectionalLight(MainLight);
                    }
                }

                m_LastMainLight = MainLight;
                m_MainLight = MainLight;
            }

            if (lookAtTarget)
            {
                Light.transform.LookAt(lookAtTarget.position);
            }
            else
            {
                Light.transform.LookAt(EnvironmentController.Instance.transform.position);
            }

            if(MainLight)
            {
                // Negating forward gives the direction pointing from the scene towards the light.
                Shader.SetGlobalVector("LightDir", -MainLight.transform.forward);
                Shader.SetGlobalVector("LightPos", MainLight.transform.position);

                // The alpha channel carries the intensity, so shaders get colour and brightness in
                // one vector.
                Shader.SetGlobalColor("LightColor", new Color(MainLight.color.r, MainLight.color.g, MainLight.color.b, MainLight.intensity));
            }

            if (type == Type.Sun)
            {
                Sunshafts.sunPosition = -Light.transform.forward * 10000000000;

                // Reads SunOrbit, which OnEnable creates, so a sun instance relies on having been
                // enabled.
                SunAltitude = SunOrbit.Altitude;

                Shader.SetGlobalVector("SunDir", -Light.transform.forward);

                Shader.SetGlobalVector("SunPos", Light.transform.position);

                // Converted to linear colour space, unlike LightColor and MoonColor.
                Shader.SetGlobalColor("SunColor", new Color(Light.color.r, Light.color.g, Light.color.b, Light.intensity).linear);

                Shader.SetGlobalFloat("SunAltitude", Sun.SunOrbit.Altitude);
            }

            if (type == Type.Moon)
            {
                // The inverse of localToWorldMatrix maps world positions into the moon's local
                // space.
                Shader.SetGlobalMatrix("MoonMatrix", transform.localToWorldMatrix.inverse);

                Shader.SetGlobalFloat("MoonSize", moonScale);

                Shader.SetGlobalVector("MoonDir", -Light.transform.forward);

                Shader.SetGlobalColor("MoonColor", new Color(Light.color.r, Light.color.g, Light.color.b, Light.intensity));
            }
        }
    }
}
