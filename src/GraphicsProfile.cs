/*
 * Stores user-facing graphics settings as a ScriptableObject: inspector defaults on assets, plus a
 * runtime instance rebuilt from stored preferences. Its quality enums double as indices into
 * GraphicsManager's preset list, which the quality components read through CurrentProfile.
 * SaveSettings and LoadSettings must stay matched key for key, because each enum is stored as its
 * integer and cast back on load without a range check.
 */
using System;
using Lanmevia;
using PlayerPrefsWrapping;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;

[CreateAssetMenu(menuName="Profiles/Graphics")]
public class GraphicsProfile : ScriptableObject
{
    //default settings
    [Header("Post Processing")]
    [Range(2000, 7000)]
    public int farclipDistance = 4000;
    public bool enableBloom = true;
    public QualityOff3Steps aliasingMethod = QualityOff3Steps.Medium;
    
    //lighting settings
    [Header("Lighting")]
    public bool enableSunshafts = true;

    //shadow settings
    [Header("Shadows")]
    [Range(25f, 500f)]
    public float shadowDistance = 300f;
    [Tooltip("The resolution of the shadow map")]
    public ShadowResolution shadowQuality = ShadowResolution.Medium;

    [Tooltip("Adds shadows to small objects such as grass and plants")]
    public bool enableContactShadows = true;

    public bool enableAmbientOcclusion = false;
    [Tooltip("Increases texture quality at glazing angles")]
    public bool textureFiltering = false;

    public bool highQualitySunshafts = false;

    public Quality4Steps lightQuality;
    public ReflectionMode reflectionMode;
    public Quality4Steps contactShadowQuality;

    [Header("Terrain")]
    public Quality4Steps terrainQuality;
    
    [Header("Vegetation")]
    public Quality4Steps vegetationQuality;
    
    [Space]
    public ShaderQuality shaderQuality;
    public Quality4Steps effectsQuality;
    public QualityLevels.Quality dinerCrowdQuality;

    [Tooltip("Enables foot imprints for snow")]
    public bool enableShowImprints;
    [Tooltip("Enables particles when making foot imprints for snow")]
    public bool allowFootstepEmission;
    [Tooltip("Enables tire tracks for snow")]
    public bool allowTrackEmission;

    /// <summary>
    /// Drives the antialiasing switch in CameraQuality: Off gives none, Low FXAA, Medium SMAA and
    /// High TAA.
    /// </summary>
    public enum QualityOff3Steps
    {
        Off     = 0,
        Low     = 1,
        Medium  = 2,
        High    = 3
    }

    /// <summary>
    /// Low to Ultra map to preset indices 0 to 3.
    /// </summary>
    public enum Quality4Steps
    {
        Low     = 0,
        Medium  = 1,
        High    = 2,
        Ultra   = 3
    }

    public enum Quality3Steps
    {
        Low     = 0,
        Medium  = 1,
        High    = 2
    }

    /// <summary>
    /// These have no explicit values, so Sky is 0 and None is 3.
    /// </summary>
    public enum ReflectionMode
    {
        Sky,
        SkyTrees,
        SkyTreesTerrain,
        None
    }

    /// <summary>
    /// Enums are stored as their integers, so reordering values changes what saved preferences
    /// mean.
    /// </summary>
    public enum ShaderQuality
    {
        Performance = 0,
        Balanced = 1,
        Appearance = 2
    }


