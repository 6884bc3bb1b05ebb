/*
 * Owns one realtime reflection probe and refreshes it on demand. OnEnable registers this component
 * as the shared Instance, creates a 512 cube render texture if none is assigned, adds and
 * configures a probe if the object has none, and subscribes SetQuality to graphics quality
 * changes. Start applies the current quality once. StartUpdating runs a repeating coroutine that
 * renders the probe, and StopUpdating ends it.
 */
using UnityEngine;
using UnityEngine.Rendering;

[ExecuteInEditMode]
public class ReflectionsController : MonoBehaviour
{
    /// <summary>
    /// Returns the cached instance, searching the scene for one whenever the cache is null.
    /// OnEnable overwrites it with the latest enabled component, and OnDestroy clears it.
    /// </summary>
    public static ReflectionsController Instance
    {
        get
        {
            if(_Instance == null)
            {
                _Instance = GameObject.FindObjectOfType<ReflectionsController>();
            }
            return _Instance;
        }
        set
        {
            _Instance = value;
        }
    }
    private static ReflectionsController _Instance;

    public ReflectionProbe probe;
    [Range(0.01f, 4)]
    public float updatesPerSecond = 2;
    public RenderTexture blendedCubemap;

    private Coroutine updateRoutine;

    private void OnEnable()
    {
        Instance = this;
        probe = GetComponent<ReflectionProbe>();
        // An assigned texture is kept as it is; a newly created one is marked DontSave so it is
        // not written into the scene.
        if(blendedCubemap == null)
        {
            blendedCubemap = new RenderTexture(512, 512, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Linear);
            blendedCubemap.dimension = UnityEngine.Rendering.TextureDimension.Cube;
            blendedCubemap.hideFlags = HideFlags.DontSave;
            blendedCubemap.useMipMap = true;
        }

     
    // InitProbe runs only for a probe added here, so an existing probe keeps its own settings.
    if (!probe)
        {
            probe = gameObject.AddComponent<ReflectionProbe>();
            InitProbe();
        }
        GraphicsManager.OnChangeGraphicsQuality += SetQuality;
    }

    private void Start()
    {
        SetQuality();
    }

    private void OnDisable()
    {
        GraphicsManager.OnChangeGraphicsQuality -= SetQuality;
    }
    private void OnDestroy()
    {
        if(blendedCubemap != null && Application.isPlaying)
        {
            Destroy(blendedCubemap);
        }
        Instance = null;
    }

    private void SetQuality()
    {
        if (!GraphicsManager.HasInstance)
            return;

        if (GraphicsManager.applicationIsQuitting)
            return;

        var profile = GraphicsManager.Instance.CurrentProfile;
        var preset = GraphicsManager.Instance.presets[(int)profile.vegetationQuality];
        // None leaves the mask untouched. Sky clears the mask and then sets only BackgroundImage.
        // The other two modes OR their layers onto the current mask, so bits from earlier settings
        // remain; SkyTrees also clears Terrain.
        switch (profile.reflectionMode)
        {
            case GraphicsProfile.ReflectionMode.None:
                return;
            case GraphicsProfile.ReflectionMode.Sky:
                probe.cullingMask = 0;
                probe.cullingMask = probe.cullingMask | 1 << LayerMask.NameToLayer("BackgroundImage");
                break;
            case GraphicsProfile.ReflectionMode.SkyTrees:
                probe.cullingMask = probe.cullingMask | 1 << LayerMask.NameToLayer("Trees");
                probe.cullingMask = probe.cullingMask | 1 << LayerMask.NameToLayer("BackgroundImage");
                probe.cullingMask = (probe.cullingMask) & ~(1 << LayerMask.NameToLayer("Terrain"));
                break;
            case GraphicsProfile.ReflectionMode.SkyTreesTerrain:
                probe.cullingMask = probe.cullingMask | 1 << LayerMask.NameToLayer("Trees");
                probe.cullingMask = probe.cullingMask | 1 << LayerMask.NameToLayer("BackgroundImage");
                probe.cullingMask = probe.cullingMask | 1 << LayerMask.NameToLayer("Terrain");
                break;
        }
    }

    public void StartUpdating()
    {
        updateRoutine = StartCoroutine(UpdateTick());
    }

    public void StopUpdating()
    {
        if (updateRoutine != null)
        {
            StopCoroutine(updateRoutine);
            updateRoutine = null;
        }
    }
    /// <summary>
    /// Each tick renders once, waits 1 / updatesPerSecond seconds (0.5 s at the default of 2) and
    /// then starts a fresh tick. It stores the new handle so StopUpdating halts the newest one.
    /// </summary>
    System.Collections.IEnumerator UpdateTick()
    {
        UpdateReflections();
        yield return new WaitForSeconds(1 / updatesPerSecond);
        updateRoutine = StartCoroutine(UpdateTick());
    }

    /// <summary>
    /// Renders only when the probe is in realtime mode. InitProbe sets refresh to ViaScripting, so
    /// a probe set up that way updates only through this call.
    /// </summary>
    public void UpdateReflections()
    {
        if (probe != null && probe.mode == ReflectionProbeMode.Realtime)
        {
            probe.RenderProbe();
        }
    }

    void InitProbe()
    {
        if (!probe) return;

        probe.clearFlags = ReflectionProbeClearFlags.Skybox;
        probe.cullingMask = 0;
        probe.mode = ReflectionProbeMode.Realtime;
        probe.refreshMode = ReflectionProbeRefreshMode.ViaScripting;
        probe.shadowDistance = 0;
        probe.resolution = 512;
    }
}
