using System.Collections;
using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

namespace Atmos
{
    [ExecuteInEditMode]
    public class PanoramaRenderer : MonoBehaviour
    {
        [Range(100, 10000)] public float maxDistance = 3000;

        public CubemapSizeType cubemapSize = CubemapSizeType._1024;

        public ImageSizeType imageSize = ImageSizeType._4096x2048;

        public enum CubemapSizeType
        {
            _512, _1024, _2048
        }

        public enum ImageSizeType
        {
            _1440x720, _2048x1024, _4096x2048, _8192x4096
        }

        private CubemapFace[] faces = new[]
            {CubemapFace.PositiveX, CubemapFace.NegativeX, CubemapFace.PositiveY, CubemapFace.NegativeY, CubemapFace.PositiveZ, CubemapFace.NegativeZ};
        private Vector3[] faceAngles = new []{new Vector3(0, 90, 0), new Vector3(0, -90, 0), new Vector3(-90, 0, 0), new Vector3(90, 0, 0), new Vector3(0, 0, 0), new Vector3(0, 180, 0)};
        public Cubemap targetCubemap;
        public LayerMask cullingMask;
        public bool mipmaps;
        public bool shadows;

        public static PanoramaRenderer Instance;
        private Material _cubemap2Equirectangular;

        private Material cubemap2Equirectangular
        {
            get
            {
                if (_cubemap2Equirectangular == null)
                {
                    _cubemap2Equirectangular =
                        new Material(Shader.Find("Hidden/Cubemap2Equirectangular"));
                }

                return _cubemap2Equirectangular;
            }
        }

        private Texture2D panoTex;
        private Cubemap cubemap;
        private Camera renderCam;

        public int CubemapSize => cubemapSize switch
        {
            CubemapSizeType._512 => 512,
            CubemapSizeType._1024 => 1024,
            CubemapSizeType._2048 => 2048,
            _ => 0
        };

        public int ImageWidth => imageSize switch
        {
            ImageSizeType._1440x720 => 1440,
            ImageSizeType._2048x1024 => 2048,
            ImageSizeType._4096x2048 => 4096,
            ImageSizeType._8192x4096 => 8192,
            _ => 0
        };

        public int ImageHeight => imageSize switch
        {
            ImageSizeType._1440x720 => 720,
            ImageSizeType._2048x1024 => 1024,
            ImageSizeType._4096x2048 => 2048,
            ImageSizeType._8192x4096 => 4096,
            _ => 0
        };
        
        private void OnEnable() => Instance = this;
        private void OnDisable() => Instance = null;

        private void OnValidate()
        {
            if (!renderCam)
            {
                renderCam = GetComponent<Camera>();
            }
            renderCam.hideFlags = HideFlags.HideInInspector;
        }

        IEnumerator Render()
        {
            panoTex = new Texture2D(ImageWidth, ImageHeight, TextureFormat.RGB24, mipmaps, true);
            panoTex.hideFlags = HideFlags.HideAndDontSave;
            panoTex.wrapMode = TextureWrapMode.Clamp;
            panoTex.filterMode = FilterMode.Trilinear;
            panoTex.hideFlags = HideFlags.HideAndDontSave;
            panoTex.anisoLevel = 0;
            cubemap = new Cubemap(CubemapSize, TextureFormat.RGB24, mipmaps);
            
            renderCam.aspect = 1.0f;
            renderCam.fieldOfView = 90;
            renderCam.farClipPlane = maxDistance;
            renderCam.cullingMask = (int)cullingMask;
            
            var width = CubemapSize;
            var height = CubemapSize;

            renderCam.transform.eulerAngles = new Vector3(0, 0, 0);
            var renderTexture = new RenderTexture(width, height, 24, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Linear);
            renderTexture.dimension = UnityEngine.Rendering.TextureDimension.Tex2D;
            renderTexture.wrapMode = TextureWrapMode.Clamp;
            renderTexture.filterMode = FilterMode.Trilinear;
            renderTexture.anisoLevel = 0;
            renderTexture.hideFlags = HideFlags.HideAndDontSave;

            var tex = new Texture2D(width, height, TextureFormat.ARGB32, false, true);
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.filterMode = FilterMode.Trilinear;
            tex.anisoLevel = 0;
            
            renderCam.targetTexture = renderTexture;
            var previousShadowDistance = QualitySettings.shadowDistance;
            if(!shadows) QualitySettings.shadowDistance = 0;
            renderCam.enabled = true;
            RenderSettings.skybox.DisableKeyword("_SUNDISK_ON");
            var clearPixels = new Color[height * width];

            for (var i = 0; i < faces.Length; i++)
            {
                renderCam.transform.eulerAngles = faceAngles[i];
                renderCam.Render();
                RenderTexture.active = renderTexture;
                tex.ReadPixels(new Rect(0, 0, width, height), 0, 0, mipmaps);
                RenderTexture.active = null;

                var colors = tex.GetPixels();
                for (int y = 0; y < height; ++y)
                    for (int x = 0; x < width; ++x)
                        clearPixels[y * width + x] = colors[(height -1 - y) * width + x];

                cubemap.SetPixels(clearPixels, faces[i]);
            }
            cubemap.SmoothEdges();
            cubemap.Apply();
            Graphics.ConvertTexture(cubemap, targetCubemap);
            
            RenderSettings.skybox.EnableKeyword("_SUNDISK_ON");
            
            renderCam.enabled = false;
            renderCam.targetTexture = null;
            QualitySettings.shadowDistance = previousShadowDistance;
            
            var renderTexture2 = new RenderTexture(ImageWidth, ImageHeight, 24, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Linear);
            renderTexture2.wrapMode = TextureWrapMode.Clamp;
            renderTexture2.filterMode = FilterMode.Trilinear;
            renderTexture2.anisoLevel = 0;
            renderTexture2.hideFlags = HideFlags.HideAndDontSave;
            renderTexture2.Create();
            Graphics.Blit(cubemap, renderTexture2, cubemap2Equirectangular);
            LoadTexture(renderTexture2);
            
            RenderTexture.active = null;
            DestroyImmediate(cubemap);
            DestroyImmediate(tex);
            DestroyImmediate(renderTexture);
            DestroyImmediate(renderTexture2);
            
            yield return null;
            
        }

        [ContextMenu("RENDER")]
        public void Capture()
        {
            if (!targetCubemap)
                return;

            StartCoroutine(Render());
            
        }
        
        void LoadTexture(RenderTexture renderTexture)
        {
            RenderTexture.active = renderTexture;
            panoTex.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0, mipmaps);
            panoTex.Apply();
            RenderTexture.active = null;
        }
    }
}
