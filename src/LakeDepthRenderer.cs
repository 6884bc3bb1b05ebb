/*
 * Editor tool that renders a top-down orthographic view of the chosen layers around a set of water
 * meshes into a single-channel texture, saves it as a PNG and passes it to the meshes' shared
 * materials. RenderDepthTexture runs the steps in order: create a camera if none exists, align it
 * to the combined bounds, render and read back the pixels, write the file, then set _WaterData and
 * _WaterDataBounds. RenderToTexture destroys the camera when it finishes, so each bake builds a
 * new one.
 */
using System.IO;
using UnityEngine;

[ExecuteInEditMode]
public class LakeDepthRenderer : MonoBehaviour
{
    [Space]
    public MeshRenderer[] meshRenderers;
    public float maxDepth = 10f;
    public float maxHeight = 5f;
    public LayerMask layer = -1;
    public string outputFolder = "Assets/Art/Materials/Effects/Textures/";
    public string textureName = "LakeDepthtexture";
    public int resolution = 1024;
    public Bounds bounds;

    Camera renderCam;
    RenderTexture rt;
    public Texture2D depthTexture;
    public Shader replacementShader;
    public enum RenderTypes { All, Opaque, Transparent }
    public RenderTypes renderTypes;

    const float CLIP_PADDING = 1f;

    /// <summary>
    /// When the array is null, it is filled with this object's own renderer.
    /// </summary>
    void Reset()
    {
        if (meshRenderers == null)
        {
            meshRenderers = new MeshRenderer[1];
            meshRenderers[0] = GetComponent<MeshRenderer>();
        }
    }

    void OnDisable()
    {
        if (renderCam)
        {
            DestroyImmediate(renderCam.gameObject);
        }

        if (rt)
        {
            DestroyImmediate(rt);
        }
    }

    [ContextMenu("Render")]
    public void RenderDepthTexture()
    {
        if (!renderCam)
        {
            SetupRenderCamera();
        }

        // Align runs even when a camera already exists, so the view follows renderers that have
        // moved.
        Align();

        //generate depth texture
        depthTexture = RenderToTexture();

        //save depth texture to file in project
        SaveToFile();

        //assign material
        AssignToMaterials();
    }

    void SetupRenderCamera()
    {
        renderCam = new GameObject().AddComponent<Camera>();
        renderCam.name = "Water depth renderer";

        renderCam.clearFlags = CameraClearFlags.Color;
        renderCam.gameObject.hideFlags = HideFlags.DontSave;
        renderCam.backgroundColor = Color.clear;
        renderCam.orthographic = true;
        renderCam.allowMSAA = false;
        renderCam.useOcclusionCulling = false;
        renderCam.renderingPath = RenderingPath.Forward;

        Align();
    }

    public Bounds CalculateBounds()
    {
        Bounds _bounds = new Bounds(Vector3.zero, Vector3.zero);

        if (meshRenderers == null)
        {
            // A null or empty list gives a zero-size box at the origin.
            return _bounds;
        }

        if (meshRenderers.Length == 0)
        {
            return _bounds;
        }

        Vector3 min = Vector3.one * float.PositiveInfinity;
        Vector3 max = Vector3.one * float.NegativeInfinity;

        for (int i = 0; i < meshRenderers.Length; i++)
        {
            if (!meshRenderers[i])
                continue;

            min.x = Mathf.Min(min.x, meshRenderers[i].bounds.min.x);
            min.y = Mathf.Min(min.y, meshRenderers[i].bounds.min.y);
            min.z = Mathf.Min(min.z, meshRenderers[i].bounds.min.z);

            max.x = Mathf.Max(max.x, meshRenderers[i].bounds.max.x);
            max.y = Mathf.Max(max.y, meshRenderers[i].bounds.max.y);
            max.z = Mathf.Max(max.z, meshRenderers[i].bounds.max.z);
        }

        _bounds.SetMinMax(min, max);
        // Width and depth are both widened to the larger of the two so the square orthographic
        // view covers everything; a 20 × 3 × 8 union becomes 20 × 3 × 20.
        _bounds.size = new Vector3(Mathf.Max(_bounds.size.x, _bounds.size.z), _bounds.size.y, Mathf.Max(_bounds.size.x, _bounds.size.z));
        _bounds.center = Vector3.Lerp(_bounds.min, _bounds.max, .5f);


        return _bounds;
    }

