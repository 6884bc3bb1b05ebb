using System.Collections;
using FMODUnity;
using Lanmevia;
using static Lanmevia.EasingFunctions;
using InControl;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering.PostProcessing;

/// <summary>
/// Handles taking and storing photos
/// </summary>
public class PhotoCamera : Singleton<PhotoCamera>
{
    [SerializeField]
    private PostProcessVolume postProcessing = null;
    // The value to allow turning view
    [SerializeField]
    private float lookSpeed = 1f;
    // The value to allow zooming view
    [SerializeField]
    private float zoomSpeed = 0.25f;
    // Duration of the shutter fade
    [SerializeField]
    private float shutterDuration = 0.5f;
    // Property of the clamp value 
    [SerializeField]
    private Vector2 clampVerticalAngle = new Vector3(-35f, 35f);
    // Text showing the photo count
    [SerializeField]
    private TMP_Text photoCounter = null;
    [SerializeField]
    private GameObject focusArea = null;
    // Property of the control tips 
    [SerializeField]
    private GameObject[] ControlTips = null;

    [Header("Tutorial variables")]
    public string photoCameraText;
    public Sprite keyImage;
    public Sprite controllerImage;
    public Sprite controllerImagePS;

    // Property of the tutorial canvas
    public GameObject tutorialCanvas;
    // Property of the text that the canvas holds
    public TextMeshProUGUI canvasText;
    // Localizer of the text that is needed to update the text
    public LocalizeUI canvasTextLocalizer;
    public Image canvasImage;

    [Header("Settings")]
    [SerializeField]
    private CanvasGroup shutterCanvasGroup;

    // Variable that is used for the rotation on the Y-axis
    private float m_yaw;
    // Variable that is used for the rotation on the X-axis
    private float m_pitch;
    // Used to reset to default near clip when the camera is disabled
    private float previousPhotoCameraNearClipPlane;
    // Is the camera enabled
    public static bool enabled;

    public bool IsAllowedPhotoCam
    {
        get { return GameManager.CurrentCampaign == Campaign.Classic && DialogueManager.instance.isConversationActive == false && GameManager.Instance.playerIsOnFoot && DialogueLua.GetVariable(HAS_FOTO_CAMERA_KEY).AsBool && DialogueLua.GetVariable(CURRENT_FOTO_KEY).AsInt < DialogueLua.GetVariable(MAX_FOTO_KEY).AsInt && PlayerManager.Instance.IsHoldingPackage == false && PlayerManager.Instance.IsHoldingItem == false && GameManager.Instance.FlowHandler.CurrentState == FlowHandler.State.Workday && ArcadeInteractable.IsPlayerPlaying == false; }
    }

    #region Constant keys
    private const string HAS_FOTO_CAMERA_KEY = "MeredithWeiss.HasPhotoCamera";
    private const string CURRENT_FOTO_KEY = "MeredithWeiss.CurrentPhoto";
    private const string MAX_FOTO_KEY = "MeredithWeiss.MaxPhoto";
    private const string CURRENT_ROLL_KEY = "MeredithWeiss.CurrentRoll";
    private const string PUT_AWAY_CAMERA_KEY = "PutAwayCamera";
    private const string TAKE_OUT_CAMERA_KEY = "TakeOutCamera";
    #endregion

    #region References
    // Reference to the take photo shoot event
    [SerializeField]
    private EventReference takePhotoEventReference = default;
    // Reference to the prepare photo event
    [SerializeField]
    private EventReference preparePhotoEventReference = default;
    #endregion

    // Key for musing that triggers when photo camera is closed
    private const string PHOTO_MUSING_KEY = "Deliver All Mail Musings";

    // Byte[] that holds the screenshot
    private byte[] screenshot = null;
    // The photo coroutine
    Coroutine photoRoutine = null;

    // Reference to the player's POV
    public Transform playerPOV = null;
    // The position to pivot around
    private Vector3 pivotPoint = Vector3.zero;

    private bool wasAllowShowMinimap = false;

    // The take out camera coroutine
    private Coroutine CameraRoutine = null;

    private float previousWindowaspect = 0f;

