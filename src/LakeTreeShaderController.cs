/*
 * Shader controller for the Lake/Tree Branch and Lake/Tree Trunk shaders. CreateDefaultSettings
 * builds one shared settings set holding branch hue, MipBias and trunk hue. UpdateMaterial then
 * decides per material, from its shader name, whether to write the trunk hue or the branch values.
 * Wind and billboard shaders are not handled.
 */
using AwesomeTechnologies.Common;
using AwesomeTechnologies.Shaders;
using AwesomeTechnologies.VegetationSystem;
using UnityEngine;

public class LakeTreeShaderController : IShaderController
{
    private static readonly string[] BranchShaderNames = { "Lake/Tree Branch" };

    private static readonly string[] TrunkShaderNames = { "Lake/Tree Trunk" };

    public bool MatchShader(string shaderName)
    {
        if (string.IsNullOrEmpty(shaderName)) return false;

        for (int i = 0; i <= BranchShaderNames.Length - 1; i++)
        {
            // Tests whether the known name contains the given one, so partial names match too:
            // Lake/Tree or Branch returns true here.
            if (BranchShaderNames[i].Contains(shaderName)) return true;
        }

        for (int i = 0; i <= TrunkShaderNames.Length - 1; i++)
        {
            if (TrunkShaderNames[i].Contains(shaderName)) return true;
        }
        
        return false;
    }    
    
    /// <summary>
    /// Uses the same containment test, so Lake/Tree counts as a trunk shader because Lake/Tree
    /// Trunk contains it.
    /// </summary>
    private bool IsTrunkShader(string shaderName)
    {
        for (int i = 0; i <= TrunkShaderNames.Length - 1; i++)
        {
            if (TrunkShaderNames[i].Contains(shaderName)) return true;
        }
        return false;
    }

    public ShaderControllerSettings Settings { get; set; }

    public void CreateDefaultSettings(Material[] materials)
    {
        Settings = new ShaderControllerSettings();
        Settings.Heading = "Lake Tree";
        Settings.Description = "";
        Settings.LODFadePercentage = true;
        Settings.LODFadeCrossfade = true;
        Settings.SampleWind = true;
        Settings.SupportsInstantIndirect = true;
        Settings.DynamicHUE = true;

        Settings.AddLabelProperty("Branch");
        Settings.AddColorProperty("FoliageHue", "Hue Variation", "", ShaderControllerSettings.GetColorFromMaterials(materials, "_HueVariation"));
        // MipBias has a declared range of -4 to 4 and is written only to branch materials.
        Settings.AddFloatProperty("MipBias", "MipBias", "", ShaderControllerSettings.GetFloatFromMaterials(materials, "_MipBias"), -4.0F, 4F);
        Settings.AddLabelProperty("Trunk");
        Settings.AddColorProperty("TrunkHueVariation", "Hue Variation", "", ShaderControllerSettings.GetColorFromMaterials(materials, "_TrunkHueVariation"));
    }

    public void UpdateMaterial(Material material, EnvironmentSettings environmentSettings)
    {
        // No writes happen before Settings is set.
        if (Settings == null) return;
        // Trunk materials get only the trunk hue; every other matched material gets the branch hue
        // and MipBias.
        if (IsTrunkShader(material.shader.name))
        {
            material.SetColor("_TrunkHueVariation", Settings.GetColorPropertyValue("TrunkHueVariation"));
        }
        else
        {
            material.SetColor("_HueVariation", Settings.GetColorPropertyValue("FoliageHue"));
            material.SetFloat("_MipBias", Settings.GetFloatPropertyValue("MipBias"));
        }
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
