/*
 * Turns a day's lighting profiles, and the weather profiles when a weather controller exists, into
 * one master environment profile. For a time t it picks as source the profile whose blendEnd is
 * the latest at or before t and as destination the one whose blendEnd is the nearest after t. It
 * then lerps each field by the destination's curve evaluated at t. The weather result scales and
 * desaturates the lighting values copied into master, and non-directional lightning pulls the main
 * light toward the lightning colour. All state is static, so the chosen profiles and blended
 * assets carry over between calls.
 */
using UnityEngine;

namespace Atmos
{
    public class ProfileBlender
    {
        /// <summary>
        /// Factors from the latest blend: the linear ones give t's position between source start
        /// and destination end, and the curved ones are what every lerp uses.
        /// </summary>
        public static float linearLightingBlendFactor = 0.0f;
        public static float curvedLightingBlendFactor = 0.0f;
        public static float linearWeatherBlendFactor = 0.0f;
        public static float curvedWeatherBlendFactor = 0.0f;

        /// <summary>
        /// When set, BlendLighting returns this profile unchanged and skips all blending, including
        /// the reflection cubemap.
        /// </summary>
        public static LightingProfile previewLightingProfile;
        /// <summary>
        /// Chosen by the searches below and kept between calls; the lighting search compares the
        /// previous pair before choosing.
        /// </summary>
        public static LightingProfile sourceLighting;
        public static LightingProfile destLighting;
        public static WeatherProfile sourceWeather;
        public static WeatherProfile destWeather;
        public static LightingProfile blendedLighting;
        public static WeatherProfile blendedWeather;
        static float weatherTimeline;
        static float lightningBrightness;

        /// <summary>
        /// Filled in place on each update, so callers holding this reference see the new values.
        /// </summary>
        public static EnvironmentProfile master;
        static float prevPos = 0f, nextPos = 1f;
        /// <summary>
        /// Set by each search to its array length minus one, so after an update it reflects
        /// whichever search ran last.
        /// </summary>
        public static int maxProfileIndex = 0;

        /// <summary>
        /// Creates the weather endpoints and master only when they are missing, so repeat calls
        /// keep existing instances; the lighting endpoints come from the day's profiles instead.
        /// </summary>
        public static void Init()
        {
            if(sourceWeather == null)
            {
                sourceWeather = ScriptableObject.CreateInstance<WeatherProfile>();
            }

            if (destWeather == null)
            {
                destWeather = ScriptableObject.CreateInstance<WeatherProfile>();
            }

            if(master == null)
            {
                master = new EnvironmentProfile();
            }
        }

        /// <summary>
        /// Per-update entry point; master must already exist because its fields are written
        /// directly.
        /// </summary>
        public static void UpdateMasterProfile(DayProfile day, float t)
        {
            master = GetMasterProfile(ref master, day, t);
        }

        /// <summary>
        /// Lighting is copied into master first so the weather pass below scales the blended
        /// lighting; weather applied first would be overwritten by the copy. The weather blend uses
        /// the controller's own timeline, not t. Returns the same master it was given.
        /// </summary>
        public static EnvironmentProfile GetMasterProfile(ref EnvironmentProfile master, DayProfile day, float t)
        {

            GetSourceDestLighting(day.lightingProfiles, t);
            blendedLighting = BlendLighting(sourceLighting, destLighting, t);
            CopyLightingToMaster(master, blendedLighting);

            if (WeatherController.Instance)
            {
                weatherTimeline = WeatherController.Instance.timeline;
                GetSourceDestWeather(WeatherController.Instance.settings.profiles, weatherTimeline);
                blendedWeather = BlendWeather(sourceWeather, destWeather, weatherTimeline);

                // One multiplier dims both lights; for example, 0.5 turns a sun intensity of 1.2
                // into 0.6.
                master.sunIntensity *= blendedWeather.directLightMultiplier;
                master.moonIntensityMultiplier *= blendedWeather.directLightMultiplier;

                // Both sky colours share the sky pair, while ambient has its own brightness and
                // desaturation.
                ApplySaturationBrightness(ref master.skyTopColor, blendedWeather.skyBrightness, blendedWeather.skyDesaturation);
                ApplySaturationBrightness(ref master.skyBottomColor, blendedWeather.skyBrightness, blendedWeather.skyDesaturation);
                ApplySaturationBrightness(ref master.ambientColor, blendedWeather.ambientBrightness, blendedWeather.ambientDesaturation);
                master.fogDensity *= blendedWeather.fogDensityMultiplier;
                // Unlike the fields above, coverage and wind come from weather alone and are
                // replaced, not scaled.
                master.cloudCoverage = blendedWeather.cloudCoverage;
                master.windStrengthMultiplier = blendedWeather.windStrengthMultiplier;

                // Non-directional lightning flashes whichever light is main: brightness 0 leaves
                // it as it is, 1 gives lightningColor at intensity 1, and a sun intensity of 0.4
                // at brightness 0.5 becomes 0.7.
                if (!WeatherController.Instance.directionalLightningStrike)
                {
                    if (DirectionalLightController.MainLight == DirectionalLightController.Sun.Light)
                    {
                        master.sunLightColor = Color.Lerp(master.sunLightColor, WeatherController.Instance.settings.lightningColor, WeatherController.Instance.lightningBrightness);
                        master.sunIntensity = Mathf.Lerp(master.sunIntensity, 1f, WeatherController.Instance.lightningBrightness);
                    }
                    else
                    {
                        master.moonLightColor = Color.Lerp(master.moonLightColor, WeatherController.Instance.settings.lightningColor, WeatherController.Instance.lightningBrightness);
                        master.moonIntensity = Mathf.Lerp(master.moonIntensity, 1f, WeatherController.Instance.lightningBrightness);
                    }
                }
            }

            return master;

        }