    /// <summary>
    /// Every key written here must match the one read in LoadSettings. farclipDistance,
    /// highQualitySunshafts, reflectionMode, dinerCrowdQuality and the snow flags are not stored.
    /// </summary>
    public void SaveSettings(){
        PlayerPrefsWrapper.SetInt("GRAPHICS_ENABLE_BLOOM", enableBloom ? 1 : 0);
        PlayerPrefsWrapper.SetInt("GRAPHICS_ENABLE_AO", enableAmbientOcclusion ? 1 : 0);
        
        // An enum is written as its integer value; for example, Medium antialiasing is stored as
        // 2.
        PlayerPrefsWrapper.SetInt("GRAPHICS_AA_METHOD", (int)aliasingMethod);
        PlayerPrefsWrapper.SetInt("GRAPHICS_ANSIO", textureFiltering ? 1 : 0);

        PlayerPrefsWrapper.SetInt("GRAPHICS_ENABLE_SUNSHAFTS", enableSunshafts ? 1 : 0);

        PlayerPrefsWrapper.SetFloat("GRAPHICS_SHADOW_DISTANCE", shadowDistance);
        // ShadowResolution is Unity's own enum and is stored the same way as the project enums.
        PlayerPrefsWrapper.SetInt("GRAPHICS_SHADOW_QUALITY", (int)shadowQuality);
        PlayerPrefsWrapper.SetInt("GRAPHICS_ENABLE_CONTACT_SHADOWS", enableContactShadows ? 1 : 0);
        PlayerPrefsWrapper.SetInt("GRAPHICS_CONTACT_SHADOW_QUALITY", (int)contactShadowQuality);
        
        PlayerPrefsWrapper.SetInt("GRAPHICS_TERRAIN_QUALITY", (int)terrainQuality);
        PlayerPrefsWrapper.SetInt("GRAPHICS_VEGETATION_QUALITY", (int)vegetationQuality);
        PlayerPrefsWrapper.SetInt("GRAPHICS_LIGHT_QUALITY", (int)lightQuality);

        PlayerPrefsWrapper.SetInt("GRAPHICS_EFFECTS_QUALITY", (int)effectsQuality);
        PlayerPrefsWrapper.SetInt("GRAPHICS_SHADER_QUALITY", (int)shaderQuality);

    }



    public void LoadSettings(){
        // Every fallback is 0, so when nothing has been saved yet, flags read false, enums take
        // their zero member and shadowDistance becomes 0, whatever the field defaults above say.
        enableBloom = PlayerPrefsWrapper.GetInt("GRAPHICS_ENABLE_BLOOM", 0) == 1;
        enableAmbientOcclusion = PlayerPrefsWrapper.GetInt("GRAPHICS_ENABLE_AO", 0) == 1;
        
        // The cast accepts any stored integer, and a value with no named member passes through
        // unchanged.
        aliasingMethod = (QualityOff3Steps)PlayerPrefsWrapper.GetInt("GRAPHICS_AA_METHOD", 0);
        textureFiltering = PlayerPrefsWrapper.GetInt("GRAPHICS_ANSIO", 0) == 1;

        enableSunshafts = PlayerPrefsWrapper.GetInt("GRAPHICS_ENABLE_SUNSHAFTS", 0) == 1;

        shadowDistance = PlayerPrefsWrapper.GetFloat("GRAPHICS_SHADOW_DISTANCE", 0);
        shadowQuality = (ShadowResolution)PlayerPrefsWrapper.GetInt("GRAPHICS_SHADOW_QUALITY", 0);
        enableContactShadows = PlayerPrefsWrapper.GetInt("GRAPHICS_ENABLE_CONTACT_SHADOWS", 0) == 1;
        contactShadowQuality = (Quality4Steps)PlayerPrefsWrapper.GetInt("GRAPHICS_CONTACT_SHADOW_QUALITY", 0);
        
        terrainQuality = (Quality4Steps)PlayerPrefsWrapper.GetInt("GRAPHICS_TERRAIN_QUALITY", 0);
        vegetationQuality = (Quality4Steps)PlayerPrefsWrapper.GetInt("GRAPHICS_VEGETATION_QUALITY", 0);
        lightQuality = (Quality4Steps)PlayerPrefsWrapper.GetInt("GRAPHICS_LIGHT_QUALITY", 0);

        effectsQuality = (Quality4Steps)PlayerPrefsWrapper.GetInt("GRAPHICS_EFFECTS_QUALITY", 0);
        shaderQuality = (ShaderQuality)PlayerPrefsWrapper.GetInt("GRAPHICS_SHADER_QUALITY", 0);
    }

    /// <summary>
    /// Builds an in-memory profile instead of loading an asset, so fields that are not stored keep
    /// their initializer values.
    /// </summary>
    public static GraphicsProfile ProfileFromSettings(){

        GraphicsProfile profile;

        profile = ScriptableObject.CreateInstance<GraphicsProfile>();

        profile.name = "CustomFromSettings";

        profile.LoadSettings();
        
        // dinerCrowdQuality is not stored, so every profile built this way has it fixed at Ultra.
        profile.dinerCrowdQuality = QualityLevels.Quality.Ultra;
        
        return profile;
    }
}
