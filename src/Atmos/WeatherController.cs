/*
 * Drives the scene's weather from one normalized timeline value. UpdateWeather turns the timeline
 * and the assigned WeatherSettings into rain amount, rain and snow particle counts, snow
 * accumulation and lightning flash intensity. It then pushes these values into particle emitters,
 * shader globals, a wind zone and optional renderers. Lightning strikes and the weather sequencer
 * each run as a coroutine that waits a random time and then starts its next instance. Timeline
 * jumps move the value with a lerp coroutine, and other jump requests are refused while one is in
 * progress. The static Instance is set in OnEnable and cleared in OnDisable.
 */
using System.Collections;
using System.Collections.Generic;
using PlanarOcclusion;
using FMODUnity;
using UnityEngine;
using UnityEngine.Rendering;
using UnityPlatformFunc;
using UnityEngine.Assertions;

namespace Atmos
{
    /// <summary>
    /// Because of this attribute, OnEnable, OnValidate and the coroutines also run in the editor,
    /// outside play mode.
    /// </summary>
    [ExecuteInEditMode]
    public class WeatherController : MonoBehaviour
    {
        /// <summary>
        /// If several controllers are enabled, the last one enabled takes this slot, and disabling
        /// any of them sets it to null.
        /// </summary>
        public static WeatherController Instance;

        #region Public Variables

        public SeasonController seasonController;

        /// <summary>
        /// Master weather position: rain starts at PrecipitationMinMax.x, and the gust and
        /// thunderstorm thresholds are compared against this value.
        /// </summary>
        [Range(0f, 1f)] public float timeline;
        /// <summary>
        /// Copied into timeline at Start, with NaN replaced by 0.
        /// </summary>
        [Range(0f, 1f)] public float startPosition = 0.25f;
        /// <summary>
        /// Scales both the rain and the snow particle counts in UpdateWeather.
        /// </summary>
        private float rainParticleCountMultiplier = 1;

        //When using this Atmos package in your own project or engine, assign the follow target manually.
        public bool followSceneCamera = true;

        /// <summary>
        /// Overwritten on every UpdateWeather call, so values set in the inspector don't persist.
        /// </summary>
        public bool isRaining = true;
        public bool isThunderstorm = true;

        [Space] public bool enableSequencer = false;
        public WeatherSequencerSettings sequencerSettings;

        #endregion

        #region Camera References

        [Space] public WindZone windZone;

        public Transform followTarget;

        /// <summary>
        /// Holds the last non-null followTarget, so clearing followTarget leaves the effects at the
        /// previous target.
        /// </summary>
        private Transform actualFollowTarget;

        #endregion

        #region Output

        [Header("Output")] public int rainParticles;
        [Range(0f, 1f)] public float rainAmount;
        public float lightningIntensity;
        public float lightningBrightness;

        [Header("Snow")] public bool enableShowImprints = true;

        [Range(0f, 1f)] public float snowAccumulation;

        public int snowParticles;
        public bool isSnowing;

        #endregion

        #region Effect references

        [Header("Effect references")] public PlanarOcclusionRenderer rainOcclusionRenderer;

        public SnowImprintRenderPass snowImprintRenderer;

        //Used to enable/disable Rain vfx if needed
        public ParticleSystem rainDropsFX;
        public ParticleSystem rainGustFX;
        /// <summary>
        /// The emission module is a struct accessor, and writing rateOverTime on the copy still
        /// changes the particle system.
        /// </summary>
        ParticleSystem.EmissionModule rainDropsFXEmitter;


        //Used to enable/disable lighting vfx if needed
        public ParticleSystem lightingFX;
        public ParticleSystem snowFlakesFX;

        ParticleSystem.EmissionModule snowFlakesFXEmitter;


        //make sure the lightning strike routine is never started twice.
        private bool lightningRoutineRunning;
        /// <summary>
        /// Each strike reassigns this to the newest coroutine, so StopCoroutine always targets the
        /// pending one.
        /// </summary>
        private Coroutine lightningRoutine;