        static float m_Hue, m_Brightness, m_Saturation;
        /// <summary>
        /// Scales saturation by (1 - desaturation) and value by brightness and keeps the hue; for
        /// example, S 0.8 and V 1 with desaturation 0.25 and brightness 0.8 give S 0.6 and V 0.8.
        /// </summary>
        static void ApplySaturationBrightness(ref Color input, float brightness, float desaturation)
        {
            Color.RGBToHSV(input, out m_Hue, out m_Saturation, out m_Brightness);
            m_Saturation *= (1f - desaturation);
            m_Brightness *= brightness;
            input = Color.HSVToRGB(m_Hue, m_Saturation, m_Brightness);
        }

        /// <summary>
        /// Copies field by field into the existing master; a LightingProfile field not listed here
        /// never reaches master, and weather-only fields such as cloud coverage are left untouched.
        /// </summary>
        static void CopyLightingToMaster(EnvironmentProfile master, LightingProfile lighting)
        {
            master.sunIntensity = lighting.sunIntensity;
            master.sunLightColor = lighting.sunLightColor;
            master.sunDiskColor = lighting.sunDiskColor;
            master.moonIntensity = lighting.moonIntensity;
            master.moonIntensityMultiplier = lighting.moonIntensityMultiplier;
            master.moonLightColor = lighting.moonLightColor;

            master.skyTopColor = lighting.skyTopColor;
            master.skyBottomColor = lighting.skyBottomColor;

            master.skyScatteringColor = lighting.skyScatteringColor;
            master.scatteringFalloff = lighting.scatteringFalloff;
            master.ambientColor = lighting.ambientColor;
            master.cloudAmbient = lighting.cloudAmbient;

            master.starsBrightness = lighting.starsBrightness;

            master.fogDensity = lighting.fogDensity;
            master.fogHeight = lighting.fogHeight;
            master.fogHeightDensity = lighting.fogHeightDensity;

            master.sunshaftFalloff = lighting.sunshaftFalloff;
            master.sunshaftLength = lighting.sunshaftLength;

            master.blendedLUT = lighting.blendedLUT;
        }

        /// <summary>
        /// A null array leaves the previous pair, and an empty one only updates maxProfileIndex.
        /// Source starts at the first profile and takes each one whose blendEnd lies between
        /// prevPos and t, so the latest end at or before t wins, with later entries winning ties.
        /// Destination takes the smallest blendEnd above t and keeps its previous value if none is
        /// above t. For example, ends 0.2, 0.5 and 0.8 at t 0.6 give source 0.5 and destination
        /// 0.8.
        /// </summary>
        static void GetSourceDestWeather(WeatherProfile[] profiles, float t)
        {
            if (profiles == null) return;
            maxProfileIndex = profiles.Length - 1;

            if (profiles.Length == 0) return;

            if (sourceWeather == destWeather)
            {
                sourceWeather = profiles[maxProfileIndex];
            }

            prevPos = 0f;
            nextPos = 1f;
            sourceWeather = profiles[0];

            foreach (WeatherProfile p in profiles)
            {
                if (p.blendEnd >= prevPos && p.blendEnd <= t)
                {
                    prevPos = p.blendEnd;
                    sourceWeather = p;
                }
                if (p.blendEnd > prevPos && p.blendEnd <= nextPos && p.blendEnd > t)
                {
                    nextPos = p.blendEnd;
                    destWeather = p;
                }
            }
        }

