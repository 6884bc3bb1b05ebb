/*
 * Runs a free-flying photo camera. SetState turns it on or off by enabling the component and
 * switching the camera brain, player or vehicle controls, UI and minimap the other way. OnEnable
 * and OnDisable build and remove a temporary depth-of-field volume and cursor state. Each Update
 * reads modifier keys and the mouse to tune speeds, field of view and focus, then copies the focus
 * values into the effect. The camera rotates and flies only while the right button is held, using
 * unscaled time so Space can freeze timeScale at 0 without stopping it.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Lanmevia;

public class PhotoModeCamera : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy; SetState returns early while it is null.
    /// </summary>
    public static PhotoModeCamera Instance;

    public Camera cam;
    public bool enableMovement = true;
    public float lookSpeed = 3f, moveSpeed = 5f, sprintSpeed = 50f;
    [System.NonSerialized]
    public float dofFocusDist = 5f, dofFocalLength = 100f, dofApertureSize = 5.6f;

    /// <summary>
    /// -1 means time was never frozen, so UnFreezeTime leaves timeScale alone until FreezeTime has
    /// stored a real scale.
    /// </summary>
    private float originalTimescale = -1;

    /// <summary>
    /// Flag to indicate that the mouse has been captured by this component.
    /// </summary>
    private bool m_inputCaptured;
    /// <summary>
    /// Tracks the second rotation axis.
    /// </summary>
    private float m_yaw;
    /// <summary>
    /// Tracks the first rotation axis.
    /// </summary>
    private float m_pitch;

    private float deltaTime;
    private static bool cursorWasVisible;
    private bool hasFocus;

    Texture2D blankCursor;

    DepthOfField dofEffect;
    PostProcessVolume dofVolume;

    [System.NonSerialized]
    public bool dofEnabled;

    private bool pauseGame;

    private static bool wasAllowShowMinimap;

    /// <summary>
    /// Static toggle; does nothing until Awake has set Instance. The minimap flag is sampled on
    /// every call and the cursor flag on entering, so they reflect the state before photo mode.
    /// </summary>
    public static void SetState(bool state)
    {
        if (Instance == null) return;

        if (state) cursorWasVisible = Cursor.visible;

        wasAllowShowMinimap = MinimapBehaviour.AllowShowMinimap;

        if (state)
        {
            // Enabling runs OnEnable, which builds the depth-of-field volume and hides the cursor;
            // disabling runs OnDisable, which removes them and restores time.
            Instance.enabled = true;

            GameManager.Instance.cinemachineBrain.enabled = false;

            UserInterfaceManager.Instance.Hide();

            // FadeMinimap is called only when the minimap was allowed; leaving passes the last two
            // values in the reverse order of entering.
            if (wasAllowShowMinimap)
            {
                TimeManager.Instance.FadeMinimap(0.5f, 1f, 0f);
            }
            
            TogglePlayerInput(false);
        }
        else
        {
            Instance.enabled = false;

            GameManager.Instance.cinemachineBrain.enabled = true;

            if (wasAllowShowMinimap)
            {
                TimeManager.Instance.FadeMinimap(0.5f, 0f, 1f);
            }
            
            TogglePlayerInput(true);
        }
    }

    /// <summary>
    /// Switches only the pair that matches playerIsOnFoot at the moment of the call: walking input
    /// and player camera, or vehicle camera and vehicle controller.
    /// </summary>
    public static void TogglePlayerInput(bool value)
    {
        if (GameManager.Instance.playerIsOnFoot)
        {
            PlayerMovementController.AllowInput = value;
            GameManager.Instance.PlayerCameraController.enabled = value;
        }
        else
        {
            GameManager.Instance.VehicleCameraController.enabled = value;
            GameManager.Instance.VehicleController.enabled = value;
        }
    }

    private void Awake()
    {
        Instance = this;
    }

    private void OnEnable()
    {
        fovRect = new Rect(cam.scaledPixelWidth / 2 - 150, cam.scaledPixelHeight / 2, 300, 25);

        hasFocus = true;

        if (blankCursor == null)
        {
            blankCursor = new Texture2D(1, 1, TextureFormat.RGBA32, false);
            blankCursor.SetPixel(0, 0, Color.clear);
            blankCursor.Apply();
        }

        cursorWasVisible = Cursor.visible;
        Cursor.visible = false;

        cam.farClipPlane = 4000;

        dofEffect = ScriptableObject.CreateInstance<DepthOfField>();

        // Override turns the override state on; the value is then forced false, so depth of field
        // stays off until Update copies dofEnabled in. The other parameters are marked overridden
        // so Update's writes take effect.
        dofEffect.enabled.Override(dofEnabled);
        dofEffect.enabled.value = false;
        dofEffect.focusDistance.overrideState = true;
        dofEffect.focalLength.overrideState = true;
        dofEffect.aperture.overrideState = true;
        dofEffect.kernelSize.overrideState = true;

        // Starts from the conversation's depth-of-field settings when that manager exists and
        // holds one; otherwise the current field values are kept.
        if (ConversationManager.HasInstance && ConversationManager.Instance.m_DepthOfField)
        {
            dofFocusDist = ConversationManager.Instance.m_DepthOfField.focusDistance.value;
            dofFocalLength = ConversationManager.Instance.m_DepthOfField.focalLength.value;
            dofApertureSize = ConversationManager.Instance.m_DepthOfField.aperture.value;
        }

        // QuickVolume builds a global volume on the given layer; priority 9999 lets it outrank
        // other volumes there.
        dofVolume = PostProcessManager.instance.QuickVolume(LayerMask.NameToLayer("PostProcessingVolumes"), 9999f, dofEffect);

        StreamingTransform.Instance = transform;
    }

    private void OnDisable()
    {
        ResetCursor();

        if (dofVolume != null)
        {
            RuntimeUtilities.DestroyVolume(dofVolume, true, false);
        }

        if (dofEffect != null)
        {
            Destroy(dofEffect);
        }

        GraphicsRaycast.Cleanup();

        // Restores the scale stored by the last FreezeTime, so leaving photo mode while frozen
        // resumes the game.
        UnFreezeTime();

        StreamingTransform.Instance = null;
    }

    private void OnDestroy()
    {
        Instance = null;
    }

    void OnValidate()
    {
        if (!cam)
        {
            cam = GetComponent<Camera>();
        }
    }

    void OnApplicationFocus(bool focus)
    {
        hasFocus = focus;
    }

    /// <summary>
    /// Unscaled delta is sampled here and in Update, and used by Update for movement, so flying
    /// still works while timeScale is 0.
    /// </summary>
    void FixedUpdate()
    {
        deltaTime = Time.unscaledDeltaTime;
    }

    void Update()
    {
        deltaTime = Time.unscaledDeltaTime;

        if (!hasFocus)
        {
            ResetCursor();

            return;
        }

        if (enableMovement)
        {
            // Any positive timescale is frozen to 0, and 0 is restored to the stored scale.
            if (Input.GetKeyDown(KeyCode.Space))
            {
                if (Time.timeScale > 0)
                {
                    FreezeTime();
                }
                else
                {
                    UnFreezeTime();
                }
            }

            // Alt alone: scroll changes walk and sprint speeds by 3 per scroll unit, and held
            // brackets step focus distance by 0.01 each frame.
            if (Input.GetKey(KeyCode.LeftAlt) && !Input.GetKey(KeyCode.LeftControl))
            {
                moveSpeed += Input.GetAxis("Mouse ScrollWheel") * 3f;
                sprintSpeed += Input.GetAxis("Mouse ScrollWheel") * 3f;

                if (Input.GetKey(KeyCode.LeftBracket))
                {
                    dofFocusDist -= 0.01f;
                }

                if (Input.GetKey(KeyCode.RightBracket))
                {
                    dofFocusDist += 0.01f;
                }
            }

            // Ctrl alone: scroll changes look speed, and brackets step focal length by 0.02 per
            // frame.
            if (Input.GetKey(KeyCode.LeftControl) && !Input.GetKey(KeyCode.LeftAlt))
            {
                lookSpeed += Input.GetAxis("Mouse ScrollWheel") * 1f;

                if (Input.GetKey(KeyCode.LeftBracket))
                {
                    dofFocalLength -= 0.02f;
                }

                if (Input.GetKey(KeyCode.RightBracket))
                {
                    dofFocalLength += 0.02f;
                }
            }

            // Alt and Ctrl together: brackets step aperture by 0.01 per frame.
            if (Input.GetKey(KeyCode.LeftAlt) && Input.GetKey(KeyCode.LeftControl))
            {
                if (Input.GetKey(KeyCode.LeftBracket))
                {
                    dofApertureSize -= 0.01f;
                }

                if (Input.GetKey(KeyCode.RightBracket))
                {
                    dofApertureSize += 0.01f;
                }
            }

            // Alt plus left click sets focus distance to whatever the forward ray hits within 500
            // units; a miss leaves it unchanged.
            if (Input.GetKey(KeyCode.LeftAlt) && Input.GetMouseButton(0) && dofEnabled)
            {
                isFocusHit = GraphicsRaycast.Raycast(cam.transform.position, cam.transform.forward, out focusHit, 500f);

                if (isFocusHit)
                {
                    dofFocusDist = Vector3.Distance(focusHit.point, cam.transform.position);
                }
            }

            // No modifier: scroll zooms, e.g. FOV 60 with a scroll of 0.1 becomes 59, then it is
            // clamped to 15..120.
            if (!Input.GetKey(KeyCode.LeftAlt) && !Input.GetKey(KeyCode.LeftControl))
            {
                cam.fieldOfView -= Input.GetAxis("Mouse ScrollWheel") * 10f;
                cam.fieldOfView = Mathf.Clamp(cam.fieldOfView, 15, 120);
            }
        }

        // Runs even when movement is off, keeping each speed at least 0.1 so scrolling can never
        // stop or reverse movement or look.
        moveSpeed = Mathf.Max(0.1f, moveSpeed);
        sprintSpeed = Mathf.Max(0.1f, sprintSpeed);
        lookSpeed = Mathf.Max(0.1f, lookSpeed);

        // Override the current post processing effect's focus settings
        dofEffect.enabled.value = dofEnabled;
        dofEffect.focusDistance.value = dofFocusDist;
        dofEffect.focalLength.value = dofFocalLength;
        dofEffect.aperture.value = dofApertureSize;

        // Looking and moving happen only while the right button is held; releasing it calls
        // ResetCursor.
        if (Input.GetMouseButton(1))
        {
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
            Cursor.SetCursor(blankCursor, Vector2.zero, CursorMode.ForceSoftware);

            m_yaw = this.transform.eulerAngles.y;
            m_pitch = this.transform.eulerAngles.x;

            float mX = Input.GetAxisRaw("Mouse X");
            float mY = Input.GetAxisRaw("Mouse Y");

            // The modulus operator (%) ensures that the rotation values never go past 360 degrees
            m_yaw = (m_yaw + lookSpeed * mX) % 360f;
            // Example: yaw 350, lookSpeed 3 and mouse X 5 give 365 % 360 = 5. Pitch starts from
            // eulerAngles.x, so looking slightly up reads as about 350 rather than -10.
            m_pitch = (m_pitch - lookSpeed * mY) % 360f;
            this.transform.rotation = Quaternion.AngleAxis(m_yaw, Vector3.up) * Quaternion.AngleAxis(m_pitch, Vector3.right);

            if (enableMovement)
            {
                // Example: delta 0.02, moveSpeed 5 and full forward input move 0.1 units; holding
                // Shift uses sprintSpeed instead.
                float speed = deltaTime * (Input.GetKey(KeyCode.LeftShift) ? sprintSpeed : moveSpeed);

                float vertical = speed * Input.GetAxisRaw("Vertical");
                float horizontal = speed * Input.GetAxisRaw("Horizontal");
                float upDown = speed * ((Input.GetKey(KeyCode.E) ? 1f : 0f) - (Input.GetKey(KeyCode.Q) ? 1f : 0f));

                this.transform.position += (this.transform.forward * vertical) + (this.transform.right * horizontal) + (Vector3.up * upDown);
            }
        }
        else
        {
            ResetCursor();
        }
    }

    void FreezeTime()
    {
        // Stores at most 1, so a scale of 2 comes back as 1.
        originalTimescale = Mathf.Min(1, Time.timeScale);
        Time.timeScale = 0;
    }

    void UnFreezeTime()
    {
        if (originalTimescale > -1)
            Time.timeScale = originalTimescale;
    }

    void ResetCursor()
    {
        // Unlocks and restores the default cursor; it re-shows the cursor only if it was visible
        // before and never hides it.
        Cursor.lockState = CursorLockMode.None;
        Cursor.SetCursor(null, Vector2.zero, CursorMode.ForceSoftware);

        if (cursorWasVisible)
        {
            Cursor.visible = true;
        }
    }

    Rect fovRect;
    bool isFocusHit;
    RaycastHit focusHit;
}