        #endregion

        #region Settings

        /// <summary>
        /// Compared against settings.snowTemperatureThreshold to decide between accumulating and
        /// melting snow.
        /// </summary>
        [Header("Settings")][Range(-15, 40)] public int temperature = 22;

        public WeatherSettings settings;

        [SerializeField] public Texture2D cloudCurveLUT;

        Vector3 lightningPosition;

        #endregion

        float sequencerWeatherDuration;
        int seqWeatherType;
        bool sequencerForwardDirection = true;
        Coroutine sequencerRoutine;

        #region Quality

        [Header("Quality")] [Tooltip("When enabled, a separate Directional Light is used for lightning strikes")]
        public bool directionalLightningStrike;

        Light lightningDirLight;

        #endregion

        #region Start

        void Start()
        {
            timeline = float.IsNaN(startPosition) ? 0 : startPosition;
        }

        #endregion

        #region Setup/Shutdown

        public static void SetFollowTarget(Transform transform)
        {
            if (Instance)
            {
                Instance.followTarget = transform;
            }
        }

        public void SetRainFXCollision(bool state)
        {
            if (rainDropsFX == null)
                return;

            var p = rainDropsFX.collision;
            p.enabled = state;
        }

        public void SetRainParticleMultiplier(float multiplier)
        {
            rainParticleCountMultiplier = multiplier;
        }

        /// <summary>
        /// Summer uses the rain range and every other season uses the snow range. With x = 0.4 and
        /// y = 0.8, a timeline of 0.6 gives rainAmount = (0.6 - 0.4) / 0.4 = 0.5, and values
        /// outside the range are clamped to 0 or 1.
        /// </summary>
        Vector2 PrecipitationMinMax => seasonController.season == SeasonController.Season.Summer
            ? settings.rainMinMax
            : settings.snowMinMax;