        /// <summary>
        /// Uses the same search as weather, but source is not reset first. When no blendEnd is at
        /// or before t, source keeps its previous value, or becomes the last profile when source
        /// and destination were equal, as on the first call when both are null. On a first call
        /// with ends 0.25 and 0.75 at t 0.1, it blends from 0.75 to 0.25. Any endpoint still null
        /// afterwards falls back to the first profile.
        /// </summary>
        static void GetSourceDestLighting(LightingProfile[] profiles, float t)
        {
            if (profiles == null) return;
            maxProfileIndex = profiles.Length - 1;

            if (profiles.Length == 0) return;

            if (sourceLighting == destLighting)
            {
                sourceLighting = profiles[maxProfileIndex];
            }

            prevPos = 0f;
            nextPos = 1f;

            foreach (LightingProfile p in profiles)
            {
                if (p.blendEnd >= prevPos && p.blendEnd <= t)
                {
                    prevPos = p.blendEnd;
                    sourceLighting = p;
                }
                if (p.blendEnd > prevPos && p.blendEnd <= nextPos && p.blendEnd > t)
                {
                    nextPos = p.blendEnd;
                    destLighting = p;
                }
            }

            if (sourceLighting == null)
            {
                sourceLighting = profiles[0];
            }

            if (destLighting == null)
            {
                destLighting = profiles[0];
            }
        }

        /// <summary>
        /// Creates the blended asset once and refills it on each call; every field uses the
        /// destination curve evaluated at the absolute time t.
        /// </summary>
        static LightingProfile BlendLighting(LightingProfile src, LightingProfile dst, float t)
        {
            if (blendedLighting == null)
            {
                blendedLighting = ScriptableObject.CreateInstance<LightingProfile>();
                blendedLighting.name = "Blended Lighting";
            }

            if (previewLightingProfile != null)
            {
                return previewLightingProfile;
            }

            // The linear factor is only stored for readers of the public field; the lerps below
            // use the curved one.
            linearLightingBlendFactor = RelativeDistance(src.blendStart, dst.blendEnd, t);
            curvedLightingBlendFactor = dst.curve.Evaluate(t);
            blendedLighting.sunIntensity = Mathf.Lerp(src.sunIntensity, dst.sunIntensity, curvedLightingBlendFactor);
            blendedLighting.sunLightColor = Color.Lerp(src.sunLightColor, dst.sunLightColor, curvedLightingBlendFactor);
            blendedLighting.sunDiskColor = Color.Lerp(src.sunDiskColor, dst.sunDiskColor, curvedLightingBlendFactor);

            blendedLighting.moonIntensity = Mathf.Lerp(src.moonIntensity, dst.moonIntensity, curvedLightingBlendFactor);
            blendedLighting.moonIntensityMultiplier = Mathf.Lerp(src.moonIntensityMultiplier, dst.moonIntensityMultiplier, curvedLightingBlendFactor);
            blendedLighting.moonLightColor = Color.Lerp(src.moonLightColor, dst.moonLightColor, curvedLightingBlendFactor);

            blendedLighting.ambientColor = Color.Lerp(src.ambientColor, dst.ambientColor, curvedLightingBlendFactor);
            blendedLighting.cloudAmbient = Color.Lerp(src.cloudAmbient, dst.cloudAmbient, curvedLightingBlendFactor);

            blendedLighting.skyScatteringColor = Color.Lerp(src.skyScatteringColor, dst.skyScatteringColor, curvedLightingBlendFactor);
            blendedLighting.scatteringFalloff = Mathf.Lerp(src.scatteringFalloff, dst.scatteringFalloff, curvedLightingBlendFactor);

            blendedLighting.skyTopColor = Color.Lerp(src.skyTopColor, dst.skyTopColor, curvedLightingBlendFactor);
            blendedLighting.skyBottomColor = Color.Lerp(src.skyBottomColor, dst.skyBottomColor, curvedLightingBlendFactor);

            blendedLighting.starsBrightness = Mathf.Lerp(src.starsBrightness, dst.starsBrightness, curvedLightingBlendFactor);

            blendedLighting.fogDensity = Mathf.Lerp(src.fogDensity, dst.fogDensity, curvedLightingBlendFactor);
            blendedLighting.fogHeight = Mathf.Lerp(src.fogHeight, dst.fogHeight, curvedLightingBlendFactor);
            blendedLighting.fogHeightDensity = Mathf.Lerp(src.fogHeightDensity, dst.fogHeightDensity, curvedLightingBlendFactor);

            blendedLighting.sunshaftFalloff = Mathf.Lerp(src.sunshaftFalloff, dst.sunshaftFalloff, curvedLightingBlendFactor);
            blendedLighting.sunshaftLength = Mathf.Lerp(src.sunshaftLength, dst.sunshaftLength, curvedLightingBlendFactor);

            // LUT textures are blended by TextureLerp into blendedLUT, which master later
            // receives.
            blendedLighting.blendedLUT = TextureLerp.Lerp(src.LUT, dst.LUT, curvedLightingBlendFactor);

            // The reflection cubemap is blended only when realtime reflections are off and a
            // reflections controller exists, and it is written into that controller's
            // blendedCubemap.
            if(!EnvironmentController.Instance.realtimeReflections && ReflectionsController.Instance)
            {
                ReflectionProbe.BlendCubemap(src.reflectionCubemap, dst.reflectionCubemap, curvedLightingBlendFactor, ReflectionsController.Instance.blendedCubemap);
            }

            return blendedLighting;
        }

