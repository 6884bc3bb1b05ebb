/*
 * Shader controller for the Lake/Vegetation/Grass shader. CreateDefaultSettings reads initial
 * colors and floats from the given materials and registers them under keys grouped by the Color
 * and Translucency labels. UpdateMaterial copies each keyed value back to its shader property.
 * Billboards are not matched and wind is not handled.
 */
using AwesomeTechnologies.Common;
using UnityEngine;
using AwesomeTechnologies.Shaders;
using AwesomeTechnologies.VegetationSystem;

public class LakeGrassShaderController : IShaderController
{
    public bool MatchShader(string shaderName)
    {
        if (string.IsNullOrEmpty(shaderName)) return false;
        if (shaderName != "Lake/Vegetation/Grass") return false;
        return true;
    }
    public bool MatchBillboardShader(Material[] materials)
    {
        return false;
    }

    public ShaderControllerSettings Settings { get; set; }

    public void CreateDefaultSettings(Material[] materials)
    {
        Settings = new ShaderControllerSettings();
        Settings.Heading = "Lake Grass";
        Settings.Description = "Description text";
        // Percentage LOD fade is off here while crossfade stays on, unlike the foliage controller.
        Settings.LODFadePercentage = false;
        Settings.LODFadeCrossfade = true;
        Settings.SampleWind = true;
        Settings.SupportsInstantIndirect = true;

        Settings.AddLabelProperty("Color");
        Settings.AddColorProperty("ColorTop", "Top", "", ShaderControllerSettings.GetColorFromMaterials(materials, "_ColorTop"));
        // Declared with a range of 0 to 1; Pigment Influence and Amount use the same range.
        Settings.AddFloatProperty("AmbientOcclusion", "Ambient Occlusion", "", ShaderControllerSettings.GetFloatFromMaterials(materials, "_AmbientOcclusion"), 0F, 1F);
        Settings.AddColorProperty("HueVariation", "Hue Variation", "", ShaderControllerSettings.GetColorFromMaterials(materials, "_HueVariation"));
        // Key PigmentInfluence maps to the shader property _PigmentMapInfluence, and
        // UpdateMaterial uses the same pair.
        Settings.AddFloatProperty("PigmentInfluence", "Pigment Influence", "", ShaderControllerSettings.GetFloatFromMaterials(materials, "_PigmentMapInfluence"), 0F, 1F);

        Settings.AddLabelProperty("Translucency");
        Settings.AddColorProperty("TransmissionColor", "Color", "", ShaderControllerSettings.GetColorFromMaterials(materials, "_TransmissionColor"));
        Settings.AddFloatProperty("TransmissionAmount", "Amount", "", ShaderControllerSettings.GetFloatFromMaterials(materials, "_TransmissionAmount"), 0F, 1F);
        // Spread gets a wider declared range, 0 to 20, than the other floats here.
        Settings.AddFloatProperty("TransmissionSize", "Spread", "", ShaderControllerSettings.GetFloatFromMaterials(materials, "_TransmissionSize"), 0F, 20F);
    }

    public void UpdateMaterial(Material material, EnvironmentSettings environmentSettings)
    {
        // Without Settings the material is left unchanged.
        if (Settings == null) return;
        // Each key must match one registered in CreateDefaultSettings, for example ColorTop for
        // _ColorTop.
        material.SetColor("_ColorTop", Settings.GetColorPropertyValue("ColorTop"));
        material.SetColor("_HueVariation", Settings.GetColorPropertyValue("HueVariation"));
        material.SetFloat("_AmbientOcclusion", Settings.GetFloatPropertyValue("AmbientOcclusion"));
        material.SetFloat("_PigmentMapInfluence", Settings.GetFloatPropertyValue("PigmentInfluence"));
        material.SetColor("_TransmissionColor", Settings.GetColorPropertyValue("TransmissionColor"));
        material.SetFloat("_TransmissionAmount", Settings.GetFloatPropertyValue("TransmissionAmount"));
        material.SetFloat("_TransmissionSize", Settings.GetFloatPropertyValue("TransmissionSize"));
    }

    public void UpdateWind(Material material, WindSettings windSettings)
    {

    }
}