        public void UpdateWeather()
        {
            if (settings == null)
            {
                Debug.LogError("[Weather Controller] No weather settings assigned!", this);
                return;
            }


            // Reseeds the global UnityEngine.Random state from the clock on every call, with the
            // tick count truncated to int.
            Random.InitState((int) System.DateTime.Now.Ticks);

            //Calculate rain amount based on main timeline, and WeatherPresets keyframe values.
            rainAmount = Mathf.Clamp01((timeline - PrecipitationMinMax.x) /
                                       (PrecipitationMinMax.y - PrecipitationMinMax.x));

            //use rainamount, rain particle max amount and snow accumulation to calculate a number describing the visual amount of rain particles
            rainParticles = Mathf.FloorToInt(settings.maxRainParticles * rainParticleCountMultiplier *
                                             (rainAmount * (1 - snowAccumulation)));

            //use rain particle count to decide whether it's raining or not.
            isRaining = rainParticles > 0;


            //calculate snowparticles based on a bunch of settings
            snowParticles = Mathf.Max(0,
                Mathf.FloorToInt(settings.maxSnowParticles * settings.maxSnowParticlesMultiplier *
                                 rainParticleCountMultiplier * snowAccumulation * rainAmount));
            // Snow needs both snowAccumulation and rainAmount above zero. With maxSnowParticles
            // 2000, both multipliers 1, accumulation 0.4 and rainAmount 0.5, the result is
            // floor(400) = 400, while rain gets 1000 × 0.5 × 0.6 = 300 if maxRainParticles is
            // 1000. The accumulation used here is the previous call's value, because UpdateSnow
            // runs below.
            isSnowing = snowParticles > 0;


            //Snow object enable/disable, fading, and effect of snow on rain
            UpdateSnow();

            //lightning strike attempt
            UpdateLightningStrike();

            // Wind strength comes straight from the master profile's multiplier whenever a master
            // profile exists.
            if (windZone && ProfileBlender.master != null)
            {
                windZone.windMain = ProfileBlender.master.windStrengthMultiplier;
            }


            // Shaders receive the unjittered intensity that UpdateLightningStrike decayed just
            // above.
            Shader.SetGlobalFloat(_LightningBrightness, lightningIntensity);


            if (followTarget)
            {
                actualFollowTarget = followTarget;
            }


            //below all ifs that allow disabling the effects of any weatherfx module if needed.
            //rain
            if (rainDropsFX)
            {
                // Playback starts exactly at the precipitation start, where rainAmount is still 0,
                // so the emission rate set below controls how much rain is visible.
                if (timeline >= PrecipitationMinMax.x)
                {
                    rainDropsFX.Play(true);
                }
                else
                {
                    rainDropsFX.Stop(true);
                }

                // The emission module is fetched again on each call before the rate is set from
                // rainParticles.
                rainDropsFXEmitter = rainDropsFX.emission;
                rainDropsFXEmitter.rateOverTime = rainParticles;

                if (actualFollowTarget)
                    rainDropsFX.transform.position = actualFollowTarget.position;
            }

            if (rainGustFX)
            {
                // Gusts depend only on the timeline threshold and ignore rainAmount and snow.
                if (timeline >= settings.rainGustThreshold)
                {
                    rainGustFX.Play(true);
                }
                else
                {
                    rainGustFX.Stop(true);
                }

                if (actualFollowTarget)
                    rainGustFX.transform.position = actualFollowTarget.position;
            }


            ////snow - local particle fx
            if (snowFlakesFX)
            {
                // Play/Stop follows isSnowing, which was derived from snowParticles above.
                if (isSnowing)
                {
                    snowFlakesFX.Play(true);
                }
                else
                {
                    snowFlakesFX.Stop(true);
                }

                snowFlakesFXEmitter = snowFlakesFX.emission;
                snowFlakesFXEmitter.rateOverTime = snowParticles;

                if (actualFollowTarget)
                    snowFlakesFX.transform.position = actualFollowTarget.position;
            }

            //Lightning strike if thunderstorm
            if (lightingFX)
            {
                // isThunderstorm is only updated when a lightning particle system is assigned.
                isThunderstorm = timeline >= settings.thunderStormThreshold;

                if (isThunderstorm)
                {
                    // The flag keeps a second strike chain from starting while one is active, and
                    // it is cleared when the storm ends.
                    if (!lightningRoutineRunning)
                    {
                        lightningRoutineRunning = true;
                        lightningRoutine = StartCoroutine(RandomLightningStrike());
                    }
                }
                else
                {
                    if (lightningRoutineRunning)
                    {
                        lightningRoutineRunning = false;
                        if (lightningRoutine != null)
                            StopCoroutine(lightningRoutine);
                    }
                }
            }
        }


        /// <summary>
        /// Snow builds up only when it is cold enough and the timeline is past the precipitation
        /// start. When it is cold but dry, the rate is 0 and the current amount holds; when it is
        /// warm, the snow melts at snowMeltRate. With a rate of 0.1 and deltaTime 0.02, each call
        /// adds 0.002, so the result depends on how often UpdateWeather is called.
        /// </summary>
        void UpdateSnow()
        {
            snowAccumulationRate = timeline >= PrecipitationMinMax.x &&
                                   temperature <= settings.snowTemperatureThreshold
                ? settings.snowAccumulationRate
                : 0;
            snowAccumulationSign = temperature <= settings.snowTemperatureThreshold
                ? snowAccumulationRate
                : -settings.snowMeltRate;
            snowAccumulation += Time.deltaTime * snowAccumulationSign;
            snowAccumulation = Mathf.Clamp01(snowAccumulation);


            // Shaders get the clamped amount, and the snow keyword is enabled for any value above
            // zero.
            Shader.SetGlobalFloat(_SnowAmount, snowAccumulation);

            if (snowAccumulation > 0)
            {
                Shader.EnableKeyword(SnowOnKeyword);
            }
            else
            {
                Shader.DisableKeyword(SnowOnKeyword);
            }


            if (rainOcclusionRenderer)
            {
                // Occlusion is needed both for falling rain and for lying snow.
                rainOcclusionRenderer.enabled = isRaining || snowAccumulation > 0;
            }

            if (snowImprintRenderer)
            {
                // Snow imprints render only when enabled and there is some snow.
                snowImprintRenderer.enabled = enableShowImprints && snowAccumulation > 0;
            }
        }