    [SerializeField]
    private EaseFunction easeFunction;
    [SerializeField, Range(0, 1)]
    private float zoomLevel = 0;
    [SerializeField]
    public float focusDistance = 0f;
    [SerializeField]
    public float focalLength;
    [SerializeField]
    public float aperture;

    private readonly float photoCameraNearClipPlane = 0.26f;

    [SerializeField]
    private float minFocusDistance = 0.5f;
    [SerializeField]
    private float midFocusDistance = 3.0f;
    [SerializeField]
    private float maxFocusDistance = 6.0f;
    [SerializeField]
    private float minFocalLength = 50.0f;
    [SerializeField]
    private float maxFocalLength = 80.0f;
    [SerializeField]
    private float minAperture = 5.0f;
    [SerializeField]
    private float maxAperture = 15.0f;

    private bool hasShownTutorial;
    private bool hasCompletedTutorial = false;

    private void Update()
    {
        if(GameManager.CurrentCampaign != Campaign.Classic)
            return;

        CheckPhotoCameraTutorial();

        if(photoRoutine == null)
        {
            if(enabled)
            {
                if(InputManager.Instance.PlayerInput.PhotoCameraPlayerActions.PutAwayPhotoCamera.WasReleased && !PlayerMovementController.isDoingAction)
                {
                    SetState(false);
                }
                else
                {
                    CameraMovement();

                    if(InputManager.Instance.PlayerInput.PhotoCameraPlayerActions.TakePhoto.IsPressed)
                    {
                        TakePhoto();
                    }
                    else if(InputManager.Instance.PlayerInput.PhotoCameraPlayerActions.PhotoCameraFocus.Value != 0)
                    {
                        zoomLevel = Mathf.Clamp01(zoomLevel + InputManager.Instance.PlayerInput.PhotoCameraPlayerActions.PhotoCameraFocus.Value * zoomSpeed * Time.deltaTime);
                        ApplyFocus();
                    }
                }
            }
            else
            {
                if(InputManager.Instance.PlayerInput.PhotoCameraPlayerActions.TakeOutPhotoCamera.WasReleased && !PlayerMovementController.isDoingAction && GameManager.IsPauseAllowed && GameManager.IsGamePaused == false)
                {
                    SetState(true);
                }
            }
        }    
    }

    /// <summary>
    /// Handles the camera movement
    /// </summary>
    private void CameraMovement()
    {
        // Get initial Y rotation 
        m_yaw = transform.eulerAngles.y;
        // Get initial X rotation 
        m_pitch = transform.eulerAngles.x;

        // Get the x and y movement input
        m_yaw = (m_yaw + lookSpeed * InputManager.Instance.PlayerInput.CameraPlayerActions.CameraHorizontal * PlayerCameraController.xAxisInvertValue) % 360f;
        // eulerAngles.x is in 0..360, so values above 180 are mapped to negative angles below.
        // This lets the clamp work across the horizon, e.g. 350 becomes -10.
        m_pitch = (m_pitch - lookSpeed * InputManager.Instance.PlayerInput.CameraPlayerActions.CameraVertical * PlayerCameraController.yAxisInvertValue) % 360f;
        if(m_pitch > 180f)
            m_pitch -= 360f;

        // Clamp the vertical angle
        m_pitch = Mathf.Clamp(m_pitch, -clampVerticalAngle.y, -clampVerticalAngle.x);

        // Rotate the camera
        transform.rotation = Quaternion.AngleAxis(m_yaw, Vector3.up) * Quaternion.AngleAxis(m_pitch, Vector3.right);
        // This keeps the camera at its current distance from the pivot along the new forward
        // direction. Because the pivot is set to the POV position, that distance is zero unless
        // the pivot was moved horizontally to the player.
        transform.position = pivotPoint + transform.forward * (pivotPoint - transform.position).magnitude;

        // Rotate the player model
        PlayerManager.Instance.PlayerController.transform.rotation = Quaternion.Euler(PlayerManager.Instance.PlayerController.transform.rotation.eulerAngles.x, transform.rotation.eulerAngles.y, PlayerManager.Instance.PlayerController.transform.rotation.eulerAngles.z);
    }

