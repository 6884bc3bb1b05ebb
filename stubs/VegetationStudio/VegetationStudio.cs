// Stand-in for Vegetation Studio Pro: the shader-controller contract that the game's vegetation
// shader controllers implement, the settings they fill, and the manager, systems, cameras,
// packages, beacons and storage that the game sets; values are held, no vegetation is rendered.
using System.Collections.Generic;
using UnityEngine;

namespace AwesomeTechnologies.VegetationStudio
{
    public class VegetationStudioManager : MonoBehaviour
    {
        public static VegetationStudioManager Instance { get; private set; }

        public List<VegetationSystem.VegetationSystemPro> VegetationSystemList = new List<VegetationSystem.VegetationSystemPro>();

        public Light SunDirectionalLight { get; private set; }

        private void OnEnable()
        {
            Instance = this;
        }

        private void OnDisable()
        {
            if (Instance == this)
                Instance = null;
        }

        public void Instance_SetSunDirectionalLight(Light light)
        {
            SunDirectionalLight = light;
        }
    }
}

namespace AwesomeTechnologies.Common
{
    public class EnvironmentSettings
    {
    }
}

namespace AwesomeTechnologies.VegetationSystem
{
    public class WindSettings
    {
    }

    /// <summary>
    /// A named shader setting shown in the vegetation panel: a label, a colour or a ranged float.
    /// </summary>
    public class ShaderControllerSettings
    {
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public readonly List<string> Labels = new List<string>();

        public string Heading;
        public string Description;
        public bool LODFadePercentage;
        public bool LODFadeCrossfade;
        public bool SampleWind;
        public bool SupportsInstantIndirect;
        public bool DynamicHUE;
        public bool BillboardSnow;

        public void AddLabelProperty(string label)
        {
            Labels.Add(label);
        }

        public void AddColorProperty(string name, string label, string tooltip, Color value)
        {
            colors[name] = value;
        }

        public void AddFloatProperty(string name, string label, string tooltip, float value, float min, float max)
        {
            floats[name] = Mathf.Clamp(value, min, max);
        }

        public Color GetColorPropertyValue(string name)
        {
            return colors.TryGetValue(name, out Color value) ? value : Color.white;
        }

        public float GetFloatPropertyValue(string name)
        {
            return floats.TryGetValue(name, out float value) ? value : 0f;
        }

        /// <summary>
        /// The colour of the first material that has the property.
        /// </summary>
        public static Color GetColorFromMaterials(Material[] materials, string property)
        {
            foreach (Material material in materials)
            {
                if (material != null && material.HasProperty(property))
                    return material.GetColor(property);
            }
            return Color.white;
        }

        public static float GetFloatFromMaterials(Material[] materials, string property)
        {
            foreach (Material material in materials)
            {
                if (material != null && material.HasProperty(property))
                    return material.GetFloat(property);
            }
            return 0f;
        }
    }

    public class VegetationSettings
    {
        public float AdditionalBillboardDistance;
        public float AdditionalTreeMeshDistance;
        public float PlantDistance;
        public float LODDistanceFactor = 1f;
        public bool BillboardShadows;
    }

    public class VegetationRenderSettings
    {
        public float CrossFadeDistance;
        public bool ShowLODDebug;
    }

    public class VegetationStudioCamera
    {
        public Camera SelectedCamera;
        public bool RenderDirectToCamera = true;
    }

    public class VegetationSystemPro : MonoBehaviour
    {
        public VegetationSettings VegetationSettings = new VegetationSettings();
        public VegetationRenderSettings VegetationRenderSettings = new VegetationRenderSettings();
        public List<VegetationStudioCamera> VegetationStudioCameraList = new List<VegetationStudioCamera>();

        /// <summary>
        /// This and the two methods after it do nothing in this stub, while Vegetation Studio Pro's
        /// versions act on its cached and rendered vegetation, so calling them here changes no
        /// state.
        /// </summary>
        public void ClearCache()
        {
        }

        public void UpdateBillboardCulling()
        {
        }

        public void RefreshMaterials()
        {
        }
    }

    public class VegetationPackagePro : ScriptableObject
    {
    }

    public class VegetationItemInfoPro
    {
    }

    public class UnityTerrain : MonoBehaviour
    {
    }
}

namespace AwesomeTechnologies.Shaders
{
    using AwesomeTechnologies.VegetationSystem;

    /// <summary>
    /// Matches a vegetation material's shader and moves the panel's settings onto it.
    /// </summary>
    public interface IShaderController
    {
        ShaderControllerSettings Settings { get; set; }
        bool MatchShader(string shaderName);
        bool MatchBillboardShader(Material[] materials);
        void CreateDefaultSettings(Material[] materials);
        void UpdateMaterial(Material material, AwesomeTechnologies.Common.EnvironmentSettings environmentSettings);
        void UpdateWind(Material material, AwesomeTechnologies.VegetationSystem.WindSettings windSettings);
    }
}

namespace AwesomeTechnologies
{
    internal static class NamespaceMarker
    {
    }
}

namespace AwesomeTechnologies.Vegetation
{
    public class VegetationBeacon : MonoBehaviour
    {
    }
}

namespace AwesomeTechnologies.Vegetation.PersistentStorage
{
    public class PersistentVegetationStoragePackage : ScriptableObject
    {
    }

    public class PersistentVegetationStorage : MonoBehaviour
    {
        public PersistentVegetationStoragePackage PersistentVegetationStoragePackage;

        public void SetPersistentVegetationStoragePackage(PersistentVegetationStoragePackage package)
        {
            PersistentVegetationStoragePackage = package;
        }
    }
}
