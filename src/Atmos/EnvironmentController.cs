/*
 * Drives the scene's lighting, sky, fog, colour grading and reflections from the selected day
 * profile and the current time of day. Each refresh blends CurrentDayProfile through
 * ProfileBlender at TimeController's DayTimeline, then pushes the blended master values to the sun
 * and moon, ambient light, skybox, atmosphere, LUT and reflection probe. A refresh runs on enable,
 * on inspector edits, whenever TimeController raises OnChangeTime, and every frame in the editor
 * outside play mode. Update also picks the day profile and forwards a weather update each frame,
 * while graphics quality changes toggle sunshafts.
 */
using Lanmevia;
using UnityEngine;

namespace Atmos
{
    [ExecuteInEditMode]
    public class EnvironmentController : MonoBehaviour
    {
        #region SINGLETON
        /// <summary>
        /// Backing field, set to this component in OnEnable and cleared in OnDestroy rather than
        /// OnDisable; while it is null, the getter below falls back to a scene search.
        /// </summary>
        public static EnvironmentController _Instance;
        public static EnvironmentController Instance
        {
            get
            {
                // Unity's overloaded equality treats a destroyed component as null, so a destroyed
                // instance also triggers a new search; the search can still come back null when no
                // enabled controller exists.
                if (_Instance == null)
                {
                    _Instance = FindObjectOfType<EnvironmentController>();
                }
                return _Instance;
            }
        }
        #endregion

        [Header("Orbits")]
        public Transform sunLookAt;
        public bool visualizeSunOrbit;
        /// <summary>
        /// These orbit values are copied into the sun's orbit on every environment refresh, so an
        /// edit shows up at the next refresh.
        /// </summary>
        [Range(-90f, 90f)] public float sunAngle = 45f;
        [Range(0f, 360f)] public float sunRotation = 180f;
        [Range(-1f, 1f)] public float sunOffset;
        public float sunHeightOffset;

        [Space]
        public bool visualizeMoonOrbit;
        [Range(-90f, 90f)] public float moonAngle = 28f;
        [Range(-1f, 1f)] public float moonOffset;
        [Range(0f, 360f)] public float moonRotation = 0f;

        [Header("Profiles")]
        public DayProfile[] dayProfiles;
        /// <summary>
        /// Read in each Update; an index at or past the end of dayProfiles leaves CurrentDayProfile
        /// at its previous value.
        /// </summary>
        [Range(0f, 30f)] public int dayIndex;
        /// <summary>
        /// Static and shared by every instance; UpdateEnvironment does nothing until it has been
        /// assigned.
        /// </summary>
        public static DayProfile CurrentDayProfile;
        public AtmosSettings settings;

        [Header("Reflections")]
        public bool realtimeReflections;
        /// <summary>
        /// Passed to the reflection controller only while realtimeReflections is on.
        /// </summary>
        [Range(.01f, 30f)] public float reflectionUpdatesPerSecond = 1f;

        #region REFLECTION ID'S
        /// <summary>
        /// The property ID is resolved once per instance, so the per-refresh SetGlobalTexture call
        /// avoids a string lookup.
        /// </summary>
        private int GlobalReflectionCubeID = Shader.PropertyToID("_GlobalReflectionCube");
        #endregion

        /// <summary>
        /// Radius of the 'world' that exists around the player.
        /// </summary>
        [Space] public float worldRadius = 3000;
        /// <summary>
        /// Static copy of worldRadius, refreshed at the start of every Update and pushed to shaders
        /// as "WorldRadius" during UpdateEnvironment.
        /// </summary>
        public static float WorldRadius = 3000;
        /// <summary>
        /// Taken from this object's height only in OnEnable; moving the object afterwards does not
        /// change it.
        /// </summary>
        public static float horizonHeight;

        #region LIFE CYCLE HOOKS
        private void OnEnable()
        {
            _Instance = this;
            // These subscriptions are removed again in OnDisable, so toggling the component does
            // not stack duplicate handlers.
            TimeController.OnChangeTime += UpdateEnvironment;
            GraphicsManager.OnChangeGraphicsQuality += SetQuality;
            horizonHeight = transform.position.y;
            // Init runs before the first UpdateEnvironment below, which blends profiles through
            // ProfileBlender.
            ProfileBlender.Init();
            UpdateEnvironment();
        }

        void Start()
        {
            // Applies the current graphics profile once at start, even if no quality-change event
            // ever fires.
            SetQuality();
        }

        private void OnValidate()
        {
            // Runs on inspector edits, so changed values show up without waiting for the time to
            // change.
            UpdateEnvironment();
        }

