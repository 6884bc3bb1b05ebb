// Stand-in for Unity's rendering module (Camera, Light, renderers, Material, Shader, Graphics, Gizmos, RenderSettings, ...):
// plain holders of their values; nothing is drawn. Camera projections are computed from the transform.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>
    /// Materials, property blocks and shader globals store their values in PropertySheet lists
    /// keyed by Shader.PropertyToID ids, so a value reads back only under the id it was set with.
    /// Renderer hands out either shared materials or its own per-renderer copies. It builds world
    /// bounds from a MeshFilter's or SkinnedMeshRenderer's mesh. Camera maps between world and
    /// viewport points using only its transform and projection fields.
    /// </summary>
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
    [Flags] public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2 }
    [Flags] public enum CameraType { Game = 1, SceneView = 2 }
    public enum RenderingPath { UsePlayerSettings = -1, Forward = 1, DeferredShading = 3 }
    public enum LightType { Spot = 0, Directional = 1, Point = 2 }
    public enum LightShadows { None = 0, Hard = 1, Soft = 2 }
    public enum LightRenderMode { Auto = 0, ForcePixel = 1, ForceVertex = 2 }
    public enum FogMode { Linear = 1, Exponential = 2, ExponentialSquared = 3 }
    public enum LODFadeMode { None = 0, CrossFade = 1, SpeedTree = 2 }

    public class Camera : Behaviour
    {
        public delegate void CameraCallback(Camera cam);
        /// <summary>
        /// Never invoked here, since no camera renders; in Unity it is called before each camera
        /// renders.
        /// </summary>
        public static CameraCallback onPreRender;

        // Only set while a camera renders; nothing renders here.
        public static Camera current { get { return null; } }

        public static Camera main
        {
            get
            {
                foreach (Camera c in Object.FindObjectsOfType<Camera>())
                    if (c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public bool orthographic;
        public float orthographicSize = 5f;
        public float depth;
        public int cullingMask = -1;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderTexture targetTexture;
        public Rect rect = new Rect(0f, 0f, 1f, 1f);
        public float[] layerCullDistances = new float[32];
        public bool useOcclusionCulling = true;
        public DepthTextureMode depthTextureMode;
        public bool allowMSAA = true;
        public RenderingPath renderingPath = RenderingPath.UsePlayerSettings;
        public CameraType cameraType = CameraType.Game;

        internal Shader replacementShader;
        internal string replacementTag;
        private float aspectOverride = -1f;

        public int pixelWidth
        {
            get { return Mathf.Max(1, Mathf.RoundToInt((targetTexture != null ? targetTexture.width : Screen.width) * rect.width)); }
        }
        public int pixelHeight
        {
            get { return Mathf.Max(1, Mathf.RoundToInt((targetTexture != null ? targetTexture.height : Screen.height) * rect.height)); }
        }
        public int scaledPixelWidth { get { return pixelWidth; } }
        public int scaledPixelHeight { get { return pixelHeight; } }

        public float aspect
        {
            get { return aspectOverride > 0f ? aspectOverride : (float)pixelWidth / pixelHeight; }
            set { aspectOverride = value; }
        }

        public void Render() { }

        public void SetReplacementShader(Shader shader, string replacementTag)
        {
            replacementShader = shader;
            this.replacementTag = replacementTag;
        }

        public void ResetReplacementShader()
        {
            replacementShader = null;
            replacementTag = null;
        }

        public static float VerticalToHorizontalFieldOfView(float verticalFieldOfView, float aspectRatio)
        {
            float half = Mathf.Tan(verticalFieldOfView * 0.5f * Mathf.Deg2Rad);
            return 2f * Mathf.Atan(half * aspectRatio) * Mathf.Rad2Deg;
        }

        public static float HorizontalToVerticalFieldOfView(float horizontalFieldOfView, float aspectRatio)
        {
            float half = Mathf.Tan(horizontalFieldOfView * 0.5f * Mathf.Deg2Rad);
            return 2f * Mathf.Atan(half / aspectRatio) * Mathf.Rad2Deg;
        }

        // Half extents of the view at distance 1 (perspective) or in world units (orthographic).
        private Vector2 HalfExtents()
        {
            float h = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2(h * aspect, h);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            Vector2 half = HalfExtents();
            float d = orthographic ? 1f : local.z;
            if (Mathf.Abs(d) < 1e-6f) d = 1e-6f;
            return new Vector3(0.5f + 0.5f * local.x / (d * half.x), 0.5f + 0.5f * local.y / (d * half.y), local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector2 half = HalfExtents();
            float d = orthographic ? 1f : position.z;
            Vector3 local = new Vector3((position.x - 0.5f) * 2f * half.x * d, (position.y - 0.5f) * 2f * half.y * d, position.z);
            return transform.position + transform.rotation * local;
        }
    }

    public class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public Color color = Color.white;
        public float intensity = 1f;
        public float range = 10f;
        public LightShadows shadows;
        public LightRenderMode renderMode = LightRenderMode.Auto;
        public LightShadowResolution shadowResolution = LightShadowResolution.FromQualitySettings;
        public int shadowCustomResolution = -1;
        public float[] layerShadowCullDistances = new float[32];

        internal struct AttachedBuffer
        {
            internal LightEvent evt;
            internal CommandBuffer buffer;
        }
        internal List<AttachedBuffer> commandBuffers = new List<AttachedBuffer>();

        public void AddCommandBuffer(LightEvent evt, CommandBuffer buffer)
        {
            commandBuffers.Add(new AttachedBuffer { evt = evt, buffer = buffer });
        }

        public void RemoveCommandBuffer(LightEvent evt, CommandBuffer buffer)
        {
            commandBuffers.RemoveAll(b => b.evt == evt && b.buffer == buffer);
        }
    }

    public class Renderer : Component
    {
        private bool isEnabled = true;
        public bool enabled { get { return isEnabled; } set { isEnabled = value; } }
        public bool forceRenderingOff;
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public int sortingOrder;
        // Like the engine, every renderer starts with a default material.
        private Material[] shared = { new Material((Shader)null) { name = "Default-Material", color = Color.white } };
        private bool instanced;
        private MaterialPropertyBlock block;
        private MaterialPropertyBlock[] materialBlocks = new MaterialPropertyBlock[0];

        /// <summary>
        /// True whenever the renderer is enabled and its object is active, unlike Unity, where it
        /// is true only when some camera actually renders the object.
        /// </summary>
        public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }

        public Matrix4x4 localToWorldMatrix { get { return transform.localToWorldMatrix; } }

        public Material[] sharedMaterials
        {
            get { return (Material[])shared.Clone(); }
            set { shared = value != null ? (Material[])value.Clone() : new Material[0]; instanced = false; }
        }

        public Material sharedMaterial
        {
            get { return shared.Length > 0 ? shared[0] : null; }
            set { if (shared.Length == 0) shared = new Material[1]; shared[0] = value; instanced = false; }
        }

        // Like the engine: the first access gives this renderer its own copies of the materials.
        public Material[] materials
        {
            get
            {
                if (!instanced)
                {
                    for (int i = 0; i < shared.Length; i++)
                        if (shared[i] != null) shared[i] = new Material(shared[i]);
                    instanced = true;
                }
                return (Material[])shared.Clone();
            }
            set { sharedMaterials = value; instanced = true; }
        }

        public Material material
        {
            get { Material[] m = materials; return m.Length > 0 ? m[0] : null; }
            set { sharedMaterial = value; instanced = true; }
        }

        /// <summary>
        /// Renderers with no override, such as SpriteRenderer and LineRenderer, report a zero-size
        /// box at the transform position, whereas Unity's bounds enclose what they draw.
        /// </summary>
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            block = properties != null ? properties.Copy() : null;
        }

        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            dest.Clear();
            if (block != null) dest.CopyFrom(block);
        }

        // A block for one material slot, kept apart from the renderer-wide block.
        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex)
        {
            if (materialIndex >= materialBlocks.Length) Array.Resize(ref materialBlocks, materialIndex + 1);
            materialBlocks[materialIndex] = properties != null ? properties.Copy() : null;
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties, int materialIndex)
        {
            properties.Clear();
            if (materialIndex < materialBlocks.Length && materialBlocks[materialIndex] != null) properties.CopyFrom(materialBlocks[materialIndex]);
        }

        // World-space box around the given local bounds.
        internal Bounds WorldBounds(Bounds local)
        {
            Matrix4x4 m = transform.localToWorldMatrix;
            Vector3 c = local.center, e = local.extents;
            Bounds b = new Bounds(m.MultiplyPoint3x4(c), Vector3.zero);
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
                b.Encapsulate(m.MultiplyPoint3x4(c + corner));
            }
            return b;
        }
    }

    public class MeshRenderer : Renderer
    {
        public override Bounds bounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                if (filter == null || filter.sharedMesh == null) return base.bounds;
                return WorldBounds(filter.sharedMesh.bounds);
            }
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        private float[] blendShapeWeights = new float[0];

        public float GetBlendShapeWeight(int index)
        {
            return index >= 0 && index < blendShapeWeights.Length ? blendShapeWeights[index] : 0f;
        }

        public void SetBlendShapeWeight(int index, float value)
        {
            if (index >= blendShapeWeights.Length) Array.Resize(ref blendShapeWeights, index + 1);
            blendShapeWeights[index] = value;
        }

        public override Bounds bounds
        {
            get { return sharedMesh != null ? WorldBounds(sharedMesh.bounds) : base.bounds; }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX;
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        // The engine hands out an instance copy here; this stand-in shares the one mesh.
        public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] positions = new Vector3[0];
        public bool useWorldSpace = true;
        public float widthMultiplier = 1f;

        public int positionCount
        {
            get { return positions.Length; }
            set { Array.Resize(ref positions, Mathf.Max(0, value)); }
        }

        public void SetPosition(int index, Vector3 position) { positions[index] = position; }
        public Vector3 GetPosition(int index) { return positions[index]; }
    }

    public class TrailRenderer : Renderer
    {
        // No trail points are generated, so there is nothing to remove.
        public void Clear() { }
    }

    // Values set on a material or a property block, keyed by Shader.PropertyToID. Kept in a list of
    // structs (not a dictionary) so that Instantiate's field copy gives a copy its own values.
    [Serializable]
    internal class PropertySheet
    {
        internal struct Prop
        {
            internal int id;
            internal object value;
        }

        private List<Prop> props = new List<Prop>();

        internal bool Has(int id) { return props.FindIndex(p => p.id == id) >= 0; }
        internal bool IsEmpty { get { return props.Count == 0; } }
        internal void Clear() { props.Clear(); }

        internal void Set(int id, object value)
        {
            int i = props.FindIndex(p => p.id == id);
            var prop = new Prop { id = id, value = value };
            if (i >= 0) props[i] = prop; else props.Add(prop);
        }

        // A value of another kind stored under the id reads as the default, as when the property is unset.
        internal T Get<T>(int id)
        {
            int i = props.FindIndex(p => p.id == id);
            return i >= 0 && props[i].value is T v ? v : default(T);
        }

        internal void CopyFrom(PropertySheet o)
        {
            foreach (Prop p in o.props) Set(p.id, p.value);
        }
    }

    public class Material : Object
    {
        private static readonly int ColorId = Shader.PropertyToID("_Color");
        private static readonly int MainTexId = Shader.PropertyToID("_MainTex");

        internal PropertySheet props = new PropertySheet();
        private List<string> keywords = new List<string>();
        public Shader shader;
        private int queue = -1;

        public Material(Shader shader)
        {
            this.shader = shader;
            name = string.Empty;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            props.CopyFrom(source.props);
            keywords.AddRange(source.keywords);
            queue = source.queue;
        }

        public int renderQueue
        {
            get { return queue >= 0 ? queue : (shader != null ? shader.renderQueue : 2000); }
            set { queue = value; }
        }

        public Color color { get { return GetColor(ColorId); } set { SetColor(ColorId, value); } }
        public Texture mainTexture { get { return GetTexture(MainTexId); } set { SetTexture(MainTexId, value); } }

        /// <summary>
        /// True only once a value has been set under that id on this material (or on the material
        /// it was copied from), unlike Unity, which answers from the shader's declared properties.
        /// </summary>
        public bool HasProperty(string name) { return props.Has(Shader.PropertyToID(name)); }
        public bool HasProperty(int nameID) { return props.Has(nameID); }

        public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
        public void SetFloat(int nameID, float value) { props.Set(nameID, value); }
        public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
        public float GetFloat(int nameID) { return props.Get<float>(nameID); }

        public void SetInt(string name, int value) { SetInt(Shader.PropertyToID(name), value); }
        public void SetInt(int nameID, int value) { props.Set(nameID, value); }
        public int GetInt(string name) { return GetInt(Shader.PropertyToID(name)); }
        public int GetInt(int nameID) { return props.Get<int>(nameID); }

        public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
        public void SetColor(int nameID, Color value) { props.Set(nameID, value); }
        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
        public Color GetColor(int nameID) { return props.Get<Color>(nameID); }

        public void SetVector(string name, Vector4 value) { SetVector(Shader.PropertyToID(name), value); }
        public void SetVector(int nameID, Vector4 value) { props.Set(nameID, value); }
        public Vector4 GetVector(string name) { return GetVector(Shader.PropertyToID(name)); }
        public Vector4 GetVector(int nameID) { return props.Get<Vector4>(nameID); }

        public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }
        public void SetTexture(int nameID, Texture value) { props.Set(nameID, value); }
        public Texture GetTexture(string name) { return GetTexture(Shader.PropertyToID(name)); }
        public Texture GetTexture(int nameID) { return props.Get<Texture>(nameID); }


        public void EnableKeyword(string keyword) { if (!keywords.Contains(keyword)) keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return keywords.Contains(keyword); }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> byName = new Dictionary<string, Shader>();
        private static readonly PropertySheet globals = new PropertySheet();
        private static readonly HashSet<string> globalKeywords = new HashSet<string>();

        /// <summary>
        /// A settable field here, whereas Unity's Shader.renderQueue is read-only and comes from
        /// the shader source.
        /// </summary>
        public int renderQueue = 2000;

        // Shaders are assets: one object per name, made when first asked for.
        public static Shader Find(string name)
        {
            // Any non-empty name yields a shader here, unlike Unity, which returns null for a name
            // with no shader in the build.
            if (string.IsNullOrEmpty(name)) return null;
            if (!byName.TryGetValue(name, out Shader s))
            {
                s = new Shader();
                s.name = name;
                byName[name] = s;
            }
            return s;
        }

        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
                return id;
            }
        }

        public static void SetGlobalFloat(string name, float value) { globals.Set(PropertyToID(name), value); }
        public static void SetGlobalFloat(int nameID, float value) { globals.Set(nameID, value); }
        public static float GetGlobalFloat(string name) { return globals.Get<float>(PropertyToID(name)); }
        public static float GetGlobalFloat(int nameID) { return globals.Get<float>(nameID); }

        public static void SetGlobalInt(string name, int value) { globals.Set(PropertyToID(name), value); }
        public static void SetGlobalInt(int nameID, int value) { globals.Set(nameID, value); }

        public static void SetGlobalVector(string name, Vector4 value) { globals.Set(PropertyToID(name), value); }
        public static void SetGlobalVector(int nameID, Vector4 value) { globals.Set(nameID, value); }

        public static void SetGlobalColor(string name, Color value) { globals.Set(PropertyToID(name), value); }
        public static void SetGlobalColor(int nameID, Color value) { globals.Set(nameID, value); }
        public static Color GetGlobalColor(string name) { return globals.Get<Color>(PropertyToID(name)); }
        public static Color GetGlobalColor(int nameID) { return globals.Get<Color>(nameID); }

        public static void SetGlobalTexture(string name, Texture value) { globals.Set(PropertyToID(name), value); }
        public static void SetGlobalTexture(int nameID, Texture value) { globals.Set(nameID, value); }

        public static void SetGlobalMatrix(string name, Matrix4x4 value) { globals.Set(PropertyToID(name), value); }
        public static void SetGlobalMatrix(int nameID, Matrix4x4 value) { globals.Set(nameID, value); }

        public static void EnableKeyword(string keyword) { globalKeywords.Add(keyword); }
        public static void DisableKeyword(string keyword) { globalKeywords.Remove(keyword); }
    }

    public sealed class MaterialPropertyBlock
    {
        private readonly PropertySheet props = new PropertySheet();

        public void Clear() { props.Clear(); }

        internal MaterialPropertyBlock Copy()
        {
            var b = new MaterialPropertyBlock();
            b.props.CopyFrom(props);
            return b;
        }

        internal void CopyFrom(MaterialPropertyBlock other) { props.CopyFrom(other.props); }

        public void SetFloat(string name, float value) { props.Set(Shader.PropertyToID(name), value); }
        public void SetFloat(int nameID, float value) { props.Set(nameID, value); }
        public float GetFloat(string name) { return props.Get<float>(Shader.PropertyToID(name)); }
        public float GetFloat(int nameID) { return props.Get<float>(nameID); }

        public void SetInt(string name, int value) { props.Set(Shader.PropertyToID(name), value); }
        public void SetInt(int nameID, int value) { props.Set(nameID, value); }
        public int GetInt(string name) { return props.Get<int>(Shader.PropertyToID(name)); }
        public int GetInt(int nameID) { return props.Get<int>(nameID); }

        public void SetColor(string name, Color value) { props.Set(Shader.PropertyToID(name), value); }
        public void SetColor(int nameID, Color value) { props.Set(nameID, value); }
        public Color GetColor(string name) { return props.Get<Color>(Shader.PropertyToID(name)); }
        public Color GetColor(int nameID) { return props.Get<Color>(nameID); }

        public void SetVector(string name, Vector4 value) { props.Set(Shader.PropertyToID(name), value); }
        public void SetVector(int nameID, Vector4 value) { props.Set(nameID, value); }
        public Vector4 GetVector(string name) { return props.Get<Vector4>(Shader.PropertyToID(name)); }
        public Vector4 GetVector(int nameID) { return props.Get<Vector4>(nameID); }

        public void SetTexture(string name, Texture value) { props.Set(Shader.PropertyToID(name), value); }
        public void SetTexture(int nameID, Texture value) { props.Set(nameID, value); }
        public Texture GetTexture(string name) { return props.Get<Texture>(Shader.PropertyToID(name)); }
        public Texture GetTexture(int nameID) { return props.Get<Texture>(nameID); }
    }

    public static class Graphics
    {
        // Nothing is drawn, so a blit leaves the destination as it is.
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) { }
        /// <summary>
        /// Always false here, whereas Unity returns true when the conversion succeeds.
        /// </summary>
        public static bool ConvertTexture(Texture src, Texture dst) { return false; }
        public static void ExecuteCommandBuffer(CommandBuffer buffer) { }
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { }
    }

    public static class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
    }

    public static class Gizmos
    {
        public static Color color = Color.white;
        public static Matrix4x4 matrix = Matrix4x4.identity;

        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawIcon(Vector3 center, string name) { }
    }

    public static class RenderSettings
    {
        public static bool fog;
        public static Color fogColor = Color.gray;
        public static float fogDensity = 0.01f;
        public static Color ambientLight = Color.black;
        public static Color ambientSkyColor = Color.black;
        public static AmbientMode ambientMode = AmbientMode.Skybox;
        public static Material skybox;
        public static Light sun;
        public static float flareFadeSpeed = 3f;
        public static DefaultReflectionMode defaultReflectionMode = DefaultReflectionMode.Skybox;
    }

    public class ReflectionProbe : Behaviour
    {
        private int renderId;
        public int cullingMask = -1;
        public ReflectionProbeMode mode = ReflectionProbeMode.Baked;
        public ReflectionProbeClearFlags clearFlags = ReflectionProbeClearFlags.Skybox;
        public ReflectionProbeRefreshMode refreshMode = ReflectionProbeRefreshMode.OnAwake;
        public float shadowDistance = 100f;
        public int resolution = 128;
        public Texture customBakedTexture;

        // Returns an id for the (instant, empty) render.
        public int RenderProbe() { return ++renderId; }

        /// <summary>
        /// Always false here, whereas Unity returns true when the blend succeeds.
        /// </summary>
        public static bool BlendCubemap(Texture src, Texture dst, float blend, RenderTexture target) { return false; }
    }

    public class LODGroup : Component
    {
        public LODFadeMode fadeMode;
    }

    public class CullingGroup : IDisposable
    {
        public Camera targetCamera;
        private BoundingSphere[] spheres;
        private int sphereCount;

        public void SetBoundingSpheres(BoundingSphere[] array) { spheres = array; }
        public void SetBoundingSphereCount(int count) { sphereCount = count; }
        public void Dispose() { spheres = null; sphereCount = 0; targetCamera = null; }
    }

    public class WindZone : Component
    {
        public float windMain = 1f;
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
    public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3 }
    public enum DefaultReflectionMode { Skybox = 0, Custom = 1 }
    public enum LightShadowResolution { FromQualitySettings = -1, Low = 0, Medium = 1, High = 2, VeryHigh = 3 }
    public enum ReflectionProbeMode { Baked = 0, Realtime = 1, Custom = 2 }
    public enum ReflectionProbeClearFlags { Skybox = 1, SolidColor = 2 }
    public enum ReflectionProbeRefreshMode { OnAwake = 0, EveryFrame = 1, ViaScripting = 2 }
    public enum TextureDimension { Tex2D = 2, Cube = 4, Tex2DArray = 5 }
    public enum LightEvent { BeforeShadowMap = 0, AfterShadowMap = 1, BeforeScreenspaceMask = 2, AfterScreenspaceMask = 3 }
    public enum BuiltinRenderTextureType { None = 0, CurrentActive = 1, CameraTarget = 2 }

    // A render target name: a builtin target, a property id or a texture.
    public struct RenderTargetIdentifier
    {
        internal BuiltinRenderTextureType type;
        internal int nameID;
        internal Texture texture;

        public RenderTargetIdentifier(BuiltinRenderTextureType type) { this.type = type; nameID = 0; texture = null; }
        public RenderTargetIdentifier(int nameID) { type = BuiltinRenderTextureType.None; this.nameID = nameID; texture = null; }
        public RenderTargetIdentifier(Texture tex) { type = BuiltinRenderTextureType.None; nameID = 0; texture = tex; }

        public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType type) { return new RenderTargetIdentifier(type); }
        public static implicit operator RenderTargetIdentifier(int nameID) { return new RenderTargetIdentifier(nameID); }
        public static implicit operator RenderTargetIdentifier(Texture tex) { return new RenderTargetIdentifier(tex); }
    }

    // Records nothing: with no GPU there is nothing to replay.
    public class CommandBuffer : IDisposable
    {
        public string name = string.Empty;

        public void Clear() { }
        public void SetViewProjectionMatrices(Matrix4x4 view, Matrix4x4 proj) { }
        public void SetGlobalVector(int nameID, Vector4 value) { }
        public void SetGlobalTexture(int nameID, RenderTargetIdentifier value) { }
        public void SetViewport(Rect pixelRect) { }
        public void SetRenderTarget(RenderTargetIdentifier rt) { }
        public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor) { }
        public void DrawRenderer(Renderer renderer, Material material, int submeshIndex, int shaderPass) { }
        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer, FilterMode filter, RenderTextureFormat format) { }
        public void ReleaseTemporaryRT(int nameID) { }
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest) { }
        public void Dispose() { }
    }
}
