/*
 * On enable, writes ambient colour, skybox and flare fade speed into the global RenderSettings and
 * disables fog, in the editor as well.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LightingSettings : MonoBehaviour
{
    //Color Grading Settings
    [ColorUsage(false, true)]
    public Color ambientColor = Color.gray;
    public Material skybox = null;

    public float flareFadeSpeed = 3f;

    void OnEnable(){
        RenderSettings.ambientSkyColor = ambientColor;
        RenderSettings.skybox = skybox;
        RenderSettings.flareFadeSpeed = this.flareFadeSpeed;
        
        RenderSettings.fog = false;
    }
}
