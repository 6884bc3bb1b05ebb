/*
 * Keeps a minimap camera centred over the player or their vehicle and fades its panel in and out
 * around the workday state. It zooms the camera out and enlarges the icons as vehicle speed rises.
 * OnEnable picks the follow target, records the height offset, subscribes to street, address,
 * settings, language, input and day-change events, and registers two Lua functions; OnDisable
 * undoes each of these. Each frame, Update calls ManualUpdate, which moves and rotates the camera
 * rig and runs AutoZoom while the full map is closed and the panel is visible.
 */
using Lanmevia;
using Lanmevia.CommonExtensions.Utility;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using PlayerPrefsWrapping;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class SpriteRendererData
{
    public SpriteRenderer Sprite;
    public Vector3 OriginalScale;
    public float OutOfBoundsScale = 1f;

    public static readonly Vector3 ORIGNAL_SCALE = Vector3.one * 75f;

    public SpriteRendererData()
    {
        this.OriginalScale = ORIGNAL_SCALE;
        if(Sprite != null)
            Sprite.transform.localScale = OriginalScale * 2;
    }

    /// <summary>
    /// Icons start at twice their reference scale. AutoZoom later overwrites this with
    /// OriginalScale times the current icon factor and OutOfBoundsScale.
    /// </summary>
    public SpriteRendererData(SpriteRenderer sprite, Vector3 originalScale)
    {
        Sprite = sprite;
        OriginalScale = originalScale;
        Sprite.transform.localScale = OriginalScale * 2;
    }
}

public class MinimapBehaviour : MonoBehaviour 
{
    /// <summary>
    /// This static gate is shared by every minimap. While it is false, FadeMinimapRoutine refuses
    /// to fade in and disables the pause listener.
    /// </summary>
    public static bool AllowShowMinimap = false;
    [HideInInspector]
    public int lastOrderInLayerPin = 200;

    [Tooltip("Should the script try to find the object with tag \"Player\"")]
    public bool AutoAssignPlayer = true;
    [Tooltip("Panel containing all components of the minimap.")]
    public GameObject Panel;
    public bool FixedRotation = true;
    public Transform FollowTarget;
    private float baseOffset = 90f;

