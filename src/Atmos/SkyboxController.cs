/*
 * Owns the skybox material and feeds the sky shaders through global properties. The material is
 * created on first access with clouds, sun disk, moon and stars enabled, and it is reassigned to
 * RenderSettings.skybox on every access. UpdateSkybox pushes textures, scattering, fog and cloud
 * values; fogDensity and scatteringFalloff are static and must be set beforehand. The static
 * colour and brightness properties read and write shader globals directly, so they work without an
 * instance.
 */
using Lanmevia;
using UnityEngine;

namespace Atmos
{
    [ExecuteInEditMode]
    public class SkyboxController : MonoBehaviour
    {
        public static SkyboxController Instance;
        public Mesh fogSphere;
        [Header("Textures")]
        public Texture2D skyGradient;
        public Texture2D starMap;
        public Texture2D cloudAlpha;
        public Texture2D cloudNormalsWS;
        public Texture2D moonTex;

        /// <summary>
        /// Curve used to fade out the scattering as the sun goes down.
        /// Sun altitude range is -1 to +1 
        /// </summary>
        [Tooltip("Controls the strength of the mie scattering effect. Horizontal value represents the sun alititude from -1 to +1")]
        public AnimationCurve scatteringCurve = AnimationCurve.EaseInOut(-1f, 0f, 1f, 0f);
        /// <summary>
        /// Both statics are written by EnvironmentController just before it calls UpdateSkybox.
        /// </summary>
        public static float scatteringFalloff;
        public static float fogDensity;

        void OnEnable()
        {
            Instance = this;
        }

        void OnDisable()
        {
            Instance = null;
        }


        public void UpdateSkybox()
        {
            // Reading Material creates it lazily if needed, and also assigns it as the scene
            // skybox.
            RenderSettings.skybox = Material;


            if (DirectionalLightController.Sun)
            {
                // Without a sun, these three globals keep their previous values; the default
                // scatteringCurve goes from 0 at altitude −1 to 0 at +1, so it gives zero until it
                // is edited.
                Shader.SetGlobalFloat("SunScatterStrength", scatteringCurve.Evaluate(DirectionalLightController.SunAltitude));
                Shader.SetGlobalFloat("FogDensity", fogDensity);
                Shader.SetGlobalFloat("_ScatteringFalloff", scatteringFalloff);
            }

            Shader.SetGlobalTexture("_SkyGradientLUT", skyGradient);
            Shader.SetGlobalTexture("_SkyStarMap", starMap);
            Shader.SetGlobalTexture("_CloudAlpha", cloudAlpha);
            Shader.SetGlobalTexture("_CloudNormals", cloudNormalsWS);
            Shader.SetGlobalTexture("_MoonTex", moonTex);


            // Cloud coverage and the cloud LUT are pushed only when a WeatherController exists,
            // since the LUT comes from it.
            if (WeatherController.Instance)
            {
                float coverage = ProfileBlender.master.cloudCoverage;

                Shader.SetGlobalFloat("_CloudCoverage", coverage);

                Shader.SetGlobalTexture("_CloudLUT", WeatherController.Instance.cloudCurveLUT);
            }
        }

        #region STATICS

        /// <summary>
        /// Returns the skybox material instance (lazy-instantiated)
        /// </summary>
        public static Material Material
        {
            get
            {
                // Unity's null check also catches a destroyed material, which is then recreated.
                if (_Material == null)
                {
                    _Material = CreateMaterialInstance(true, true, true, true);
                }

                // Reassigned on every read, so the skybox is restored if something else replaced
                // RenderSettings.skybox.
                RenderSettings.skybox = _Material;
                return _Material;
            }
        }

        private static Material _Material;

        /// <summary>
        /// Creates an instance of the Atmos/Skybox Material with custom settings <br />
        /// </summary>
        /// <param name="clouds">Generate cloud material</param>
        /// <param name="sunDisk">Generate sundisk material</param>
        /// <param name="moon">Generate moon material</param>
        /// <param name="stars">Generate stars material</param>
        /// <returns></returns>
        public static Material CreateMaterialInstance(bool clouds, bool sunDisk, bool moon, bool stars)
        {
            Material instance = new Material(Shader.Find("Atmos/Skybox"));
            instance.name = "Atmos/Skybox (Instance)";
            // DontSave keeps the instance out of saved scenes and out of automatic unloading; the
            // static field keeps it alive for the session.
            instance.hideFlags = HideFlags.DontSave;

            SetKeyword(instance, "_CLOUDS_ON", clouds);
            SetKeyword(instance, "_SUNDISK_ON", sunDisk);
            SetKeyword(instance, "_MOON_ON", moon);
            SetKeyword(instance, "_STARS_ON", stars);

            return instance;
        }

        /// <summary>
        /// Determines the state of a material keyword
        /// </summary>
        /// <param name="mat"></param>
        /// <param name="keyword"></param>
        /// <param name="state"></param>
        public static void SetKeyword(Material mat, string keyword, bool state)
        {
            // Enables the keyword when state is true and disables it otherwise.
            if (state)
                mat.EnableKeyword(keyword);
            if (!state)
                mat.DisableKeyword(keyword);
        }

        #region SHADER PROPERTIES
        public static Color Top
        {
            // Each getter returns the current global value, whoever set it last.
            get { return Shader.GetGlobalColor("_SkyColorTop"); }
            set { Shader.SetGlobalColor("_SkyColorTop", value); }
        }

        public static Color Bottom
        {
            get { return Shader.GetGlobalColor("_SkyColorBottom"); }
            set { Shader.SetGlobalColor("_SkyColorBottom", value); }
        }

        public static Color Scattering
        {
            get { return Shader.GetGlobalColor("_SkyColorScattering"); }
            set { Shader.SetGlobalColor("_SkyColorScattering", value); }
        }

        public static Color CloudAmbient
        {
            get { return Shader.GetGlobalColor("_CloudAmbientColor"); }
            set { Shader.SetGlobalColor("_CloudAmbientColor", value); }
        }

        public static float StarsBrightness
        {
            get { return Shader.GetGlobalFloat("_StarsBrightness"); }
            set { Shader.SetGlobalFloat("_StarsBrightness", value); }
        }

        public static Color SunDiskColor
        {
            get { return Shader.GetGlobalColor("_SunDiskColor"); }
            set { Shader.SetGlobalColor("_SunDiskColor", value); }
        }
        #endregion

        #endregion
    }
}