        //visually illustrate snow on and off, in case something wants to use atmos as an actual weather system.
        public void SetTemperature(int celcius)
        {
            temperature = celcius;
        }

        public void SetSnowAccumulation(float value)
        {
            // The value isn't clamped here, but the next UpdateSnow call clamps it to 0..1.
            snowAccumulation = value;
        }


        /// <summary>
        /// Creates or destroys the extra directional light to match the quality flag, then decays
        /// the flash. With lightningDuration 2 and deltaTime 0.1, intensity drops by 0.2 per call,
        /// so a full flash fades in five calls.
        /// </summary>
        void UpdateLightningStrike()
        {
            //create directional light if set to true and doesn't exist
            if (!lightningDirLight && directionalLightningStrike)
            {
                CreateLightingLight();
            }

            //or destroy the damn thing
            if (lightningDirLight && !directionalLightningStrike)
            {
                // DestroyImmediate is used so that removal also works in edit mode.
                DestroyImmediate(lightningDirLight.gameObject);
            }


            //this variable will be the indication of 'flash' for the effects, and sun intensity etc
            if (lightningIntensity > 0)
            {
                lightningIntensity -= Time.deltaTime * settings.lightningDuration;
            }

            lightningIntensity = Mathf.Clamp01(lightningIntensity);

            // The random 80–100% factor makes the light flicker on each call while the flash
            // decays.
            lightningBrightness = lightningIntensity * Random.Range(0.8f, 1f);


            if (lightningDirLight)
            {
                lightningDirLight.enabled = lightningIntensity > 0;
                // The directional light is driven at a third of the flash brightness.
                lightningDirLight.intensity = lightningBrightness * .33f;
                lightningDirLight.color = settings.lightningColor;
            }
        }

        /// <summary>
        /// Runs on inspector edits, so changes to settings recompute the weather outputs and
        /// rebuild the cloud LUT.
        /// </summary>
        void OnValidate()
        {
            UpdateWeather();
            UpdateCloudLUT();
        }


        void UpdateCloudLUT()
        {
            if (settings == null)
                return;

            // A new LUT texture is created on each call, built from three settings curves with
            // null for the last two arguments.
            cloudCurveLUT = CurveLUT.Create(settings.cloudClipping, settings.cloudBrightness, settings.cloudDensity, null, null);
        }


        IEnumerator RandomLightningStrike()
        {
            // Each strike picks a new position, fires the particles and the FMOD rumble, and sets
            // the flash to full.
            lightningPosition = GetLightingStrikePosition();


            if (lightningDirLight)
            {
                //we never set a position on the dirlight, which was actually the main cause for making the lightning
                //interact with the terrain weirdly.
                lightningDirLight.transform.LookAt(followTarget);
            }

            lightingFX.transform.position = lightningPosition;

            lightingFX.Play();

            RuntimeManager.PlayOneShotAttached(AUDIO_LIGHTNING_RUMBLE, lightingFX.gameObject);


            lightningIntensity = 1f;

            // The strike position is divided by the world radius, so shaders receive it in
            // world-radius units.
            Shader.SetGlobalVector("_LocalLightingPosition", lightningPosition / EnvironmentController.Instance.worldRadius);

            // After a random delay the coroutine restarts itself only if the storm is still on,
            // which keeps strikes going without an Update loop.
            yield return new WaitForSeconds(Random.Range(settings.lightningStrikeMinMaxDelay.x,
                settings.lightningStrikeMinMaxDelay.y));

            if (isThunderstorm)
                lightningRoutine = StartCoroutine(RandomLightningStrike());
        }