        /// <summary>
        /// Follows the same pattern as BlendLighting but has no preview override; every caller
        /// shares the one blendedWeather instance.
        /// </summary>
        public static WeatherProfile BlendWeather(WeatherProfile src, WeatherProfile dest, float t)
        {
            if (blendedWeather == null)
            {
                blendedWeather = ScriptableObject.CreateInstance<WeatherProfile>();
                blendedWeather.name = "Blended Weather";
            }

            linearWeatherBlendFactor = RelativeDistance(src.blendStart, dest.blendEnd, t);
            curvedWeatherBlendFactor = dest.curve.Evaluate(t);
            blendedWeather.directLightMultiplier = Mathf.Lerp(src.directLightMultiplier, dest.directLightMultiplier, curvedWeatherBlendFactor);
            blendedWeather.skyBrightness = Mathf.Lerp(src.skyBrightness, dest.skyBrightness, curvedWeatherBlendFactor);
            blendedWeather.skyDesaturation = Mathf.Lerp(src.skyDesaturation, dest.skyDesaturation, curvedWeatherBlendFactor);
            blendedWeather.ambientBrightness = Mathf.Lerp(src.ambientBrightness, dest.ambientBrightness, curvedWeatherBlendFactor);
            blendedWeather.ambientDesaturation = Mathf.Lerp(src.ambientDesaturation, dest.ambientDesaturation, curvedWeatherBlendFactor);
            blendedWeather.fogDensityMultiplier = Mathf.Lerp(src.fogDensityMultiplier, dest.fogDensityMultiplier, curvedWeatherBlendFactor);
            blendedWeather.cloudCoverage = Mathf.Lerp(src.cloudCoverage, dest.cloudCoverage, curvedWeatherBlendFactor);
            blendedWeather.windStrengthMultiplier = Mathf.Lerp(src.windStrengthMultiplier, dest.windStrengthMultiplier, curvedWeatherBlendFactor);

            return blendedWeather;
        }


        /// <summary>
        /// Gives the 0 to 1 position of s from start to end on a timeline that wraps at 1. When s
        /// is past both, end is shifted up by 1; when s is before both, start is shifted down by 1.
        /// For example, start 0.9 and end 0.1 give 0.25 at s 0.95 and 0.75 at s 0.05.
        /// </summary>
        static float RelativeDistance(float start, float end, float s)
        {
            if (end < s && start < s)
            {
                return Mathf.InverseLerp(start, end + 1, s);
            }
            else if (start > s && end > s)
            {
                return Mathf.InverseLerp(start - 1, end, s);
            }
            else
            {
                return Mathf.InverseLerp(start, end, s);
            }
        }
        
    }
}
