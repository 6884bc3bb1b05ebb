/*
 * Applies the graphics profile to one camera: contact shadows, far clip distance, per-layer
 * culling and post-process antialiasing. SetQuality runs at Start and on each quality-change event
 * while the component is enabled. Update keeps a Cinemachine lens from going past the far clip the
 * profile last set. Because the class runs in edit mode, these callbacks also fire in the editor.
 */
using Cinemachine;
using Lanmevia;
using PlayerPrefsWrapping;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;

[ExecuteInEditMode]
public class CameraQuality : MonoBehaviour
{
    const int CHARACTER_LAYER = 16;

    public Camera camera;
    public PostProcessLayer postProcessLayer;
    public NGSS_ContactShadows contactShadows;
    public CinemachineVirtualCamera virtualCamera;

    private float m_farClipPlane = 4000f;

    void OnValidate(){
        if(!camera)
            camera = GetComponent<Camera>();
        if(!postProcessLayer)
            postProcessLayer = GetComponent<PostProcessLayer>();
        if(!contactShadows)
            contactShadows = GetComponent<NGSS_ContactShadows>();
        // When no contact-shadow component exists, one is added in a disabled state so SetQuality
        // has one to configure. It stays off until a profile enables it.
        if(!contactShadows){
            contactShadows = gameObject.AddComponent<NGSS_ContactShadows>();
            contactShadows.enabled = false;
            
        }
        if(contactShadows && contactShadows.ContactShadowsLight == null && Sun.Instance){
            contactShadows.ContactShadowsLight = Sun.Instance.light;
        }
    }

    void Update(){
        if(virtualCamera){
            // The lens far plane is held between 500 and the profile distance. With the default
            // 4000, a lens set to 6000 is pulled back to 4000 every frame.
            virtualCamera.m_Lens.FarClipPlane = Mathf.Clamp(virtualCamera.m_Lens.FarClipPlane, 500f, m_farClipPlane);
        }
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

        if(GraphicsManager.applicationIsQuitting || !GraphicsManager.HasInstance)
            return;
        
        var profile = GraphicsManager.Instance.CurrentProfile;
        var preset = GraphicsManager.Instance.presets[(int)profile.contactShadowQuality];

        contactShadows.enabled = profile.enableContactShadows;
        contactShadows.m_raySamples = preset.shadowSamples;
        // Kept so Update clamps against the latest profile value rather than the initial 4000.
        m_farClipPlane = profile.farclipDistance;
        if(virtualCamera){
            virtualCamera.m_Lens.FarClipPlane = profile.farclipDistance;
        }
        camera.farClipPlane = profile.farclipDistance;

        //billboard sized culling layer
        cullingDistances = new float[32];
        cullingDistances[CHARACTER_LAYER] = 100;
        camera.layerCullDistances = cullingDistances;
        
        // Values outside the four defined steps fall to default and leave the current antialiasing
        // mode unchanged.
        switch(profile.aliasingMethod) {
            default:
                break;
            case GraphicsProfile.QualityOff3Steps.Off:
                postProcessLayer.antialiasingMode = PostProcessLayer.Antialiasing.None;
                break;
            case GraphicsProfile.QualityOff3Steps.Low:
                postProcessLayer.antialiasingMode = PostProcessLayer.Antialiasing.FastApproximateAntialiasing;
                break;
            case GraphicsProfile.QualityOff3Steps.Medium:
                postProcessLayer.antialiasingMode = PostProcessLayer.Antialiasing.SubpixelMorphologicalAntialiasing;
                break;
            case GraphicsProfile.QualityOff3Steps.High:
                postProcessLayer.antialiasingMode = PostProcessLayer.Antialiasing.TemporalAntialiasing;
                break;
        }
    }

    private float[] cullingDistances;

}