        void CreateLightingLight()
        {
            // The light is parented to the controller so it moves with it.
            var go = new GameObject("LightningLight");
            go.transform.parent = transform;

            lightningDirLight = go.AddComponent<Light>();
            lightningDirLight.type = LightType.Directional;
            lightningDirLight.intensity = 0;
            lightningDirLight.shadows = LightShadows.Hard;
            lightningDirLight.shadowResolution = UnityEngine.Rendering.LightShadowResolution.Low;
            // Lightning shadows use hard edges at a fixed 512 custom resolution.
            lightningDirLight.shadowCustomResolution = 512;
        }


        Vector3 GetLightingStrikePosition()
        {
            // A point inside the unit circle is scaled by 80–100% of the world radius. For
            // example, (0.5, 0) × 0.9R gives 0.45R, so strikes can land anywhere within the
            // radius.
            var pos = Random.insideUnitCircle * Random.Range(EnvironmentController.Instance.worldRadius * .8f,
                EnvironmentController.Instance.worldRadius);

            // The 2D point is mapped onto the XZ plane at the configured strike height.
            return new(pos.x, settings.lightningStrikeHeight, pos.y);
        }

        #endregion


        #region  Events

        /// <summary>
        /// Takes the main camera as the follow target when a CameraManager exists, builds the LUT
        /// only if none is assigned, and refreshes the keyframe lookup before the sequencer starts.
        /// </summary>
        void OnEnable()
        {
            if (CameraManager.HasInstance)
            {
                followTarget = CameraManager.Instance.MainCamera.transform;
            }

            if (!cloudCurveLUT)
                UpdateCloudLUT();

            if (settings)
                settings.RefreshKeyframeLookup();

            Instance = this;

            if (sequencerSettings && enableSequencer)
            {
                SetSequencerState(true);
            }


            if (rainDropsFX != null)
            {
                var p = rainDropsFX.collision;
                // Rain collision layers come from the global Atmos settings rather than from the
                // particle asset.
                p.collidesWith = AtmosSettings.Current.rainCollisionMask;
            }
        }


        /// <summary>
        /// A false state only stops the latest sequencer coroutine that was stored.
        /// </summary>
        public void SetSequencerState(bool state)
        {
            if (state)
                sequencerRoutine = StartCoroutine(SequenceWeather());
            else if (sequencerRoutine != null)
                StopCoroutine(sequencerRoutine);
        }

        /// <summary>
        /// Walks the weather types back and forth, so with three types the order is 0, 1, 2, 1, 0,
        /// 1 and so on.
        /// </summary>
        IEnumerator SequenceWeather()
        {
            sequencerWeatherDuration = Random.Range(sequencerSettings.minTransitionTime, sequencerSettings.maxTransitionTime);

            string weather = settings.weatherTypes[seqWeatherType];
            // The random duration is passed as the speed, meaning seconds per whole timeline unit.
            // If a transition is already running, this call only logs a warning.
            TransitionToWeather(weather, sequencerWeatherDuration);
            float sequencerStayTime = Random.Range(sequencerSettings.minStayTime, sequencerSettings.maxStayTime);

            // The stay time starts together with the transition, so it includes the transition's
            // duration.
            yield return new WaitForSeconds(sequencerStayTime);

            if (seqWeatherType == settings.weatherTypes.Length - 1)
                sequencerForwardDirection = false;

            if (seqWeatherType == 0)
                sequencerForwardDirection = true;

            if (sequencerForwardDirection)
                seqWeatherType += 1;
            else
                seqWeatherType -= 1;

            // Each pass replaces sequencerRoutine, keeping SetSequencerState(false) pointed at the
            // pending pass.
            sequencerRoutine = StartCoroutine(SequenceWeather());
        }


