/*
 * While enabled, switches the water material to a flat unlit color shader and drives its tint each
 * frame, then restores the assigned shader on disable.
 */
using UnityEngine;
 
[ExecuteInEditMode]
public class MinimapWaterRenderer : MonoBehaviour
{
    public Shader originalShader;
    public Material waterMat;
 
    [Space]
    public Color color;
 
 
    void OnEnable() {
        if (waterMat) {
            waterMat.shader = Shader.Find("Unlit/Color");   
        }
    }
 
    void OnDisable() {
        if (waterMat) {
            waterMat.shader = originalShader;
        }
    }
     
    void Update() {
        if (waterMat) {
            // ExecuteInEditMode lets this run in the editor too, so the tint follows the color
            // field outside Play mode.
            waterMat.color = color;
        }
    }
}