        private void OnDisable()
        {
            TimeController.OnChangeTime -= UpdateEnvironment;
            GraphicsManager.OnChangeGraphicsQuality -= SetQuality;
        }

        private void SetQuality()
        {

            // Returns early when no GraphicsManager exists, or when the application is quitting or
            // returning to the menu, so the profile is read only from a running manager.
            if (!GraphicsManager.HasInstance)
                return;

            if (GraphicsManager.applicationIsQuitting || GameManager.IsQuittingToMenu) return;
            GraphicsProfile profile = GraphicsManager.Instance.CurrentProfile;
            if (AthmosphereController.Instance)
            {
                AthmosphereController.Instance.enableSunshafts = profile.enableSunshafts;
            }

        }

        void OnDrawGizmosSelected()
        {
        }

        #endregion

        #region UPDATING

        /// <summary>
        /// Per-frame order is: copy the world radius, choose the day profile, update the weather,
        /// then do the full refresh outside play mode only.
        /// </summary>
        public void Update()
        {
            WorldRadius = worldRadius;

            if (dayProfiles != null && dayIndex < dayProfiles.Length)
            {
                // dayIndex is clamped to 0..30 by the inspector only, so the profile is read only
                // when the array holds an entry at dayIndex.
                CurrentDayProfile = dayProfiles[dayIndex];

            }

            UpdateWeather();

            // In play mode the full refresh runs only through OnEnable, OnValidate and the
            // OnChangeTime subscription, not every frame.
            if (!Application.isPlaying)
                UpdateEnvironment();
        }

        void OnDestroy()
        {
            // Clearing the field makes the Instance getter search the scene again on its next use.
            _Instance = null;
        }

        public void UpdateEnvironment()
        {
            // Both checks use Unity's bool conversion, so destroyed objects count as missing too.
            if (!CurrentDayProfile || !TimeController.Instance)
                return;

            // Blends at DayTimeline (0..1); every Update method called below reads the resulting
            // ProfileBlender.master.
            ProfileBlender.UpdateMasterProfile(CurrentDayProfile, TimeController.Instance.DayTimeline);

            //World radius reference
            Shader.SetGlobalFloat("WorldRadius", WorldRadius);
            // Directional lights are updated before the skybox, whose
            // SkyboxController.UpdateSkybox evaluates its scattering curve at
            // DirectionalLightController.SunAltitude.
            UpdateDirectionalLights();
            UpdateAmbientLighting();
            UpdateSkybox();
            UpdateAtmosphere();
            UpdateColorGrading();
            UpdateReflections();
        }

        public void UpdateWeather()
        {
            if (WeatherController.Instance)
            {
                WeatherController.Instance.UpdateWeather();
            }
        }

        public void UpdateDirectionalLights()
        {
            //Setup Sun
            if (DirectionalLightController.Sun)
            {
                DirectionalLightController.Sun.lookAtTarget = sunLookAt;
                DirectionalLightController.Sun.Light.intensity = ProfileBlender.master.sunIntensity;
                // The sun colour is passed through .gamma, while the moon colour below is used as
                // blended.
                DirectionalLightController.Sun.Light.color = ProfileBlender.master.sunLightColor.gamma;

                DirectionalLightController.Sun.SunOrbit.angle = sunAngle;
                DirectionalLightController.Sun.SunOrbit.offset = sunOffset;
                DirectionalLightController.Sun.SunOrbit.rotation = sunRotation;
                DirectionalLightController.Sun.SunOrbit.heightOffset = sunHeightOffset;
                // The sun follows the day timeline, while the moon below follows the month
                // timeline.
                DirectionalLightController.Sun.Light.transform.position = DirectionalLightController.Sun.SunOrbit.GetPosition(TimeController.Instance.DayTimeline);
            }
            //Setup Moon
            if (DirectionalLightController.Moon)
            {
                // Intensity is the product of two blended values, for example 0.5 × 0.4 = 0.2.
                DirectionalLightController.Moon.Light.intensity = ProfileBlender.master.moonIntensity * ProfileBlender.master.moonIntensityMultiplier;
                DirectionalLightController.Moon.Light.color = ProfileBlender.master.moonLightColor;

                DirectionalLightController.Moon.MoonOrbit.angle = moonAngle;
                DirectionalLightController.Moon.MoonOrbit.offset = moonOffset;
                DirectionalLightController.Moon.MoonOrbit.rotation = moonRotation;
                DirectionalLightController.Moon.Light.transform.position = DirectionalLightController.Moon.MoonOrbit.GetPosition(TimeController.Instance.MonthTimeline);
            }


            // Called after both lights have been set up, and called even when neither light
            // exists.
            DirectionalLightController.DetermineDominantLight();
        }