        void OnDisable()
        {
            // Clears the singleton and stops every coroutine chain this component started, so none
            // of them survives disabling.
            Instance = null;
            if (lightningRoutine != null)
                StopCoroutine(lightningRoutine);
            lightningRoutineRunning = false;

            SetSequencerState(false);

            if (timelineOverTimeRoutine != null)
                StopCoroutine(timelineOverTimeRoutine);
        }


        /// <summary>
        /// id indexes settings.weatherTypes directly, so it must lie within that array.
        /// </summary>
        public void TransitionToWeather(int id, float speed = 60f)
        {
            TransitionToWeather(settings.weatherTypes[id], speed);
        }

        public void TransitionToWeather(string name, float speed = 60f)
        {
            // The weather name is resolved to its keyframe position on the timeline.
            float dest = settings.GetKeyframeTime(name);
            JumpToTimeline(dest, speed);
        }

        public void JumpToTimeline(float target, float speed)
        {
            // Requests made during a running transition are dropped, not queued.
            if (transitioning)
            {
                Debug.LogWarning("[WeatherController] Already transitioning to a specific timeline point (" +
                                 targetTimeline + ")");
                return;
            }

            //stop previous routine if any
            if (timelineOverTimeRoutine != null)
            {
                // Clears a routine reference left behind, for example after OnDisable stopped the
                // coroutine.
                StopCoroutine(timelineOverTimeRoutine);
                transitioning = false;
            }

            if (!float.IsNaN(target))
            {
                targetTimeline = target;
                // Duration scales with distance: going from 0.25 to 0.5 at speed 60 takes 0.25 ×
                // 60 = 15 seconds.
                var seconds = Mathf.Abs((timeline - targetTimeline) * speed);
                var from = float.IsNaN(timeline) ? 0 : timeline;
                timelineOverTimeRoutine = StartCoroutine(SetTimelineOverTime(from, targetTimeline, seconds));
            }
            else
            {
                Debug.LogError("Attempting to transition to NaN value", gameObject);
            }
        }


        /// <summary>
        /// Transitions the timeline value in a specified amount of time
        /// </summary>
        IEnumerator SetTimelineOverTime(float from, float to, float seconds)
        {
            float timer = 0.0f;
            // A duration of zero is treated as one second, which avoids dividing by zero.
            var rate = 1.0f / (seconds != 0 ? seconds : 1.0f);

            while (timer < 1.0f)
            {
                transitioning = true;
                timer += Time.deltaTime * rate;

                // Lerp clamps its parameter, so overshooting the timer on the final frame still
                // lands exactly on the target.
                timeline = Mathf.Lerp(from, to, timer);
                yield return null;
            }

            transitioning = false;
            timelineOverTimeRoutine = null;
        }

        /// <summary>
        /// Becomes true on the coroutine's first step, which StartCoroutine runs immediately, and
        /// false when the lerp finishes.
        /// </summary>
        public bool transitioning
        {
            get;
            private set;
        }

        //store target timeline
        private Coroutine timelineOverTimeRoutine;
        /// <summary>
        /// Kept only for the warning message shown when a jump request is refused.
        /// </summary>
        private float targetTimeline;

        //For some reason calculating the rainCurve happened every frame if used in the rain/snow calculations?
        //Storing snow here seems to fix it.
        float snowAccumulationSign;
        float snowAccumulationRate;

        bool snowCondition;
        /// <summary>
        /// Shader property IDs are looked up once per instance instead of once per frame.
        /// </summary>
        readonly int _LightningBrightness = Shader.PropertyToID("_LightningBrightness");
        readonly int _SnowAmount = Shader.PropertyToID("_SnowAmount");
        private const string SnowOnKeyword = "_SNOW_ON";

        /// <summary>
        /// FMOD event path played as a one-shot attached to the lightning object.
        /// </summary>
        private const string AUDIO_LIGHTNING_RUMBLE = "event:/ambience/lightning_rumble";
        #endregion
    }
}