    /// <summary>
    /// Takes a photo and saves it to disk
    /// </summary>
    private void TakePhoto()
    {
        if(photoRoutine == null)
        {
            // The count is raised before the coroutine starts, so the saved file and the counter
            // use the new number. It also makes IsAllowedPhotoCam false on the last shot, which
            // CheckCameraRoll uses to put the camera away.
            DialogueLua.SetVariable(CURRENT_FOTO_KEY, DialogueLua.GetVariable(CURRENT_FOTO_KEY).AsInt + 1);

            // While photoRoutine is non-null, Update ignores all camera input, so a held TakePhoto
            // button yields one photo per shutter cycle.
            photoRoutine = StartCoroutine(Photo());
            RuntimeManager.PlayOneShotAttached(takePhotoEventReference, gameObject);
        }
    }

    private IEnumerator Photo()
    {
        //disable the canvas
        foreach(GameObject control in ControlTips)
            control.SetActive(false);
        photoCounter.gameObject.SetActive(false);
        focusArea.gameObject.SetActive(false);

        // Wait for graphics to render
        yield return new WaitForEndOfFrame();

        // Create a screenshot
        var height = Screen.height;
        // Crops the capture to at most a 3:2 frame centred horizontally, e.g. 1920x1080 gives
        // width min(1920, 1620) = 1620 and an x offset of 150. Narrower screens keep their full
        // width.
        var width = Mathf.Min(Screen.width, (int)(height * 1.5f));
        
        Texture2D screenshotTexture = new Texture2D(width, height, TextureFormat.RGB24, false);
        // ReadPixels reads the current render target, so this must run after WaitForEndOfFrame or
        // the frame may be incomplete. The hidden tips, counter and focus area stay out of the
        // shot only because they were disabled before that wait.
        screenshotTexture.ReadPixels(new Rect((Screen.width - width) / 2, 0, width, height), 0, 0);
        screenshotTexture.Apply();
        screenshot = screenshotTexture.EncodeToPNG();
        
        // Save the photo
        DataManager.WritePhotoToDisk(screenshot, DialogueLua.GetVariable(CURRENT_ROLL_KEY).AsInt, DialogueLua.GetVariable(CURRENT_FOTO_KEY).AsInt);
        Destroy(screenshotTexture);

        // Enable the canvas again
        if(IsAllowedPhotoCam)
        {
            foreach(GameObject control in ControlTips)
                control.SetActive(true);
        }
        photoCounter.gameObject.SetActive(true);
        focusArea.gameObject.SetActive(true);

        // Fade the camera shutter
        float targetalpha = 0.0f;
        float startalpha = 1;
        shutterCanvasGroup.alpha = startalpha;

        // Set the timescale to zero to show light behind the shutter
        float previousTimescale = Time.timeScale;
        // With timeScale at zero, the fade must advance on unscaled time, or the loop below would
        // never end.
        Time.timeScale = 0.0f;
        UpdatePhotoCounter();

        // Lerp the alpha to simulate a shutter
        float i = 0.0f;
        float rate = (1.0f / shutterDuration);
        // i is the normalized fade progress. With shutterDuration 0.5 the rate is 2, so the fade
        // takes about half a second. A shutterDuration of zero would make the rate infinite and
        // end the fade in one frame.
        while(i <= 1.0f)
        {
            i += Time.unscaledDeltaTime * rate;
            // Once alpha reaches 0.01 or below it stops being lerped. The assignment after the
            // loop snaps it to exactly zero.
            if(shutterCanvasGroup.alpha > 0.01f)
            {
                shutterCanvasGroup.alpha = Mathf.Lerp(startalpha, targetalpha, i);
            }
            yield return null;
        }
        shutterCanvasGroup.alpha = targetalpha;

        // Set the timescale back
        Time.timeScale = previousTimescale;

        // Play the Prepare photo event
        RuntimeManager.PlayOneShotAttached(preparePhotoEventReference, this.gameObject);

        // This runs after the counter was raised, so a full roll closes the camera and starts the
        // musing.
        CheckCameraRoll();

        // Set the photo routine to null
        photoRoutine = null;
    }

    private void CheckCameraRoll()
    {
        if(IsAllowedPhotoCam == false)
        {
            SetState(false, true);
        }
    }