    /// <summary>
    /// The curve is evaluated at the vehicle's km/h speed, and the result is the Lerp factor
    /// between min and max zoom. Mathf.Lerp clamps it, so curve values above 1 act as 1.
    /// </summary>
    [Tooltip("Vehicle speed related to map zoom level. Time is speed from 0 to max. Value is zoom from 0 - 1")]
    public AnimationCurve ZoomSpeedCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 100f));

    public List<SpriteRendererData> Icons = new List<SpriteRendererData>();
    public Image MinimapCompassBorder;

    public GameObject PlayerIcon;
    public float ZoomDuration = 1f;
    public CanvasGroup PanelCanvasGroup;
    List<Transform> children = new List<Transform>();

    public float MinIconScaleFactor = 1f;
    public float MaxIconScaleFactor = 3f;

    public float MinZoom = 125f;
    public float MaxZoom = 600f;
    public float ZoomSpeed = 1f;

    public bool RotatePinIcons = true;

    public Image ImageToggleRotation;
    public Image ImageZoomIn;
    public Image ImageZoomOut;
    public Camera MinimapCamera;
    public EVP.VehicleController Vehicle;
    public float smoothZoom;
    public float smoothIconScale;

    [Tooltip("Value by which to multiply the icon scale when they go out of range and onto the edge of the minimap")]
    public float IconOutOfRangeScalar = .5f;
    [Tooltip("Value by which to multiply the icon scale when they are in range and not on the edge of the minimap")]
    public float IconInRangeScalar = 1f;

    /// <summary>
    /// These hold last frame's smoothed camera size and icon factor. AutoZoom clamps them into the
    /// current ranges before use, so their initial 0 starts at the minimum.
    /// </summary>
    private float previousZoom;
    private float previousIconScale;
    /// <summary>
    /// -1 means no house number is known, so only the street description is shown.
    /// </summary>
    private int lastStreetNumber = -1;
    /// <summary>
    /// The rig's height above the follow target, captured in OnEnable and kept while following.
    /// </summary>
    float offset = 0f;

    public TextMeshProUGUI StreetNameText;
    public LocalizeUI StreetNameTextLocalizer;
    public PauseListener MinimapPauseListener;
    private InControl.BindingSourceType lastBindingSourceType;

    /// <summary>
    /// This only takes account of the player setting,
    /// region behaviour can sitll disable the minimap even
    /// if this returns true;
    /// </summary>
    public bool IsVisible => PanelCanvasGroup.alpha > 0.1f;

    private void Start ()
    {
        // Seeds the smoothed zoom from the camera's current size before the first AutoZoom.
        smoothZoom = MinimapCamera.orthographicSize;
        AutoZoom();
    }

    public void FadeMinimap(float duration, float fromAlpha, float toAlpha)
    {
        // A fade-in only starts during the Workday state; a fade-out starts in any state.
        bool isFadingIn = fromAlpha < toAlpha;
        if(Singleton<GameManager>.Instance.FlowHandler.CurrentState == FlowHandler.State.Workday || !isFadingIn)
        {
            StartCoroutine(FadeMinimapRoutine(duration, fromAlpha, toAlpha));
        }
    }

    public IEnumerator FadeMinimapRoutine(float duration, float fromAlpha, float toAlpha)
    {
        // The pause listener is kept enabled only while the minimap is allowed.
        if(!AllowShowMinimap && MinimapPauseListener != null)
            MinimapPauseListener.enabled = false;
        else if(MinimapPauseListener != null && !MinimapPauseListener.enabled)
            MinimapPauseListener.enabled = true;

        if(toAlpha > 0 && !AllowShowMinimap)
        {
            yield break;
        }
        else if(toAlpha > 0 && AllowShowMinimap)
        {
            MinimapWaypoint.Instance.Minimap.Panel.SetActive(true);
        }
        
        if(PanelCanvasGroup == null)
        {
            PanelCanvasGroup = Panel.GetComponentInParent<CanvasGroup>();
        }
        if(PanelCanvasGroup)
        {
            // The routine snaps alpha to 0 and ends in three cases: an already hidden panel asked
            // to hide, a skipped intro, or any state other than Workday.
            if((PanelCanvasGroup.alpha <= 0 && toAlpha <= 0) || Singleton<GameManager>.Instance.DidSkipIntro || Singleton<GameManager>.Instance.FlowHandler.CurrentState != FlowHandler.State.Workday)
            {
                PanelCanvasGroup.alpha = 0;
                yield break;
            }

            if(TimeManager.FadeDateActive)
            {
                yield return new WaitUntil(() => !TimeManager.FadeDateActive);
            }

            float t = 0.0f;
            // t advances by deltaTime / duration, so a duration of 2 reaches t = 1 after about two
            // seconds of frames.
            float outRate = 1f / (duration);
            while(t < (1.0f))
            {
                t += Time.deltaTime * outRate;
                if(PanelCanvasGroup)
                {
                    // This is rechecked every frame, so leaving the workday or skipping the intro
                    // mid-fade cuts the panel to 0 at once.
                    if((PanelCanvasGroup.alpha <= 0 && toAlpha <= 0) || Singleton<GameManager>.Instance.DidSkipIntro || Singleton<GameManager>.Instance.FlowHandler.CurrentState != FlowHandler.State.Workday)
                    {
                        PanelCanvasGroup.alpha = 0;
                        yield break;
                    }

                    PanelCanvasGroup.alpha = Mathf.Lerp(fromAlpha, toAlpha, t);
                }
                yield return null;
            }
        }
    }

    void UpdateMapPreferences(string key)
    {
        // Only the ShowMinimap and MapRotation keys are handled; any other settings key is
        // ignored.
        if(key == "ShowMinimap")
        {
            Panel.SetActive(PlayerPrefsWrapper.GetInt("ShowMinimap", 1) == 1);
            return;
        }

        if(key == "MapRotation")
        {
            // A stored nonzero MapRotation turns on rotation with the target, so FixedRotation is
            // its inverse.
            FixedRotation = !IsMapRotationPreferenceAllowed();
            return;
        }
    }

    void UpdateLanguage()
    {
        StartCoroutine(UpdateLanguageRoutine());
    }

    IEnumerator UpdateLanguageRoutine()
    {
        //wait to next frame since ui is updated as well
        yield return null;
        StreetNameText.text = currentStreetText;
        StreetNameTextLocalizer.UpdateText(true);
    }

    public void UpdateFollowTarget()
    {
        if(FollowTarget == null)
        {
            if(AutoAssignPlayer)
            {
                // The vehicle's transform is followed while the player is in one, otherwise the
                // player controller's. A target that is already set is kept.
                FollowTarget = Singleton<PlayerManager>.Instance.IsInVehicle ? Singleton<PlayerManager>.Instance.Vehicle.transform : Singleton<PlayerManager>.Instance.PlayerController.transform;
            }
        }
    }
    private void OnEnable()
    {
        // FollowTarget must be set here, because the offset below is taken from its position.
        if(FollowTarget == null)
        {
            if(AutoAssignPlayer)
            {
                FollowTarget = Singleton<PlayerManager>.Instance.IsInVehicle ? Singleton<PlayerManager>.Instance.Vehicle.transform : Singleton<PlayerManager>.Instance.PlayerController.transform;
            }
        }

        // Every subscription here is removed again in OnDisable.
        PlayerManager.OnStreetChanged += UpdateStreetText;
        PlayerManager.OnAddressChanged += UpdateStreetTextNumber;
        SetPlayerPrefs.OnSettingsChanged += UpdateMapPreferences;
        LocalizeUI.OnLanguageChanged.AddListener(UpdateLanguage);
        Singleton<InputTypeBroadcaster>.Instance.LastInputTypeChanged += OnLastInputTypeChanged;
        //get initial offset
        offset = transform.position.y - FollowTarget.position.y;
        UpdateMapPreferences("ShowMinimap");
        UpdateMapPreferences("MapRotation");
        AutoZoom();
        // The panel starts hidden; FadeMinimapRoutine activates it again when a fade-in is
        // allowed.
        Panel.SetActive(false);
        GameTimer.OnNextDay += RefreshZoom;

        // Exposes the motel zoom and the reset to Dialogue System Lua under these names.
        Lua.RegisterFunction("EnableMotelMinimap", this, SymbolExtensions.GetMethodInfo(() => EnableMotelMinimap()));
        Lua.RegisterFunction("ResetMinimap", this, SymbolExtensions.GetMethodInfo(() => ResetMinimap()));
    }

    /// <summary>
    /// Saves the current minimums, then lowers them to the motel values (icon factor 0.3, zoom 30)
    /// so the map can zoom closer. A second call before ResetMinimap saves the motel values
    /// themselves.
    /// </summary>
    void EnableMotelMinimap()
    {
        _previousMinIconScale = MinIconScaleFactor;
        _previousMinZoom = MinZoom;

        MinIconScaleFactor = extraZoomMinIconScale;
        MinZoom = extraZoomMinZoom;
    }

    public void ResetMinimap()
    {
        ResetMinScaleFactor();
        ResetMinZoom();
    }

    void ResetMinScaleFactor()
    {
        // A saved value of -1 means nothing was saved, and the minimum falls back to 1.
        if(_previousMinIconScale > 0)
        {
            MinIconScaleFactor = _previousMinIconScale;
        }
        else
        {
            MinIconScaleFactor = 1;
        }
    }

    void ResetMinZoom()
    {
        if(_previousMinZoom > 0)
        {
            MinZoom = _previousMinZoom;
        }
        else
        {
            // Falls back to DEFAULT_MIN_ZOOM (125) when nothing was saved.
            MinZoom = DEFAULT_MIN_ZOOM;
        }
    }

    /// <summary>
    /// Both arguments are ignored; a new day only triggers one zoom step.
    /// </summary>
    public void RefreshZoom(int day, bool idgaf)
    {
        AutoZoom();
    }

    public bool IsMapRotationPreferenceAllowed()
    {
        return Convert.ToBoolean(PlayerPrefsWrapper.GetInt("MapRotation", 0));
    }

    private void OnDisable()
    {
        // The broadcaster singleton may already be gone at shutdown, so this only unsubscribes
        // while it still exists.
        if(!Singleton<InputTypeBroadcaster>.applicationIsQuitting && Singleton<InputTypeBroadcaster>.HasInstance && Singleton<InputTypeBroadcaster>.Instance != null)
        {
            Singleton<InputTypeBroadcaster>.Instance.LastInputTypeChanged -= OnLastInputTypeChanged;
        }
        PlayerManager.OnStreetChanged -= UpdateStreetText;
        PlayerManager.OnAddressChanged -= UpdateStreetTextNumber;
        SetPlayerPrefs.OnSettingsChanged -= UpdateMapPreferences;
        LocalizeUI.OnLanguageChanged.RemoveListener(UpdateLanguage);
        GameTimer.OnNextDay -= RefreshZoom;
        Lua.UnregisterFunction("EnableMotelMinimap");
        Lua.UnregisterFunction("ResetMinimap");
    }

    private void OnLastInputTypeChanged(InControl.BindingSourceType type)
    {
        // Mouse input never changes the recorded binding source.
        if(type == InControl.BindingSourceType.MouseBindingSource)
        {
            return;
        }

        if(!Singleton<ControllerImageLibrary>.applicationIsQuitting && Singleton<ControllerImageLibrary>.Instance != null && lastBindingSourceType != type)
        {
            lastBindingSourceType = type;
        }
    }

    /// <summary>
    /// The camera's orthographic size, which is half its visible height in world units.
    /// </summary>
    public float Radius => MinimapCamera.orthographicSize;

    /// <summary>
    /// The street argument is ignored; PlayerManager's LastStreet and the last known number are
    /// used instead.
    /// </summary>
    private void UpdateStreetText(Street street)
    {
        UpdateStreetTextStreet(lastStreetNumber, Singleton<PlayerManager>.Instance.LastStreet);
    }

    private void UpdateStreetTextStreet (int nr, Street street)
    {
        // With a number the text is the number, a space and the street description, such as 12
        // followed by the description. With -1 only the description is shown.
        if (nr >= 0)
        {
            currentStreetText = nr + " " + Singleton<PlayerManager>.Instance.LastStreet.Description();
            StreetNameText.text = currentStreetText;
            StreetNameTextLocalizer.UpdateText();
        }
        else
        {
            currentStreetText = street.Description();
            StreetNameText.text = currentStreetText;
            StreetNameTextLocalizer.UpdateText();
        }
    }
    private void UpdateStreetTextNumber(int number)
    {
        // Any negative number is normalised to -1.
        if(number >= 0)
        {
            lastStreetNumber = number;
        }
        else
        {
            lastStreetNumber = -1;
        }
        UpdateStreetTextStreet(lastStreetNumber, Singleton<PlayerManager>.Instance.LastStreet);
    }
    void Update ()
    {
        if (FollowTarget == null)
            return;

        ManualUpdate();
    }

    public void ManualUpdate()
    {
        // The setting is read every frame. When it is 0 the panel is hidden and following stops
        // for that frame.
        if(PlayerPrefsWrapper.GetInt("ShowMinimap", 1) == 0)
        {
            Panel.SetActive(false);
            return;
        }
        // Follows the target in x and z and keeps the height offset captured on enable.
        transform.position = new Vector3(FollowTarget.position.x, FollowTarget.position.y + offset, FollowTarget.position.z);
        if(FixedRotation)
        {
            // Fixed mode holds the rig at baseOffset yaw and the compass border unrotated.
            // Rotating mode adds the target's yaw: a yaw of 30 gives the rig 120 and the border
            // 30.
            transform.rotation = Quaternion.Euler(new Vector3(0, baseOffset, 0));
            MinimapCompassBorder.transform.rotation = Quaternion.identity;
        }
        else
        {
            transform.rotation = Quaternion.Euler(0, FollowTarget.rotation.eulerAngles.y + baseOffset, 0);
            MinimapCompassBorder.transform.rotation = Quaternion.Euler(0, 0, FollowTarget.rotation.eulerAngles.y);
        }

        if(!MapBehaviour.IsOpen && IsVisible)
            AutoZoom();
    }

    void AutoZoom()
    {
        // Clamping first keeps the stored values inside ranges that EnableMotelMinimap or
        // ResetMinimap may have changed.
        previousZoom = Mathf.Clamp(previousZoom, MinZoom, MaxZoom);
        previousIconScale = Mathf.Clamp(previousIconScale, MinIconScaleFactor, MaxIconScaleFactor);
        float deltaTime = Time.deltaTime;

        // Each call moves deltaTime * ZoomSpeed of the way to the target. At 50 fps with ZoomSpeed
        // 1, that is 2% per frame.
        float smoothFactor = deltaTime * ZoomSpeed;

        //Let the system ignore speed for on foot
        float t = Lanmevia.Singleton<GameManager>.Instance.playerIsOnFoot ? 0 : ZoomSpeedCurve.Evaluate(Singleton<PlayerManager>.Instance.Vehicle.SpeedKMPH);

        //get values depending on speed factor and interpolation between min and max values
        float curTargetZoom = Mathf.Clamp(Mathf.Lerp(MinZoom, MaxZoom, t), MinZoom, MaxZoom);
        float curIconScale = Mathf.Clamp(Mathf.Lerp(MinIconScaleFactor, MaxIconScaleFactor, t), MinIconScaleFactor, MaxIconScaleFactor);

        //animate using above smooth factor
        smoothIconScale = Mathf.Lerp(previousIconScale, curIconScale, smoothFactor);
        // With MinZoom 125, MaxZoom 600, t at 1 and a previous size of 125, one 2% step gives 125
        // + 0.02 * 475 = 134.5.
        smoothZoom = Mathf.Lerp(previousZoom, curTargetZoom, smoothFactor);

        //icon scale applying
        foreach(SpriteRendererData data in Icons)
        {
            // Icon scale is smoothed a second time, from the previous factor toward this frame's
            // smoothed factor. The result is multiplied by each icon's OriginalScale and
            // OutOfBoundsScale.
            data.Sprite.transform.localScale = Vector3.Lerp(
                    (data.OriginalScale * previousIconScale) * data.OutOfBoundsScale,
                    (data.OriginalScale * smoothIconScale) * data.OutOfBoundsScale,
                    smoothFactor);
        }

        MinimapCamera.orthographicSize = smoothZoom;

        //save values for next iteration
        previousZoom = smoothZoom;
        previousIconScale = smoothIconScale;
    }

    const float DEFAULT_MIN_ICON_SCALE = 1;
    const float DEFAULT_MIN_ZOOM = 125f;
    
    string currentStreetText;
    /// <summary>
    /// -1 marks that EnableMotelMinimap has saved no minimum.
    /// </summary>
    float _previousMinIconScale = -1;
    float _previousMinZoom = -1;
    float extraZoomMinIconScale = 300f/1000f;
    float extraZoomMinZoom = 30f;

}
