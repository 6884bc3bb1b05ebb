/*
 * Holds the tuning values for one quality tier. GraphicsManager keeps a list of these, and each
 * quality component picks one by casting a profile enum to an index, so the list order must follow
 * Low, Medium, High, Ultra.
 */
using System;
using UnityEngine;

[CreateAssetMenu(menuName="Profiles/Graphics Preset")]
public class GraphicsPreset : ScriptableObject
{
    [Header("Lighting")]
    [Tooltip("Lights with an importance level higher than this cannot be enabled")]
    public Atmos.ControllableLight.LightImportance maxLightImportance;
    public bool billboardShadows;
    public bool enablePointLightShadows = false;
    public bool enableSpotLightShadows = false;

    [Header("Effects")]
    [Tooltip("When enabled, a separate Directional Light is used for lightning strikes")]
    public bool directionalLightningStrike = false;
    public bool enableRainCollision;
    
    [Header("Vegetation")]
    [Range(0.5f, 1.5f)]
    public float vegetationLodBias = 1f;
    /// <summary>
    /// Range attributes only limit the inspector sliders; values set from code are not clamped.
    /// </summary>
    [Range(50, 600)]
    public float foliageDistance = 200f;
    [Range(50, 500)]
    public int treeMeshDistance = 400;
    [Range(0, 7000)]
    public int treeBillboardDistance = 3000;
    public float CrossFadeDistance = 10f;

    [Header("Terrain")]
    [Range(1, 20)]
    public int polycount = 10;

    [Header("Shadows")]
    [Tooltip("Number of samplers between each step. The higher values produces less gaps between shadows. Keep this value as low as you can!")]
    [Range(8, 32)]
    public int shadowSamples = 32;
    [Range(0f, 1f)]
    [Tooltip("Scale shadow distance based on the start/end sun angle configured in the GraphicsManager")]
    public float shadowDistMultiplier = 1f;
    /// <summary>
    /// AtmosQuality reads this through the light-quality tier, separately from the profile field of
    /// the same name.
    /// </summary>
    public bool highQualitySunshafts = true;

    [Range(0.0f, 1.2f)]
    public float rainParticlesMultiplier = 1f;
}