    /// <summary>
    /// Toggles the photo camera
    /// </summary>
    public void TriggerPhotoCamera()
    {
        SetState(!enabled);
    }

    /// <summary>
    /// Sets the photo camera as enabled or disabled
    /// </summary>
    /// <param name="enable">If TRUE, enables the photocamera, otherwise disables it</param>
    /// <param name="triggerMusing">If TRUE, triggers the photo musing when the camera is put away</param>
    public void SetState(bool enable, bool triggerMusing = false)
    {
        //Don't do anything if fading is currently happening
        if(CameraManager.Instance.IsFadeActive || CameraManager.Instance.ActualFadeActive)
            return;

        // Check if the camera is allowed to turn on
        if(!IsAllowedPhotoCam)
            enable = false;

        // Store the minimap show state
        wasAllowShowMinimap = MinimapBehaviour.AllowShowMinimap;

        // If click towards it - put it out
        if(enable && enabled == false)
        {
            CameraRoutine = StartCoroutine(TakeOutCamera());
        }
        // If click towards again - put it back
        else if(enable == false && enabled == true)
        {
            // Set the animatorState
            PlayerManager.Instance.PlayerController.PlayerAnimator.SetTrigger(PUT_AWAY_CAMERA_KEY);
            DisablePhotoCamera();

            // Check if a musing needs to be triggered
            if(triggerMusing)
            {
                CustomDialogueManager.StartMusing(PHOTO_MUSING_KEY);
            }
        }
    }

    /// <summary>
    /// Handles bringing out the camera and changing the appereance of the player
    /// </summary>
    private IEnumerator TakeOutCamera()
    {
        // Take out the camera
        PlayerManager.Instance.PlayerController.PlayerAnimator.SetTrigger(TAKE_OUT_CAMERA_KEY);
        // The frame skip gives the animator time to start the action, so the wait below does not
        // pass at once.
        yield return null;
        yield return new WaitUntil(() => PlayerMovementController.isDoingAction == false);
        UpdatePhotoCounter();

        EnablePhotoCamera();
        CameraMovement();

        // Set the camerstart coroutine to null
        CameraRoutine = null;
    }

    /// <summary>
    /// Enables the photo camera
    /// </summary>
    private void EnablePhotoCamera()
    {
        // Set enable to true
        enabled = true;

        // Disable the intro tutorial  
        if(hasShownTutorial == true)
            RemovePhotoCameraTutorial();
        
        GameManager.Instance.cinemachineBrain.enabled = false;

        // Hide User Interface
        UserInterfaceManager.Instance.Hide();

        // Set the photo aspect ratio and near clip plane
        SetCameraAspectRatio(1.5f);
        // The clip plane is saved here so DisablePhotoCamera can restore it. Calling enable twice
        // without a disable in between would save the photo value instead.
        previousPhotoCameraNearClipPlane = CameraManager.Instance.MainCamera.nearClipPlane;
        CameraManager.Instance.MainCamera.nearClipPlane = photoCameraNearClipPlane;

        //Rotate camera to where player is facing
        transform.rotation = PlayerManager.Instance.PlayerController.PlayerModel.rotation;

        // Reset the movement direction
        PlayerManager.Instance.PlayerController.ResetRoutines();
        PlayerManager.Instance.PlayerController.PlayerModel.localRotation = Quaternion.identity;

        // Enable the post processing to set the profile
        postProcessing.gameObject.SetActive(true);
        // enabled is already true at this point, so the depth of field settings are applied rather
        // than removed.
        ApplyFocus();

        // Turn off minimap
        if(wasAllowShowMinimap)
            TimeManager.Instance.FadeMinimap(0.0f, 1.0f, 0.0f);

        // Enable control tips
        foreach(GameObject control in ControlTips)
            control.SetActive(true);

        // Disable corresponding scripts
        PlayerMovementController.AllowInput = false;
        GameManager.Instance.PlayerCameraController.enabled = false;

        // Turn off the being able to pause like in a dialogue
        GameManager.IsPauseAllowed = false;

        // Set position
        transform.position = playerPOV.position;

        // Set the pivot point accordingly
        pivotPoint = transform.position;
        // Center the pivot point on the player horizontally
        pivotPoint.x = PlayerManager.Instance.ActivePlayer.transform.position.x;
        pivotPoint.z = PlayerManager.Instance.ActivePlayer.transform.position.z;
    }

