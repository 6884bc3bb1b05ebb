/*
 * Shader controller for the single Lake/Tree (Combined) shader, matched exactly.
 * CreateDefaultSettings seeds hue, _BroadLeaf and MipBias from the materials and turns on dynamic
 * hue and billboard snow. UpdateMaterial writes the three values back to every matched material
 * alike. Wind and billboard shaders are not handled.
 */
using AwesomeTechnologies.Common;
using AwesomeTechnologies.Shaders;
using AwesomeTechnologies.VegetationSystem;
using UnityEngine;

public class LakeTreeCombinedShaderController : IShaderController
{
    /// <summary>
    /// Holds one name despite the plural field name; MatchShader compares against it exactly.
    /// </summary>
    private static readonly string BranchShaderNames = "Lake/Tree (Combined)";
    
    public bool MatchShader(string shaderName)
    {
        if (string.IsNullOrEmpty(shaderName)) return false;
        return shaderName == BranchShaderNames;
    }

    public ShaderControllerSettings Settings { get; set; }

    public void CreateDefaultSettings(Material[] materials)
    {
        Settings = new ShaderControllerSettings();
        Settings.Heading = "Lake Tree (Combined)";
        Settings.Description = "";
        Settings.LODFadePercentage = true;
        Settings.LODFadeCrossfade = true;
        Settings.SampleWind = true;
        Settings.SupportsInstantIndirect = true;
        Settings.DynamicHUE = true;
        Settings.BillboardSnow = true;

        Settings.AddLabelProperty("Branch");
        // Key FoliageHue maps to the _HueVariation property, so both methods must use this pair.
        Settings.AddColorProperty("FoliageHue", "Hue Variation", "", ShaderControllerSettings.GetColorFromMaterials(materials, "_HueVariation"));
        Settings.AddFloatProperty("_BroadLeaf", "_BroadLeaf", "", ShaderControllerSettings.GetFloatFromMaterials(materials, "_BroadLeaf"), 0F, 1F);
        // Declared range is -4 to 4, so the bias can go either way from zero.
        Settings.AddFloatProperty("MipBias", "MipBias", "", ShaderControllerSettings.GetFloatFromMaterials(materials, "_MipBias"), -4.0F, 4F);
    }

    public void UpdateMaterial(Material material, EnvironmentSettings environmentSettings)
    {
        // Skips all writes until Settings exists.
        if (Settings == null) return;
     
        material.SetColor("_HueVariation", Settings.GetColorPropertyValue("FoliageHue"));
        material.SetFloat("_BroadLeaf", Settings.GetFloatPropertyValue("_BroadLeaf"));
        material.SetFloat("_MipBias", Settings.GetFloatPropertyValue("MipBias"));
    }

    public void UpdateWind(Material material, WindSettings windSettings)
    {
        // Lake Shaders does not support Wind Controller
    }

    public bool MatchBillboardShader(Material[] materials)
    {
        return false;
    }

}
