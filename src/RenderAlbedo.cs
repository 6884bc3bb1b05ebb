/*
 * Post-processes the attached camera's image by blitting it through a material built from the
 * given shader, and feeds that material a global color texture. A material is created only when
 * none is assigned.
 */
using UnityEngine;
 
[RequireComponent(typeof(Camera))]
[ExecuteInEditMode]
public class RenderAlbedo : MonoBehaviour {
    public Shader shader;
    public Material mat;
    private Material createdMat;
 
    public Texture2D globalColor;
 
    void OnEnable () {
        if (!shader)
        {
            Debug.LogError("No shader!");
            enabled = false;
            return;
        }
 
        if (!mat) {
            mat = new Material (shader);
            createdMat = mat;
        }
        
        // DontSave keeps the material out of saved scenes and assets.
        mat.hideFlags = HideFlags.DontSave;
        mat.name = "Terrain Minimap";
 
        mat.SetTexture("_GlobalColor", globalColor);
    }
 
    void OnDisable() {
        // Only the material made here is destroyed; an assigned one belongs elsewhere.
        if (mat && mat == createdMat) {
            DestroyImmediate(mat);
            mat = null;
            createdMat = null;
        }
    }
     
    void OnRenderImage (RenderTexture source, RenderTexture destination)
    {
        // With no texture, the material keeps whatever it already holds.
        if (globalColor)
        {
            mat.SetTexture("_GlobalColor", globalColor);
        }
 
        Graphics.Blit (source, destination, mat);
    }
}
