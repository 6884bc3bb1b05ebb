/*
 * Shader controller for the Lake/Vegetation/Foliage shader. CreateDefaultSettings seeds Color and
 * HueVariation from the materials' _Color and _HueVariation, and UpdateMaterial writes those
 * settings back to a material. It matches no billboard shader and leaves wind untouched.
 */
using AwesomeTechnologies.Common;
using AwesomeTechnologies.Shaders;
using AwesomeTechnologies.VegetationSystem;
using UnityEngine;

public class LakeFoliageController : IShaderController
{
    public bool MatchShader(string shaderName)
    {
        if (string.IsNullOrEmpty(shaderName)) return false;
        // Only an exact, case-sensitive name is accepted.
        if (shaderName != "Lake/Vegetation/Foliage") return false;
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
        Settings.Heading = "Lake Foliage";
        Settings.Description = "Description text";
        Settings.LODFadePercentage = true;
        Settings.LODFadeCrossfade = true;
        Settings.SampleWind = true;
        Settings.SupportsInstantIndirect = true;

        // The first argument is the settings key that UpdateMaterial reads back, so the two must
        // match.
        Settings.AddColorProperty("Color","Color","",ShaderControllerSettings.GetColorFromMaterials(materials, "_Color"));
        Settings.AddColorProperty("HueVariation","Hue Variation","",ShaderControllerSettings.GetColorFromMaterials(materials, "_HueVariation"));
    }

    public void UpdateMaterial(Material material, EnvironmentSettings environmentSettings)
    {
        // Nothing is written until CreateDefaultSettings or an assignment has set Settings.
        if (Settings == null) return;
        material.SetColor("_Color",Settings.GetColorPropertyValue("Color"));
        material.SetColor("_HueVariation",Settings.GetColorPropertyValue("HueVariation"));
    }

    public void UpdateWind(Material material, WindSettings windSettings)
    {

    }
}