    /// <summary>
    /// Disables the photo camera
    /// </summary>
    private void DisablePhotoCamera()
    {
        // Set enable to false
        enabled = false;

        GameManager.Instance.cinemachineBrain.enabled = true;

        //Revert camera settings
        SetCameraAspectRatio(previousWindowaspect);
        CameraManager.Instance.MainCamera.nearClipPlane = previousPhotoCameraNearClipPlane;

        // Set it back to its default state
        postProcessing.gameObject.SetActive(false);
        
        // Turn on minimap
        if(wasAllowShowMinimap)
            TimeManager.Instance.FadeMinimap(0.0f, 0.0f, 1.0f);

        // Turn off control tips
        foreach(GameObject control in ControlTips)
            control.SetActive(false);

        // Enable corresponding scripts
        PlayerMovementController.AllowInput = true;
        GameManager.Instance.PlayerCameraController.enabled = true;

        CameraManager.Instance.ResetCamera();

        // Allow pausing again
        GameManager.IsPauseAllowed = true;
    }

    private void SetCameraAspectRatio(float targetaspect)
    {
        // scaleheight below 1 means the window is narrower than the target, so bars go top and
        // bottom. For example, 16:10 (1.6) against 1.5 gives scaleheight 1.067, so the viewport
        // width becomes 0.9375 with x at 0.031.
        previousWindowaspect = (float)Screen.width / (float)Screen.height; // current window aspect ratio
        float scaleheight = previousWindowaspect / targetaspect; // get scale height

        if(scaleheight < 1f)
        {
            Rect rect = CameraManager.Instance.MainCamera.rect;

            rect.width = 1f;
            rect.height = scaleheight;
            rect.x = 0;
            rect.y = (1f - scaleheight) / 2f;

            CameraManager.Instance.MainCamera.rect = rect;
        }
        else // add pillarbox
        {
            float scalewidth = 1f / scaleheight;

            Rect rect = CameraManager.Instance.MainCamera.rect;

            rect.width = scalewidth;
            rect.height = 1f;
            rect.x = (1f - scalewidth) / 2f;
            rect.y = 0;

            CameraManager.Instance.MainCamera.rect = rect;
        }
    }

    private void ApplyFocus()
    {
        // The easing is applied separately to each half of zoomLevel, so focus always passes
        // through 0.5 when zoomLevel is 0.5.
        float focus = Ease(0, 1, zoomLevel, easeFunction);
        if(zoomLevel >= 0.5f)
        {
            focus = Ease(0.5f, 1, (zoomLevel - 0.5f) * 2f, easeFunction);
        }
        else
        {
            focus = Ease(0f, 0.5f, zoomLevel * 2f, easeFunction);
        }

        if(focus <= 0.5f)
        {
            focusDistance = Mathf.Lerp(minFocusDistance, midFocusDistance, focus * 2);
        }
        else
        {
            focusDistance = Mathf.Lerp(midFocusDistance, maxFocusDistance, (focus - 0.5f) * 2);
        }

        // Focal length and aperture both peak at focus 0.5 and fall back toward the minimum at 0
        // and 1, e.g. focus 0.25 gives a focal length of 65 and an aperture of 10. Focus distance
        // instead rises steadily from min to max.
        if(focus <= 0.5f)
        {
            focalLength = Mathf.Lerp(minFocalLength, maxFocalLength, ((focus * 2) - 1) * -1);
        }
        else
        {
            focalLength = Mathf.Lerp(minFocalLength, maxFocalLength, (((focus - 1) * -1 * 2) - 1) * -1);
        }

        if(focus <= 0.5f)
        {
            aperture = Mathf.Lerp(minAperture, maxAperture, focus * 2);
        }
        else
        {
            aperture = Mathf.Lerp(minAperture, maxAperture, ((focus - 1) * -1) * 2);
        }

        if(postProcessing.profile.TryGetSettings(out DepthOfField dof) == false)
        {
            dof = postProcessing.profile.AddSettings<DepthOfField>();
        }

        if(enabled == true && dof != null)
        {
            dof.enabled.Override(true);
            dof.focusDistance.Override(focusDistance);
            dof.focalLength.Override(focalLength);
            dof.aperture.Override(aperture);
        }

        // When the camera is off, the depth of field that was just added is removed again, leaving
        // the shared profile unchanged.
        if(dof != null && enabled == false)
        {
            postProcessing.profile.RemoveSettings(typeof(DepthOfField));
        }
    }

