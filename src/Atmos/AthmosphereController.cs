/*
 * Drives two post-processing effects, a distance and height fog and sunshafts, from inspector
 * fields. OnEnable creates both effect instances, puts them into a two-slot settings array and
 * hands that to a temporary global volume at priority 999 on the layer named in
 * AtmosSettings.Current. Update pushes the fields into those effects every frame, and OnDisable
 * removes the volume. Update relies on OnEnable having run and reads the season and weather
 * singletons every frame, so those must exist while this component is enabled.
 */
using AwesomeTechnologies;
using AwesomeTechnologies.VegetationStudio;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace Atmos
{
    [ExecuteInEditMode]
    public class AthmosphereController : MonoBehaviour
    {
        /// <summary>
        /// Set on enable and cleared on disable, so it refers to the most recently enabled
        /// controller.
        /// </summary>
        public static AthmosphereController Instance;

        [Header("Fog")]


        public FogMode fogMode = FogMode.ExponentialSquared;

        [Range(0, 1)]
        [DisplayName("Density")]
        public float fogDensity = 0.5f;

        [DisplayName("Start")]
        public float fogStart = 0;

        [DisplayName("Height")]
        public float fogHeight = 5;

        [Range(0, 1)]
        [DisplayName("Height density")]
        public float fogHeightDensity = 1;

        private Fog fog;
        private Sunshafts sunshafts;

        private PostProcessVolume volume;
        private PostProcessEffectSettings[] settings;

        #region Sunshafts

        static Material _FogMaterial;
        public static Material FogMaterial
        {
            get
            {
                // Created on first access and kept in a static field, so every controller shares
                // one material instance.
                if(_FogMaterial == null)
                {
                    _FogMaterial = SkyboxController.CreateMaterialInstance(true, false, false, false);
                    _FogMaterial.name = "FogMaterial";
                }

                return _FogMaterial;
            }
        }

        [Header("Sunshafts")]
        public bool enableSunshafts = true;

        [Range(0, 1)]
        [DisplayName("Falloff")]
        public float sunshaftFalloff = 0.5f;

        [Range(0.0f, 15)]
        [DisplayName("Length")]
        public float sunshaftLength = 60;

        [DisplayName("High quality")]
        public bool ssHighQuality = false;

        public bool useSunIntensity = true;

        #endregion

        void OnEnable()
        {
            Instance = this;

            if (!fog)
            {
                fog = ScriptableObject.CreateInstance<Fog>();
                fog.SetAllOverridesTo(true, true);
                fog.enabled.value = true;
                fog.colorSource.value = Fog.FogColorSource.FromSkybox;
                fog.distanceFog.value = true;
                fog.heightFog.value = true;

                settings = new PostProcessEffectSettings[2];
                settings[0] = fog;
            }


            // Unity's built-in scene fog is switched off so that only the post-processing fog in
            // the volume applies.
            RenderSettings.fog = false;

            if (!sunshafts)
            {
                sunshafts = ScriptableObject.CreateInstance<Sunshafts>();
                sunshafts.SetAllOverridesTo(true, true);
                sunshafts.enabled.value = true;
                sunshafts.blendMode.value = Sunshafts.BlendMode.Screen;
                sunshafts.useCasterColor.value = true;
                sunshafts.useCasterIntensity.value = useSunIntensity;
                sunshafts.sunThreshold.value = Color.black;

                settings[1] = sunshafts;
            }

            // The volume holds the effect instances themselves, so the values Update writes into
            // fog and sunshafts take effect without touching the volume again.
            volume = PostProcessManager.instance.QuickVolume(AtmosSettings.Current.postProcessingLayer, 999, settings);
        }

        void Update()
        {
            if (SeasonController.Instance.season == SeasonController.Season.Summer)
                fog.globalDensity.value = fogDensity;
            else
            {
                // Outside summer, rain raises the density. With fogDensity 0.5, snowFogDensityAdd
                // 0.3 and rainAmount 0.5, the lerp gives 0.65. Mathf.Lerp clamps rainAmount to
                // 0..1, so the density never goes past fogDensity + snowFogDensityAdd.
                fog.globalDensity.value = Mathf.Lerp(fogDensity, fogDensity + WeatherController.Instance.settings.snowFogDensityAdd, WeatherController.Instance.rainAmount);
            }

            fog.fogStartDistance.value = fogStart;
            fog.heightDensity.value = fogHeightDensity;
            fog.height.value = fogHeight;

            //Sunshafts
            if(enableSunshafts)
            {
                sunshafts.enabled.value = true;
                sunshafts.highQuality.value = ssHighQuality;
                sunshafts.sunThreshold.value = Color.black;
                sunshafts.falloff.value = sunshaftFalloff;
                sunshafts.length.value = sunshaftLength;
            }
            else
            {
                // Only the enabled flag changes; the effect stays in the volume and keeps the
                // values last written.
                sunshafts.enabled.value = false;
            }
        }

        void OnDisable()
        {
            if (volume)
            {
                // The true argument also removes the volume's profile, and false leaves the
                // GameObject in place.
                RuntimeUtilities.DestroyVolume(volume, true, false);
            }

            Instance = null;
        }
    }
}
