/*
 * Applies the vegetation preset chosen by the graphics manager's current profile to a
 * VegetationSystemPro: LOD factor, cross-fade distance, plant, tree and billboard distances, and
 * billboard shadows. SetQuality runs at Start and whenever the graphics manager raises its
 * quality-change event, and it records the preset distances as bases. Update then rescales those
 * bases each frame by multipliers from the volume settings, clamped to fixed ranges. It skips this
 * when allowOverride is set or no graphics manager exists.
 */
using Lanmevia;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using AwesomeTechnologies.VegetationSystem;

[ExecuteInEditMode]
public class VegetationQuality: MonoBehaviour
{
    VegetationStudioCamera mainCam;
    public VegetationSystemPro vs;
    public bool allowOverride = false;
    /// <summary>
    /// These bases stay zero until SetQuality runs, and Update leaves alone any distance whose base
    /// is still zero.
    /// </summary>
    float baseBillboardDistance = 0;
    float baseTreeDistance = 0;
    float basePlantDistance = 0;

    void OnEnable()
    {
        if(!vs)
        {
            vs = GetComponent<VegetationSystemPro>();
        }
        // The handler is added here and removed in OnDisable, so a disabled component does not
        // react to quality changes.
        GraphicsManager.OnChangeGraphicsQuality += SetQuality;
    }

    void OnValidate()
    {
        if(!vs)
        {
            vs = GetComponent<VegetationSystemPro>();
        }
    }

    void Start()
    {
        SetQuality();
    }

    void OnDisable()
    {
        GraphicsManager.OnChangeGraphicsQuality -= SetQuality;
    }

    void Update()
    {
        if(!Singleton<GraphicsManager>.HasInstance || allowOverride)
        {
            return;
        }

        // A positive billboard base gates all three rescales, so nothing changes before SetQuality
        // has stored a preset.
        if(GraphicsManager.VolumeSettings && baseBillboardDistance > 0f)
        {
            if(baseBillboardDistance > 0f)
            {
                // Example: a base of 200 with multiplier 1.5 gives 300, while multiplier 3 gives
                // 600, which is clamped to 400.
                vs.VegetationSettings.AdditionalBillboardDistance = Mathf.Clamp(baseBillboardDistance * GraphicsManager.VolumeSettings.billboardRangeMultiplier.value, 50f, 400f);
            }        

            if(baseTreeDistance > 0f)
            {
                vs.VegetationSettings.AdditionalTreeMeshDistance = Mathf.Clamp(baseTreeDistance * GraphicsManager.VolumeSettings.treeRangeMultiplier.value, 30f, 250f);
            }
            if(basePlantDistance > 0f)
            {
                vs.VegetationSettings.PlantDistance = Mathf.Clamp(basePlantDistance * GraphicsManager.VolumeSettings.plantRangeMultiplier.value, 50f, 300f);
            }
        }
    }

    public void SetQuality()
    {
        if(Singleton<GraphicsManager>.applicationIsQuitting || !Singleton<GraphicsManager>.HasInstance)
        {
            return;
        }

        GraphicsProfile profile = Singleton<GraphicsManager>.Instance.CurrentProfile;
        // The profile's vegetation quality enum, cast to int, selects the entry in the presets
        // list.
        GraphicsPreset gp = Singleton<GraphicsManager>.Instance.presets[((int)profile.vegetationQuality)];

        if(vs)
        {
            if(mainCam == null)
            {
                // The camera is searched for once and then cached; if several cameras carry the
                // MainCamera tag, the last one found wins.
                foreach(var cam in vs.VegetationStudioCameraList)
                {
                    if(cam.SelectedCamera.CompareTag("MainCamera"))
                    {
                        mainCam = cam;
                    }
                }
            }

            mainCam.RenderDirectToCamera = false;

            vs.VegetationSettings.LODDistanceFactor = gp.vegetationLodBias;
            vs.VegetationRenderSettings.CrossFadeDistance = gp.CrossFadeDistance;
            basePlantDistance = gp.foliageDistance;
            vs.VegetationSettings.PlantDistance = basePlantDistance;
            baseTreeDistance = gp.treeMeshDistance;
            vs.VegetationSettings.AdditionalTreeMeshDistance = baseTreeDistance;
            baseBillboardDistance = gp.treeBillboardDistance;
            vs.VegetationSettings.AdditionalBillboardDistance = baseBillboardDistance;
            vs.VegetationSettings.BillboardShadows = gp.billboardShadows;
            vs.ClearCache();
            vs.UpdateBillboardCulling();
            Shader.SetGlobalFloat("_TreeBillboardRenderDist", gp.treeBillboardDistance);
        }
    }
}