    /// <summary>
    /// Checks all requirements for the photo camera tutorial
    /// </summary>
    public void CheckPhotoCameraTutorial()
    {
        // If not yet tutorial and not in convo
        if(!hasShownTutorial && DialogueManager.isConversationActive == false && hasCompletedTutorial == false && IsAllowedPhotoCam == true)
        {
            // This is checked every frame. It can only run once, because SetPhotoCameraTutorial
            // either marks the tutorial as shown or completes it.
            SetPhotoCameraTutorial();
        }

        // If tutorial has started
        if(hasShownTutorial == true && hasCompletedTutorial == false)
        {
            // Reset text and update it
            canvasText.text = photoCameraText;
            canvasTextLocalizer.UpdateText();
            Color textColor = canvasText.color;
            textColor.a = 1;
            canvasText.color = textColor;

            // Enable the canvas and its graphic
            if(InputManager.Instance.PlayerInput.RebindingActions.LastInputType != BindingSourceType.DeviceBindingSource)
            {
                canvasImage.sprite = keyImage;
            }
            else if(LakeExtensions.GetControllerType() == LakeExtensions.ControllerType.Playstation)
            {
                canvasImage.sprite = controllerImagePS;
            }
            else
            {
                canvasImage.sprite = controllerImage;
            }

            // Enable the canvas image accordingly to allow it to show a canvas
            canvasImage.enabled = true;
            tutorialCanvas.gameObject.SetActive(true);

            // Remove the tutorial if the player is in a vehicle
            if(PlayerManager.Instance.IsInVehicle)
                RemovePhotoCameraTutorial();
        }
    }

    /// <summary>
    /// Sets the tutorial for the photo camera
    /// </summary>
    public void SetPhotoCameraTutorial()
    {
        // Set the tutorial on
        if(TimeManager.Instance.Timer.GameTime.Day <= 5 && GameManager.CurrentCampaign == Campaign.Classic)
        {
            // Text
            canvasText.text = photoCameraText;
            canvasTextLocalizer.UpdateText();
            Color textColor = canvasText.color;
            textColor.a = 1;
            canvasText.color = textColor;

            // Enable the canvas and its graphic
            if(InputManager.Instance.PlayerInput.RebindingActions.LastInputType != BindingSourceType.DeviceBindingSource)
            {
                canvasImage.sprite = keyImage;
            }
            else
            {
                canvasImage.sprite = controllerImage;
            }
            canvasImage.enabled = true;
            tutorialCanvas.gameObject.SetActive(true);

            hasShownTutorial = true;
        }
        // Else, remove the tutorial
        else
        {
            RemovePhotoCameraTutorial();
        }
    }

    /// <summary>
    /// Removes the tutorial for the photo camera
    /// </summary>
    private void RemovePhotoCameraTutorial()
    {
        // Get the intro tutorial and reset tutorial if it is enabled
        IntroTutorial introTutorial = FindObjectOfType<IntroTutorial>();
        if(introTutorial != null && introTutorial.enabled == true)
        {
            introTutorial.ShowUI(introTutorial.TutorialSteps[0]);
        }
        else
        {
            // Hide UI
            tutorialCanvas.gameObject.SetActive(false);
            canvasImage.sprite = null;
            canvasImage.enabled = false;
        }

        // The tutorial counts as completed even when IntroTutorial takes over the UI, so the
        // prompt never reappears.
        hasCompletedTutorial = true;
    }

    private void UpdatePhotoCounter()
    {
        photoCounter.text = string.Format("{0} / {1}", DialogueLua.GetVariable(CURRENT_FOTO_KEY).AsInt, DialogueLua.GetVariable(MAX_FOTO_KEY).AsInt);
    }
}
