/*
 * Blends two textures with the Hidden/LinearBlend shader into one lazily created 1024x32 linear
 * render texture. The material and the texture are static and shared, so every call returns the
 * same object and overwrites the previous blend.
 */
using UnityEngine;

public static class TextureLerp
{
    private static Material m_BlendMat;
    private static Material BlendMat
    { 
        get
        {
            if(m_BlendMat == null)
            {
                m_BlendMat = new Material(Shader.Find("Hidden/LinearBlend"));
                m_BlendMat.hideFlags = HideFlags.HideAndDontSave;
                return m_BlendMat;
            }
            else
            {
                return m_BlendMat;
            }
        }
    }

    private static RenderTexture _rt;
    private static RenderTexture rt
    {
        get
        {
            if (_rt == null)
            {
                _rt = new RenderTexture(1024, 32, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Linear);
                _rt.hideFlags = HideFlags.HideAndDontSave;
                _rt.filterMode = FilterMode.Bilinear;
                _rt.wrapMode = TextureWrapMode.Clamp;
                _rt.anisoLevel = 0;
                _rt.autoGenerateMips = false;
                _rt.useMipMap = false;
            }
            return _rt;
        }
    }

    public static RenderTexture Lerp(Texture2D a, Texture2D b, float t)
    {
        // When both inputs are null nothing is drawn and the texture keeps its earlier contents.
        // When only one is null, that texture is blended with itself.
        if (a == null && b == null) return rt;

        if (a == null) a = b;
        if (b == null) b = a;

        // t is clamped, so a value of 1.5 acts as 1.
        BlendMat.SetFloat("_Factor", Mathf.Clamp01(t));
        BlendMat.SetTexture("_Tex1", a);
        BlendMat.SetTexture("_Tex2", b);

        Graphics.Blit(null, rt, BlendMat,0);
        return rt;
    }
}