    /// <summary>
    /// Requires renderCam to exist. orthographicSize is half the view height, so bounds 20 wide
    /// give 10. With bounds height 3, maxDepth 10 and maxHeight 5, the camera sits 6 above the
    /// center and the far plane is 19 away, reaching 13 below the center.
    /// </summary>
    public void Align()
    {
        //calculate bounds
        bounds = CalculateBounds();

        //orthographic projection size for camera
        renderCam.orthographicSize = Mathf.Max(bounds.extents.x, bounds.extents.z);

        //render on layers
        renderCam.cullingMask = layer;

        //clipping
        renderCam.farClipPlane = bounds.size.y + CLIP_PADDING + maxDepth + maxHeight;

        //center axis and above camera
        renderCam.transform.position = new Vector3(bounds.center.x, bounds.center.y + maxHeight + CLIP_PADDING, bounds.center.z);
        // A 90° pitch points the camera straight down.
        renderCam.transform.localEulerAngles = new Vector3(90, 0, 0);
    }

    public void AssignToMaterials()
    {
        for (int i = 0; i < meshRenderers.Length; i++)
        {
            if (!meshRenderers[i])
                continue;

            // An existing _WaterData texture is kept, and only an empty slot receives the new
            // bake. Edits go to sharedMaterial, so every renderer using that material is affected.
            if (!meshRenderers[i].sharedMaterial.GetTexture("_WaterData"))
            {
                meshRenderers[i].sharedMaterial.SetTexture("_WaterData", depthTexture);
            }

            // Packs the minimum x and z corner and the reciprocal of the width; the bounds are
            // square in x and z, so one reciprocal serves both axes.
            meshRenderers[i].sharedMaterial.SetVector("_WaterDataBounds", new Vector4(bounds.min.x, bounds.min.z, 1f / bounds.size.x, 0));
        }
    }

    Texture2D RenderToTexture()
    {
        var _RenderTextureFormat = RenderTextureFormat.R8;
        var _RenderTextureReadWrite = RenderTextureReadWrite.Linear;
        // Single-channel 8-bit target in linear color space, resolution pixels on each side.
        rt = new RenderTexture(resolution, resolution, 8, _RenderTextureFormat, _RenderTextureReadWrite);
        rt.filterMode = FilterMode.Bilinear;

        //render usign replacement shaders
        if (replacementShader)
        {
            string replaceType = string.Empty;
            // The chosen type is passed as the replacement tag; All passes an empty tag, which
            // renders every object with the replacement shader.
            switch(renderTypes)
            {
                case RenderTypes.All:
                    replaceType = string.Empty;
                    break;
                case RenderTypes.Opaque:
                    replaceType = "Opaque";
                    break;
                case RenderTypes.Transparent:
                    replaceType = "Transparent";
                    break;
                default:
                    replaceType = string.Empty;
                    break;
            }

            renderCam.SetReplacementShader(replacementShader, replaceType);
        }
        else
        {
            renderCam.ResetReplacementShader();
        }

        // ReadPixels copies from RenderTexture.active, so the target has to be active before the
        // read.
        RenderTexture.active = rt;
        renderCam.targetTexture = rt;
        renderCam.Render();

        TextureFormat _TextureFormat;
        _TextureFormat = TextureFormat.R8;
        var _depthTexture = new Texture2D(resolution, resolution, _TextureFormat, true, true)
        {
            name = "DepthTexture" + GetInstanceID(),
        };

        _depthTexture.ReadPixels(new Rect(0, 0, resolution, resolution), 0, 0, false);
        _depthTexture.Apply();

        //reset active renderTexture
        RenderTexture.active = null;
        // The camera is destroyed here, so the next bake recreates it through SetupRenderCamera.
        DestroyImmediate(renderCam.gameObject);

        return _depthTexture;
    }

    private void SaveToFile()
    {
        byte[] bytes = depthTexture.EncodeToPNG();
        string fileName = textureName + ".png";
        // FileMode.Create overwrites any existing file; outputFolder is joined directly to the
        // name, so it needs a trailing path separator.
        System.IO.Stream fileStream = new FileStream(outputFolder + fileName, FileMode.Create);
        BinaryWriter binaryWriter = new BinaryWriter(fileStream);
        binaryWriter.Write(bytes);
        fileStream.Close();
    }

    private void OnDrawGizmosSelected()
    {
        // The default color draws the bounds, yellow marks the plane maxHeight above the center
        // and cyan marks the plane maxDepth below it.
        Gizmos.DrawWireCube(bounds.center, bounds.size);

        Gizmos.color = Color.yellow;
        Gizmos.DrawWireCube(bounds.center + Vector3.up * maxHeight, new Vector3(bounds.size.x, 0, bounds.size.z));


        Gizmos.color = Color.cyan;
        Gizmos.DrawWireCube(bounds.center + Vector3.down * maxDepth, new Vector3(bounds.size.x, 0, bounds.size.z));
    }
}
