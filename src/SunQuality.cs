/*
 * Sets per-layer shadow culling on the sun light, once at Start and again on each quality-change
 * event. Character shadows stop at 20 units and vehicle shadows at 50.
 */
using Lanmevia;
using UnityEngine;

public class SunQuality : MonoBehaviour
{
    public Light sunLight;
    public Atmos.DirectionalLightController controller;
    
    const int CHARACTER_LAYER = 16;
    const int VEHICLE_LAYER = 18;

    private void OnEnable() {
        GraphicsManager.OnChangeGraphicsQuality += SetQuality;
    }

    private void Start() {
        SetQuality();
    }


    private void OnDisable() {
        GraphicsManager.OnChangeGraphicsQuality -= SetQuality;
    }

    private void SetQuality(){
        if(!GraphicsManager.HasInstance)
            return;

        if(GraphicsManager.applicationIsQuitting)
            return;
        
        var profile = GraphicsManager.Instance.CurrentProfile;
        //setup shadow distance
        float[] cullingDistances = sunLight.layerShadowCullDistances;
        cullingDistances[CHARACTER_LAYER] = 20;
        cullingDistances[VEHICLE_LAYER] = 50;
        sunLight.layerShadowCullDistances = cullingDistances;
    }
    
    

}
