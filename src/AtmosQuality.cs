/*
 * Pushes the current graphics profile into the atmosphere and weather components on the same
 * object. It does this once at Start and again whenever GraphicsManager raises its quality-change
 * event, with the subscription held between OnEnable and OnDisable. SetQuality does nothing until
 * a GraphicsManager exists, and nothing once the application is quitting.
 */
using UnityEngine;
using Atmos;
using Lanmevia;

public class AtmosQuality : MonoBehaviour
{
    public AthmosphereController    atmosphere;
    public WeatherController        weather;
    public SkyboxController         skybox;


    void OnValidate(){
        if(!atmosphere)
            atmosphere = GetComponent<AthmosphereController>();
        if(!weather)
            weather = GetComponent<WeatherController>();
        if(!skybox)
            skybox = GetComponent<SkyboxController>();
    }

    private void OnEnable() {
        GraphicsManager.OnChangeGraphicsQuality += SetQuality;
    }

    private void Start() {
        SetQuality();
    }

    private void OnDisable() {
        GraphicsManager.OnChangeGraphicsQuality -= SetQuality;
    }

    public void SetQuality(){

        if(!GraphicsManager.HasInstance)
            return;

        if(GraphicsManager.applicationIsQuitting)
            return;

        var profile         = GraphicsManager.Instance.CurrentProfile;
        // Light and effect settings come from two separate preset lookups indexed by enum value. A
        // profile with lightQuality High and effectsQuality Low therefore reads presets[2] and
        // presets[0], so the presets list needs an entry for the highest tier in use.
        var lightPreset     = GraphicsManager.Instance.presets[(int)profile.lightQuality];
        var effectPreset    = GraphicsManager.Instance.presets[(int)profile.effectsQuality];

        if(atmosphere){
            atmosphere.enableSunshafts   = profile.enableSunshafts;
            atmosphere.ssHighQuality     = lightPreset.highQualitySunshafts;
        }

        if(weather){
            weather.directionalLightningStrike = lightPreset.directionalLightningStrike;
            weather.SetRainParticleMultiplier(effectPreset.rainParticlesMultiplier);
            weather.SetRainFXCollision(effectPreset.enableRainCollision);
            
            // Snow imprints stay on for Balanced and Appearance and switch off only at
            // Performance.
            weather.enableShowImprints = (profile.shaderQuality != GraphicsProfile.ShaderQuality.Performance);
        }
    }
}
