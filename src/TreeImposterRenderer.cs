/*
 * Bakes a tree into three imposter textures by rendering it with a camera under replacement
 * shaders and saving each result as a PNG inside the project's asset folder. Render runs the
 * diffuse, normals and mask-map passes in turn. Each pass creates a temporary RenderTexture,
 * points cam at it, renders, reads the pixels back into a Texture2D kept in a public field, writes
 * the file and destroys the target. bounds is used only to draw a gizmo.
 */
using System.IO;
using UnityEngine;

public class TreeImposterRenderer : MonoBehaviour
{
    public Bounds bounds;
    public Camera cam;
    public Color paddingColor;
    public RenderTexture rt;
    [Space]
    public int resWidth = 1024;
    public int resHeight = 512;

    [Min(1)]
    public int normalMapDownscaling = 2;
    [Min(1)]
    public int maskMapDownscaling = 4;

    [Space]
    public Texture2D diffuseTex;
    public Texture2D normalsTex;
    public Texture2D maskMap;
    const string diffuseNameSuffix = "_Diffuse";
    const string normalsNameSuffix = "_Normals";
    const string maskMapNameSuffix = "_MaskMap";
    [Space]
    public string outputPath = "Art/Materials/Vegetation/Trees/Textures/";
    public string texturePrefix = "TreeImposter";
    [Space]
    public Shader albedoShader;
    public Shader normalsShader;
    public Shader dataShader;

    void OnDrawGizmos()
    {
        // bounds.center is treated as an offset from the object's position, and rotation is
        // ignored.
        Gizmos.DrawWireCube(transform.position + bounds.center, bounds.size);
    }

    [ContextMenu("Render ALL")]
    public void Render()
    {
        RenderDiffuse();
        RenderNormals();
        RenderMaskmap();
    }

    [ContextMenu("Render diffuse")]
    void RenderDiffuse()
    {
        // The albedo pass renders at full resolution with linear read-write.
        rt = new RenderTexture(resWidth, resHeight, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Linear);
        rt.name = name;
        // A null replacement tag makes every rendered object use albedoShader.
        cam.SetReplacementShader(albedoShader, null);
        // paddingColor fills pixels the tree does not cover.
        cam.backgroundColor = paddingColor;
        cam.clearFlags = CameraClearFlags.Color;

        rt.DiscardContents();
        cam.targetTexture = rt;
        cam.Render();
        // ReadPixels copies from the active RenderTexture, so this target must be active before
        // the read below.
        RenderTexture.active = rt;

        diffuseTex = new Texture2D(rt.width, rt.height, TextureFormat.ARGB32, true, true);
        diffuseTex.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);
        byte[] bytes = diffuseTex.EncodeToPNG();
        // The file lands at Assets/ + outputPath + texturePrefix + suffix, for example
        // TreeImposter_Diffuse.png; File.WriteAllBytes does not create missing folders.
        File.WriteAllBytes(Application.dataPath + "/" + outputPath + texturePrefix + diffuseNameSuffix + ".png", bytes);

        // The camera target and the active target are cleared before the texture is destroyed, so
        // neither keeps pointing at it.
        cam.targetTexture = null;
        RenderTexture.active = null;
        DestroyImmediate(rt);
    }

    [ContextMenu("Render normals")]
    void RenderNormals()
    {
        // Integer division gives the size: 1024x512 with downscaling 2 becomes 512x256.
        rt = new RenderTexture(resWidth / normalMapDownscaling, resHeight / normalMapDownscaling, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
        rt.name = name;
        cam.clearFlags = CameraClearFlags.Color;
        // (0.5, 0.5, 1) is the colour of a flat normal facing straight out, so empty pixels read
        // as unbent surface.
        cam.backgroundColor = new Color(.5f, .5f, 1);
        // The camera is asked to generate a depth-normals texture for the normals pass.
        cam.depthTextureMode = DepthTextureMode.DepthNormals;
        cam.SetReplacementShader(normalsShader, null);

        rt.DiscardContents();
        cam.targetTexture = rt;
        RenderTexture.active = rt;
        cam.Render();

        normalsTex = new Texture2D(rt.width, rt.height, TextureFormat.ARGB32, true, linear: false);
        normalsTex.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);
        byte[] bytes = normalsTex.EncodeToPNG();
        File.WriteAllBytes(Application.dataPath + "/" + outputPath + texturePrefix + normalsNameSuffix + ".png", bytes);

        cam.targetTexture = null;
        RenderTexture.active = null;
        DestroyImmediate(rt);
    }

    [ContextMenu("Render mask map")]

    void RenderMaskmap()
    {
        // The mask map uses two 8-bit channels at a quarter size by default: 1024x512 becomes
        // 256x128.
        rt = new RenderTexture(resWidth / maskMapDownscaling, resHeight / maskMapDownscaling, 0, RenderTextureFormat.RG16, RenderTextureReadWrite.Linear);
        rt.name = name;
        cam.SetReplacementShader(dataShader, null);
        // A clear background zeroes both channels wherever the tree is absent.
        cam.backgroundColor = Color.clear;
        cam.clearFlags = CameraClearFlags.Color;

        rt.DiscardContents();
        cam.targetTexture = rt;
        cam.Render();
        RenderTexture.active = rt;

        maskMap = new Texture2D(rt.width, rt.height, TextureFormat.RG16, true, linear: true);
        maskMap.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);
        byte[] bytes = maskMap.EncodeToPNG();
        File.WriteAllBytes(Application.dataPath + "/" + outputPath + texturePrefix + maskMapNameSuffix + ".png", bytes);

        cam.targetTexture = null;
        RenderTexture.active = null;
        DestroyImmediate(rt);
    }
}
