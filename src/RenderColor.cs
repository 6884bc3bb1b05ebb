/*
 * Camera effect, active in edit mode too, that enables the depth texture and blits each rendered
 * image through a material built from the Hidden/RenderColor shader, refreshing its color every
 * frame.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
[ExecuteInEditMode]
public class RenderColor : MonoBehaviour
{
    public Color color;

    private Material mat;
    private Camera cam;

    private void OnEnable()
    {
        cam = GetComponent<Camera>();
        cam.depthTextureMode = DepthTextureMode.Depth;

        if (!mat)
        {
            mat = new Material(Shader.Find("Hidden/RenderColor"));
        } 
        // DontSave keeps the generated material out of saved scenes; OnDisable destroys it.
        mat.hideFlags = HideFlags.DontSave;
        mat.name = gameObject.name + "Mat";

        mat.color = color;
    }

    private void Update()
    {
        mat.color = color;
    }

    private void OnDisable()
    {
        if (mat)
        {
            DestroyImmediate(mat);
        }
    }

    private void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        Graphics.Blit(source, destination, mat);
    }
}