        public void UpdateAmbientLighting()
        {
            RenderSettings.ambientLight = ProfileBlender.master.ambientColor;
            // Mirrors the ambient colour into a shader global, so custom shaders read the same
            // value.
            Shader.SetGlobalColor("_IndirectLightColor", RenderSettings.ambientLight);
        }

        public void UpdateSkybox()
        {
            if (!SkyboxController.Instance)
                return;

            if (SkyboxController.Instance)
            {
                // The statics must be set before SkyboxController.UpdateSkybox, which pushes them
                // to shader globals; the colour properties below write their globals directly.
                SkyboxController.fogDensity = ProfileBlender.master.fogDensity;
                SkyboxController.scatteringFalloff = ProfileBlender.master.scatteringFalloff;
                SkyboxController.Instance.UpdateSkybox();
            }

            // Without a sun, the sun disk global keeps whatever value it last had.
            if (DirectionalLightController.Sun)
            {
                SkyboxController.SunDiskColor = ProfileBlender.master.sunDiskColor;
            }

            SkyboxController.Top = ProfileBlender.master.skyTopColor;
            SkyboxController.Bottom = ProfileBlender.master.skyBottomColor;
            SkyboxController.Scattering = ProfileBlender.master.skyScatteringColor;
            SkyboxController.CloudAmbient = ProfileBlender.master.cloudAmbient;

            SkyboxController.StarsBrightness = ProfileBlender.master.starsBrightness;
        }

        public void UpdateAtmosphere()
        {
            if (!AthmosphereController.Instance)
                return;

            // Only fog and sunshaft shape are copied here; whether sunshafts are enabled comes
            // from SetQuality.
            AthmosphereController.Instance.fogDensity = ProfileBlender.master.fogDensity;
            AthmosphereController.Instance.fogHeight = ProfileBlender.master.fogHeight;
            AthmosphereController.Instance.fogHeightDensity = ProfileBlender.master.fogHeightDensity;

            AthmosphereController.Instance.sunshaftFalloff = ProfileBlender.master.sunshaftFalloff;
            AthmosphereController.Instance.sunshaftLength = ProfileBlender.master.sunshaftLength;
        }

        public void UpdateColorGrading()
        {
            ColorGradingController.LUT = ProfileBlender.master.blendedLUT;
        }

        public void UpdateReflections()
        {
            if (!ReflectionsController.Instance)
                return;

            // In realtime mode, the probe renders itself at the given rate and
            // _GlobalReflectionCube is not updated, so it keeps its last value.
            if (realtimeReflections)
            {
                ReflectionsController.Instance.probe.mode = UnityEngine.Rendering.ReflectionProbeMode.Realtime;
                ReflectionsController.Instance.probe.customBakedTexture = null;
                ReflectionsController.Instance.updatesPerSecond = reflectionUpdatesPerSecond;

                ReflectionsController.Instance.UpdateReflections();

                RenderSettings.defaultReflectionMode = UnityEngine.Rendering.DefaultReflectionMode.Skybox;
            }
            else
            {
                // Otherwise the probe shows the controller's blended cubemap, and the same texture
                // is exposed to shaders as _GlobalReflectionCube.
                ReflectionsController.Instance.probe.mode = UnityEngine.Rendering.ReflectionProbeMode.Custom;
                ReflectionsController.Instance.probe.customBakedTexture = ReflectionsController.Instance.blendedCubemap;

                Shader.SetGlobalTexture(GlobalReflectionCubeID, ReflectionsController.Instance.probe.customBakedTexture);
            }
        }

        #endregion

        #region PUBLIC FUNCTIONS

        /// <summary>
        /// Evaluates a gradient at the current time the day.
        /// </summary>
        /// <param name="gradient">Gradient.</param>
        private Color SampleGradient(Gradient gradient)
        {
            // Logs the problem and returns Color.clear for a null gradient; otherwise it evaluates
            // at DayTimeline, which needs TimeController.Instance to exist.
            if (gradient == null)
            {
                Debug.LogError("Tried to sample invalid or null gradient");
                return Color.clear;
            }

            return gradient.Evaluate(TimeController.Instance.DayTimeline);
        }

        private float SampleCurve(AnimationCurve curve)
        {
            if (curve == null)
            {
                Debug.LogError("Tried to sample invalid or null curve");
                return 0f;
            }

            // The curve is keyed in hours, so DayTimeline 0.5 samples the curve at 12.
            return curve.Evaluate(TimeController.Instance.DayTimeline * 24f);
        }

        #endregion

    }


}
