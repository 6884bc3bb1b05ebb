/*
 * Toggles motion blur, bloom and ambient occlusion on a post-process volume's profile. OnEnable
 * caches the three effect settings before the first SetQuality call in Start. After that, the
 * quality-change event reapplies them while the component is enabled.
 */
using Lanmevia;
using PlayerPrefsWrapping;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

[ExecuteInEditMode]
public class PostProcessingQuality : MonoBehaviour
{
    public PostProcessVolume volume;
    
    MotionBlur motionBlurLayer;
    AmbientOcclusion aoLayer;
    Bloom bloomLayer;

    private void OnEnable() {
        if(!volume)
            volume = GetComponent<PostProcessVolume>();
        
        // TryGetSettings leaves the reference null when the profile lacks that effect, and
        // SetQuality then skips it.
        if(!motionBlurLayer)
            volume.profile.TryGetSettings<MotionBlur>(out motionBlurLayer);
        
        if(!aoLayer)
            volume.profile.TryGetSettings<AmbientOcclusion>(out aoLayer);
        
        if(!bloomLayer)
            volume.profile.TryGetSettings<Bloom>(out bloomLayer);

        GraphicsManager.OnChangeGraphicsQuality += SetQuality;
    }

    private void Start() {
        SetQuality();
    }

    private void OnDisable() {
        GraphicsManager.OnChangeGraphicsQuality -= SetQuality;
    }

    public void SetQuality(){

        if(GraphicsManager.applicationIsQuitting || !GraphicsManager.HasInstance)
            return;

        var profile = GraphicsManager.Instance.CurrentProfile;

        if(volume){
            if(motionBlurLayer){
                // Motion blur comes straight from stored preferences rather than the profile,
                // defaulting to off; SaveSettings does not write this key.
                motionBlurLayer.enabled.Override(PlayerPrefsWrapper.GetInt("GRAPHICS_ENABLE_MOTIONBLUR", 0) == 1);
            }

            if(bloomLayer){
                bloomLayer.enabled.Override(profile.enableBloom);
            }
            if(aoLayer){
                aoLayer.enabled.Override(profile.enableAmbientOcclusion);
            }
        }
    }
}
