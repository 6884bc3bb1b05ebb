/*
 * Keeps Unity's quality settings, shader keywords and shadow distance in line with the active
 * graphics profile. Awake loads the profile asset through Addressables and waits for it. It then
 * sets the quality level from the stored preset and applies the profile. Later preference changes
 * come back through ChangePlayerPrefQualitySetting, which either switches the quality level or
 * reapplies the profile. Each frame the volume stack is evaluated at the camera, and
 * AdjustShadowRange rescales the shadow distance from the sun's rotation and any GraphicsScaler
 * override; the asset is released on destroy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Lanmevia;
using Atmos;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using PlayerPrefsWrapping;
using UnityEngine.Rendering;

#region Packages
using SCDecals;
#endregion

public class GraphicsManager : Singleton<GraphicsManager>
{
    public bool DEBUG;

    [Header("Shadow range multiplier, based on sun angle")]
    [Range(0, 90)]
    public float shadowPullStartAngle = 15.0f;
    [Space]
    public LayerMask volumeLayer;
    /// <summary>
    /// Static and cached: it is fetched from the volume stack once a camera exists, then reused;
    /// its shadowRangeMultiplier scales the shadow distance and minMaxShadowRange clamps it.
    /// </summary>
    public static GraphicsScaler VolumeSettings;
    [Range(0, 90)]
    public float shadowPullEndAngle;
    /// <summary>
    /// Filled from the shadow preset in ApplyQualitySettings; at a low sun the shadow distance is
    /// baseShadowDistance times this value.
    /// </summary>
    private float shadowDistMultiplier;
    /// <summary>
    /// Shadow distance from the current profile; AdjustShadowRange does nothing while it is zero or
    /// below.
    /// </summary>
    private float baseShadowDistance;
    private float angleLerpFactor;
    private float sunAngle;
    private float curShadowDist;

    //To access the GraphicsProfile from Addressable Asset System, first you'll need
    //to Assign the address of the file you made under the Asset Inspector window.
    //Work with the Addressables - Groups window to view and manage the Addressable bundles for your project.
    //Then drag an drop it into the field here. 
    [Header("Addressables - GraphicsProfile AssetReference(s)")]
    public AssetReferenceT<GraphicsProfile> Desktop_GraphicsProfilesAssetReference; //Addressable
    public AssetReferenceT<GraphicsProfile> PS4_GraphicsProfilesAssetReference;    //Addressable
    public AssetReferenceT<GraphicsProfile> PS4Pro_GraphicsProfilesAssetReference; //Addressable
    public AssetReferenceT<GraphicsProfile> PS5_GraphicsProfilesAssetReference;    //Addressable
    public AssetReferenceT<GraphicsProfile> XboxOne_GraphicsProfilesAssetReference;//Addressable
    public AssetReferenceT<GraphicsProfile> XboxOneX_GraphicsProfilesAssetReference;//Addressable
    public AssetReferenceT<GraphicsProfile> XboxSeries_X_GraphicsProfilesAssetReference;//Addressable
    public AssetReferenceT<GraphicsProfile> Switch_HanddHeld_GraphicsProfilesAssetReference;//Addressable
    public AssetReferenceT<GraphicsProfile> Switch_Docked_GraphicsProfilesAssetReference;//Addressable


    [Header("(PC) Loadable presets")]
    public List<GraphicsProfile> profiles = new List<GraphicsProfile>();
    [Header("Pre-defined values for low/medium/high/ultra settings per category")]
    public List<GraphicsPreset> presets = new List<GraphicsPreset>();


    [Header("Consoles")]
    public GraphicsProfile PS4;
    public GraphicsProfile PS4Pro;
    public GraphicsProfile PS5;
	public GraphicsProfile xboxOne;
	public GraphicsProfile xboxOneX;
	public GraphicsProfile xboxSeriesX;
	public GraphicsProfile switchHandheld;
	public GraphicsProfile switchDocked;	
	public bool DebugGUI;

    void OnGUI()
    {
        if (!DebugGUI)
            return;
        // GUI.skin.label is the skin's shared style object, so rich text and the larger font stay
        // set for every other label drawn with it.
        var style = GUI.skin.label;
        style.richText = true;
        style.fontSize = 24;

        GUILayout.Space(10);
        GUILayout.Label("Graphics Profile: " + CurrentProfile.name, style);
        GUILayout.Label("Asset Reference: " + GetGraphicsProfileAssetReference().AssetGUID, style);
        GUILayout.Label($"Quality Level: {QualitySettings.GetQualityLevel()}, {QualitySettings.names[QualitySettings.GetQualityLevel()]}", style);

        var profile = CurrentProfile;

        GUILayout.Label("<b>Presets</b>", style);
        // Each quality enum is cast to int and used as an index into presets, so the list needs
        // one entry per tier, in enum order.
        GUILayout.Label($"Shadow: {presets[(int)profile.shadowQuality].name}", style);
        GUILayout.Label($"Light: {presets[(int)profile.lightQuality].name}", style);
        GUILayout.Label($"Vegetation: {presets[(int)profile.vegetationQuality].name}", style);
        GUILayout.Label($"AtmosLight: {presets[(int)profile.lightQuality].name}", style);
        GUILayout.Label($"Effects: {presets[(int)profile.effectsQuality].name}", style);
        GUILayout.Label($"ContactShadow: {presets[(int)profile.contactShadowQuality].name}", style);
        GUILayout.Label($"TerrainQuality: {presets[(int)profile.terrainQuality].name}", style);
        GUILayout.Label($"VegetationQuality: {presets[(int)profile.vegetationQuality].name}", style);
    }

	public static event QualityChange OnChangeGraphicsQuality;
    public delegate void QualityChange();

    public static bool UsingCustomProfile
    {
        // A preset value of 4 marks custom settings; with nothing stored this reads 0, so the
        // profiles list is used.
        get { return PlayerPrefsWrapper.GetInt("GraphicsQualityPreset", 0) == 4; }
    }

    public GraphicsProfile CurrentProfile
    {
        // Custom mode builds a new profile from the individual settings on every read; otherwise
        // the current quality level is mapped to an index in profiles.
        get { return UsingCustomProfile ? GraphicsProfile.ProfileFromSettings() : profiles[QualityLevels.QualityToIndex(QualityLevels.currentQualityLevel)]; }
    }

    private void Awake()
    {
        if (Instance && DEBUG)
            Debug.Log("Initialized GraphicsManager Instance");

		//Addressable.  Load up profile.
        AssetReference profileRef = GetGraphicsProfileAssetReference();

        Debug.Log("Loading profile with GUID: " + profileRef.AssetGUID, gameObject);

        AsyncOperationHandle<GraphicsProfile> profileHandle = profileRef.LoadAssetAsync<GraphicsProfile>();
        // Blocks until the asset has loaded, before any settings below are applied.
        profileHandle.WaitForCompletion();

        baseShadowDistance = QualitySettings.shadowDistance;
        int currentQualityLevel = (int)QualityLevels.currentQualityLevel;
        // Seeds the value that ListenForQualityChange compares against while the game is paused.
        m_currentQualityLevel = QualitySettings.GetQualityLevel();
        SetPlayerPrefs.OnSettingsChanged += ChangePlayerPrefQualitySetting;
        // Called with the empty default key, which takes the preset branch and sets the quality
        // level before ApplyQualitySettings reads the profile.
        ChangePlayerPrefQualitySetting();
        ApplyQualitySettings();
    }

    void OnEnable()
    {
        GameManager.OnQuitToMenu += OnQuitToMenu;
    }

    void OnDisable()
    {
        GameManager.OnQuitToMenu -= OnQuitToMenu;
    }


    void OnDestroy()
    {
        SetPlayerPrefs.OnSettingsChanged -= ChangePlayerPrefQualitySetting;
        // Pairs with the load in Awake; both go through GetGraphicsProfileAssetReference, so they
        // act on the same reference.
        ReleaseAllAssets();
    }

    void ReleaseAllAssets()
    {
        //TIP: Addresable memory is critical.  Make sure to release when no longer in use.

        AssetReference profileRef = GetGraphicsProfileAssetReference();

        Debug.Log("Releasing profile with GUID: " + profileRef.AssetGUID, gameObject);

        profileRef.ReleaseAsset();
    }




    void OnQuitToMenu()
    {
        Extensions.ResetDontDestroyOnLoad(gameObject);
    }

    public void OnApplicationQuit()
    {
        applicationIsQuitting = true;
        SetPlayerPrefs.OnSettingsChanged -= ChangePlayerPrefQualitySetting;
    }

    void Update()
    {
        if (GameManager.IsGamePaused)
            ListenForQualityChange("GraphicsQualityPreset");

        if (CameraManager.HasInstance)
        {
            // Evaluates the volume stack at the camera's position for volumeLayer, so
            // GraphicsScaler values follow the camera as it moves.
            VolumeManager.instance.Update(CameraManager.Instance.transform, volumeLayer); // I couldn't find how to detect if camera changed since last frame, so we update volume position every frame

            if (!VolumeSettings) // I couldn't find how to detect if camera changed since last frame, so we can only query the volume if it doesn't exist
            {
                VolumeSettings = VolumeManager.instance.stack.GetComponent<GraphicsScaler>();
            }
        }
        AdjustShadowRange();
    }

    public static event QualityChange OnUpdateUI;

    void ChangePlayerPrefQualitySetting(string key = "")
    {
        // An empty key, as from Awake, or the preset key reapplies the whole quality level; keys
        // prefixed GRAPHICS_ only reapply the profile; all other keys are ignored.
        if (string.IsNullOrEmpty(key) || key == "GraphicsQualityPreset")
        {
            // The stored preset is used directly as the Unity quality level index.
            int playerPref = PlayerPrefsWrapper.GetInt("GraphicsQualityPreset", 1);
            SetQualityLevel(playerPref, true);
        }
        else if (key.StartsWith("GRAPHICS_"))
            UpdateQuality();
    }

    void SetQualityLevel(int playerPref, bool applyExpensive)
    {
        QualitySettings.SetQualityLevel(playerPref, true);
        // CurrentProfile is read after the level change, so the profile saved is the one for the
        // new level.
        CurrentProfile.SaveSettings();

        if (OnUpdateUI != null)
            OnUpdateUI();
    }

    public void ForceRefreshUI()
    {
        if (OnUpdateUI != null)
            OnUpdateUI();
    }

    public void ForceSettingsUpdate(string key = "")
    {
        // Listeners are notified before the profile is applied, in the same order as
        // UpdateQuality.
        OnChangeGraphicsQuality?.Invoke();
        ApplyQualitySettings();
    }

    #region Overrides for custom settings

    private int m_currentQualityLevel = 0;

    private void ListenForQualityChange(string key)
    {
        if (key != "GraphicsQualityPreset")
            return;

        // Example: a stored preset of 2 with m_currentQualityLevel at 1 triggers UpdateQuality
        // once; the new value is then recorded, so later frames see no change.
        int newQualityLevel = LakeExtensions.GetPlayerPref("GraphicsQualityPreset");

        if (newQualityLevel != m_currentQualityLevel)
        {
            UpdateQuality();
            if (DEBUG)
                Debug.Log("Quality level changed from: " + m_currentQualityLevel + " to: " + newQualityLevel);
        }
        m_currentQualityLevel = newQualityLevel;
    }
    void UpdateQuality()
    {
        OnChangeGraphicsQuality?.Invoke();

        ApplyQualitySettings();
    }

    #endregion


    public void AdjustShadowRange()
    {
        // A zero or negative base distance skips all adjustment and leaves Unity's shadow distance
        // as it is.
        if (baseShadowDistance <= 0 || baseShadowDistance <= 0)
            return;

        // With no main directional light, the profile's base distance is restored unscaled.
        if (DirectionalLightController.MainLight == null)
        {
            QualitySettings.shadowDistance = baseShadowDistance;
            curShadowDist = baseShadowDistance;
            return;
        }

        // Uses the x component of the rotation quaternion, not an Euler angle, scaled by 100 into
        // an angle-like value.
        sunAngle = DirectionalLightController.MainLight.transform.rotation.x * 100f;
        // Example: start 15, end 0 and a sunAngle of 7.5 give a factor of 0.5; a sunAngle at or
        // below 0 gives 0, and one at or above 15 gives 1.
        angleLerpFactor = Mathf.Clamp01(sunAngle / (shadowPullStartAngle - shadowPullEndAngle));

        // A factor of 0 gives the full multiplied distance and a factor of 1 gives the base
        // distance; base 100, multiplier 2 and factor 0.5 give 150.
        curShadowDist = Mathf.Lerp(baseShadowDistance * shadowDistMultiplier, baseShadowDistance, angleLerpFactor);

        // Volume Manager
        if (VolumeSettings)
        {
            // The volume multiplier is applied after the sun scaling, then the result is clamped
            // to the volume's range: 150 times 1.2 with a range of 50 to 160 gives 160.
            curShadowDist = Mathf.Clamp(curShadowDist * VolumeSettings.shadowRangeMultiplier.value, VolumeSettings.minMaxShadowRange.value.x, VolumeSettings.minMaxShadowRange.value.y);
        }

        QualitySettings.shadowDistance = curShadowDist;
    }

    public void ApplyQualitySettings()
    {
        var profile = CurrentProfile;

        // The shadow quality enum value selects the preset whose multiplier AdjustShadowRange
        // applies.
        var shadowSettings = presets[(int)CurrentProfile.shadowQuality];

        baseShadowDistance = profile.shadowDistance;
        shadowDistMultiplier = shadowSettings.shadowDistMultiplier;

        // When shaderQuality is one of these three values, exactly one keyword ends up enabled;
        // each keyword is explicitly disabled otherwise, so switching tiers leaves none of the
        // others set.
        if (profile.shaderQuality == GraphicsProfile.ShaderQuality.Performance)
            Shader.EnableKeyword("QUALITY_LOW");
        else
            Shader.DisableKeyword("QUALITY_LOW");

        if (profile.shaderQuality == GraphicsProfile.ShaderQuality.Balanced)
            Shader.EnableKeyword("QUALITY_MEDIUM");
        else
            Shader.DisableKeyword("QUALITY_MEDIUM");

        if (profile.shaderQuality == GraphicsProfile.ShaderQuality.Appearance)
            Shader.EnableKeyword("QUALITY_HIGH");
        else
            Shader.DisableKeyword("QUALITY_HIGH");

        // Decal normal rendering is turned off only for the Performance shader tier.
        if (DecalRenderer.Instance != null)
            DecalRenderer.Instance.renderNormals = profile.shaderQuality != GraphicsProfile.ShaderQuality.Performance;

        // When texture filtering is on, anisotropic filtering is forced for all textures;
        // otherwise it is left to each texture's own setting.
        QualitySettings.anisotropicFiltering = profile.textureFiltering ? AnisotropicFiltering.ForceEnable : AnisotropicFiltering.Enable;
        QualitySettings.vSyncCount = PlayerPrefsWrapper.GetInt("EnableVsync", 1);
        // The stored index selects an entry in WindowManager.FpsOptions and defaults to the first
        // option.
        Application.targetFrameRate = WindowManager.FpsOptions[PlayerPrefsWrapper.GetInt("TargetFps", 0)];


        // Shadow resolution is set to VeryHigh on every tier; only the cascade count differs: 0,
        // 2, 2 and 4 from Low to VeryHigh.
        switch (profile.shadowQuality)
        {
            case ShadowResolution.Low:
                QualitySettings.shadowResolution = ShadowResolution.VeryHigh;
                QualitySettings.shadowCascades = 0;
                break;

            case ShadowResolution.Medium:
                QualitySettings.shadowResolution = ShadowResolution.VeryHigh;
                QualitySettings.shadowCascades = 2;
                break;

            case ShadowResolution.High:
                QualitySettings.shadowResolution = ShadowResolution.VeryHigh;
                QualitySettings.shadowCascades = 2;
                break;

            case ShadowResolution.VeryHigh:
                QualitySettings.shadowResolution = ShadowResolution.VeryHigh;
                QualitySettings.shadowCascades = 4;
                break;
        }
    }

    // Returns the valid Asset Reference for the platform
    private AssetReferenceT<GraphicsProfile> GetGraphicsProfileAssetReference()
    {
        // Returns the desktop reference regardless of platform; none of the console references
        // above is selected here.
        return Desktop_GraphicsProfilesAssetReference;
    }


}
