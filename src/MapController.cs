using Lanmevia;
using InControl;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Drives the map screen each frame: zoom steps through the serialized zoomLevels, panning moves
/// the ScrollRect's normalized position, and the on-screen cursor follows mouse or controller
/// input. Zooming and panning never run in the same frame, and panning stays blocked while a zoom
/// coroutine is running.
/// </summary>
public class MapController : MonoBehaviour
{
    /// <summary>
    /// Cursor image drawn on screen.
    /// </summary>
    [Tooltip("Cursor image drawn on screen.")]
    public Image Cursor;

    /// <summary>
    /// Reference to the bounds of the map.
    /// </summary>
    [Tooltip("Reference to the bounds of the map.")]
    public Image MapImage;

    /// <summary>
    /// Canvas group used to mask the entire map.
    /// </summary>
    [Tooltip("Canvas group used to mask the entire map.")]
    public CanvasGroup CanvasGroup;

    /// <summary>
    /// Flag that shows if the map is in a visible state.
    /// </summary>
    private bool IsMapVisible => CanvasGroup != null && CanvasGroup.alpha > 0 && MapBehaviour.IsOpen;

    /// <summary>
    /// Player's future position on the map based on keyboard, mouse,
    /// or controller input.
    /// </summary>
    private Vector3 futurePosition = Vector3.zero;

    /// <summary>
    /// Player's current position on the map.
    /// </summary>
    private Vector3 previousPosition = Vector3.zero;

    /// <summary>
    /// How quick the camera will lerp itself towards its future position.
    /// </summary>
    public float smoothing = 80.0f;

    /// <summary>
    /// The default speed that the player will move.
    /// </summary>
    public float cursorSpeedDefault = 120;

    /// <summary>
    /// Mouse bookkeeping for the cursor. These are declared as Vector3 and initialised from
    /// Vector2.zero, so the z component starts at zero.
    /// </summary>
    private Vector3 moveDelta = Vector2.zero;
    private Vector3 currentMousePosition = Vector2.zero;
    private Vector3 lastMousePosition = Vector2.zero;
    /// <summary>
    /// Scales middle-mouse drag speed inversely with the zoom level's scale. With a scale of 4 and
    /// MousePanSpeed 0.001, the effective speed is 0.001 * 200 / 4 = 0.05.
    /// </summary>
    private float cursorMovementScalar = 200.0f;

    /// <summary>
    /// Reference to the map's hide cursor behaviour.
    /// </summary>
    public static HideCursorInactivity hideCursorInactivity;

    public UnityEngine.UI.ScrollRect ScrollRect;

    public UnityEngine.UI.AspectRatioFitter AspectRatioFitter;

    /// <summary>
    /// ID for the middle mouse button.
    /// </summary>
    public const int MouseID = 2;

    /// <summary>
    /// The last cursor position.
    /// </summary>
    private Vector3 lastCursorPosition;

    /// <summary>
    /// The current device pan speed.
    /// </summary>
    private Vector2 currentDevicePanSpeed = Vector2.zero;

    public RectTransform Content;

    public RectTransform ScrollRectTransform;

    /// <summary>
    /// Flag that's set to true when player wants to zoom.
    /// </summary>
    bool playersWantsZoom = false;

    /// <summary>
    /// The base scale value at level zero.
    /// </summary>
    private const float BaseScale = 4;

    /// <summary>
    /// The factor by which scale decreases on zoom.
    /// </summary>
    private const float ScaleFactor = 0.9f;

    /// <summary>
    /// Registry of map zoom levels.
    /// </summary>
    [SerializeField]
    private MapLerpInfo[] zoomLevels;

    /// <summary>
    /// One preset zoom step. LerpZoomMap overwrites Position at runtime when CenterOnPlayer is set,
    /// so values entered in the inspector for those levels only hold until the first zoom into
    /// them.
    /// </summary>
    [Serializable]
    private class MapLerpInfo
    {
        /// <summary>
        /// The scale of each zoom level.
        /// </summary>
        public Vector3 Scale;

        /// <summary>
        /// The position of each zoom level.
        /// </summary>
        public Vector3 Position;

        /// <summary>
        /// When true, zooming into this level recenters on the player icon, or on the cursor once
        /// the player has moved it.
        /// </summary>
        public bool CenterOnPlayer;

        /// <summary>
        /// The pan speed for the map using the middle mouse button.
        /// </summary>
        public float MousePanSpeed = 0.001f;

        /// <summary>
        /// The device pan speed for the given zoom level.
        /// </summary>
        public float DevicePanSpeed = 0.3f;

        /// <summary>
        /// The device pan lerp value for the given zoom level.
        /// </summary>
        public float DevicePanLerpValue = 0.05f;

        /// <summary>
        /// The keyboard pan speed for the given zoom level.
        /// </summary>
        public float KeyboardPanSpeed = 0.5f;

        /// <summary>
        /// The keyboard pan lerp value for the given zoom level.
        /// </summary>
        public float KeyboardPanLerpValue = 0.05f;
    }

    /// <summary>
    /// The last device (controller, keyboard or mouse) that selected an icon.
    /// </summary>
    private BindingSourceType _lastInputType = BindingSourceType.None;

    private BindingSourceType LastInputType
    {
        get
        {
            return _lastInputType;
        }
    }

    /// <summary>
    /// The game object containing the zoom in reticle.
    /// </summary>
    [SerializeField]
    private GameObject zoomInUI;

    /// <summary>
    /// The game object containing the zoom out reticle.
    /// </summary>
    [SerializeField]
    private GameObject zoomOutUI;

    /// <summary>
    /// Subscribes in Start, but the subscription is removed in OnDestroy, so it lasts for the
    /// object's whole lifetime rather than only while it is enabled.
    /// </summary>
    private void Start()
    {
        Singleton<InputTypeBroadcaster>.Instance.LastInputTypeChanged += OnLastInputTypeChanged;
        // Seeds the mouse delta so the first frame does not see a jump from the origin.
        lastMousePosition = Cursor.transform.position;
    }

    private void OnEnable()
    {
        GameTimer.OnNextDay += OnNextDay;
        MapBehaviour.OnToggleMap += OnToggleMap;
    }

    /// <summary>
    /// Closing the map here restores the mouse cursor and hides the zoom reticles even when the
    /// object is disabled while the map is open.
    /// </summary>
    private void OnDisable()
    {
        GameTimer.OnNextDay -= OnNextDay;
        MapBehaviour.OnToggleMap -= OnToggleMap;

        OnToggleMap(false);
        DisableZoomButtons();

        // Disabling halts any running zoom coroutine, so release its state here.
        if (zoomRoutine != null)
        {
            zoomRoutine = null;
            MapIconController.IsZoomActive = false;
        }
    }

    /// <summary>
    /// Skips unsubscribing during shutdown, when the broadcaster may already be gone and touching
    /// the singleton could recreate it.
    /// </summary>
    private void OnDestroy()
    {
        if (!Singleton<InputTypeBroadcaster>.HasInstance ||
            Singleton<GameManager>.applicationIsQuitting ||
            GameManager.IsQuittingToMenu)
        {
            return;
        }

        Singleton<InputTypeBroadcaster>.Instance.LastInputTypeChanged -= OnLastInputTypeChanged;
    }

    private void OnLastInputTypeChanged(BindingSourceType inputType)
    {
        _lastInputType = inputType;
    }

    /// <summary>
    /// Safe to call during teardown; it does nothing while the game is quitting or returning to the
    /// menu.
    /// </summary>
    public void DisableZoomButtons()
    {
        if (Singleton<GameManager>.applicationIsQuitting ||
            GameManager.IsQuittingToMenu)
        {
            return;
        }

        if (zoomInUI != null)
        {
            zoomInUI.SetActive(false);
        }

        if (zoomOutUI != null)
        {
            zoomOutUI.SetActive(false);
        }
    }

    private void Update()
    {
        // Raycasts are blocked only while the map is actually showing, so an invisible map never
        // swallows clicks.
        CanvasGroup.blocksRaycasts = IsMapVisible;

        // Don't want to show the cursor off to the side of the map
        // when the player can't see it.
        if (IsMapVisible)
        {
            UpdateAspectRatio();
            HandleMapMovement();

            // While a zoom is requested, the cursor is frozen for mouse users but still updated
            // for controller and keyboard users.
            if (!playersWantsZoom || PointerShouldFollowPosition())
            {
                UpdateFutureCursorPosition();
                if (InBounds(futurePosition))
                {
                    ApplyFuturePosition();
                }
            }

            // Counter-scales the cursor against the map's zoom so it keeps a roughly constant
            // on-screen size. With a parent scale of 2, the cursor scale is 4 / 2 * 0.9 = 1.8.
            Cursor.transform.localScale = new Vector3(BaseScale / MapImage.transform.parent.localScale.x * ScaleFactor,
                                                      BaseScale / MapImage.transform.parent.localScale.y * ScaleFactor, 1);
        }
    }

    /// <summary>
    /// Retrieves the aggregated zoom input direction based on the current input source.
    /// </summary>
    /// <returns>Zoom direction: positive for zoom-in, negative for zoom-out.</returns>
    private float GetZoomInput()
    {
        // The scroll wheel gives a signed delta directly. The other devices combine two one-sided
        // actions, so pressing both at once cancels out to zero.
        if (LastInputType == BindingSourceType.MouseBindingSource)
        {
            return Input.mouseScrollDelta.y;
        }

        var actions = Singleton<InputManager>.Instance.PlayerInput.MapPlayerActions;
        var zoomInValue = actions.MapZoomIn.Value;
        var zoomOutValue = -actions.MapZoomOut.Value;
        return zoomInValue + zoomOutValue;
    }

    private void UpdateAspectRatio()
    {
        AspectRatioFitter.aspectRatio = Singleton<CameraManager>.Instance.MainCamera.aspect;
    }

    /// <summary>
    /// Returns early after mouse panning, so DevicePanning never runs in the same frame as it.
    /// </summary>
    private void HandleMapMovement()
    {
        // Poll for map zoom input that is not mouse. Mouse zoom
        // is handled by the scroll wheel.
        float zoomInput = GetZoomInput();

        // Flag that prevents the player from moving the map around
        // while zooming.
        playersWantsZoom = !zoomInput.FastApproximately(0.0f, 0.0001f);

        // Poll for zoom in and out.
        if (playersWantsZoom)
        {
            ZoomCamera(zoomInput);
        }

        // Poll for normal, non-zoom, movement on the map.
        // Stops the panning from working until the zoom is complete.
        // Zooming requires this because moving the transform of the map
        // will cause canvas elements to shift incorrectly.
        else if (!isZoomTrulyActive)
        {
            if (LastInputType == BindingSourceType.MouseBindingSource)
            {
                // Mouse panning replaces device panning entirely for this frame.
                MousePanning();
                return;
            }
            DevicePanning();
        }
    }

    /// <summary>
    /// Captures the current mouse position as the first point to have dragged
    /// from and updates the cursor's speed while middle mouse dragging.
    /// </summary>
    private void MousePanning()
    {
        // On the press frame, the drag anchor is recorded in content space, so the first drag
        // frame yields a zero delta instead of a jump.
        if (Input.GetMouseButtonDown(MouseID))
        {
            var cursorPosition = Input.mousePosition;

            RectTransformUtility.ScreenPointToWorldPointInRectangle(
                GetComponentInChildren<MapScrollRect>().content,
                new Vector2(cursorPosition.x, cursorPosition.y),
                // If Canvas is using Screen Space - Overlay, this should be null.
                null,
                out lastCursorPosition
            );

            // Cancels any leftover keyboard or controller momentum when a drag begins.
            currentDevicePanSpeed = Vector2.zero;
        }

        if (Input.GetMouseButton(MouseID))
        {
            var cursorPosition = Input.mousePosition;
            RectTransformUtility.ScreenPointToWorldPointInRectangle(
                GetComponentInChildren<MapScrollRect>().content,
                new Vector2(cursorPosition.x, cursorPosition.y),
                // If Canvas is using Screen Space - Overlay, this should be null.
                null,
                out Vector3 worldPosition
            );

            // The delta is anchor minus current, so dragging the map right pans the view left,
            // following the pointer.
            Vector2 delta = lastCursorPosition - worldPosition;
            lastCursorPosition = worldPosition;

            PanCamera(delta, zoomLevels[currentZoomLevel].MousePanSpeed *
                (cursorMovementScalar / zoomLevels[currentZoomLevel].Scale.x));
            currentDevicePanSpeed = Vector2.zero;
        }
        else if (currentDevicePanSpeed != Vector2.zero)
        {
            currentDevicePanSpeed = Vector2.Lerp(currentDevicePanSpeed, Vector2.zero,
                zoomLevels[currentZoomLevel].KeyboardPanLerpValue);
            PanCamera(currentDevicePanSpeed, zoomLevels[currentZoomLevel].KeyboardPanSpeed);
        }
    }

    /// <summary>
    /// Allows the player to use a controller or keyboard to pan across
    /// the map.
    /// </summary>
    private void DevicePanning()
    {
        // Controller input uses the device tuning; anything else, including keyboard, uses the
        // keyboard tuning.
        float devicePanSpeed = LastInputType == BindingSourceType.DeviceBindingSource ?
           zoomLevels[currentZoomLevel].DevicePanSpeed : zoomLevels[currentZoomLevel].KeyboardPanSpeed;
        float devicePanLerp = LastInputType == BindingSourceType.DeviceBindingSource ?
            zoomLevels[currentZoomLevel].DevicePanLerpValue : zoomLevels[currentZoomLevel].KeyboardPanLerpValue;

        // Eases toward the stick or key value instead of snapping, which gives acceleration on
        // press and a glide on release.
        currentDevicePanSpeed = Vector2.Lerp(currentDevicePanSpeed,
           Singleton<InputManager>.Instance.PlayerInput.MapPlayerActions.MapPanning.Value, devicePanLerp);
        PanCamera(currentDevicePanSpeed, devicePanSpeed);
    }

    /// <summary>
    /// A new day resets the map to the first zoom level's scale and position. currentZoomLevel
    /// itself is left unchanged.
    /// </summary>
    private void OnNextDay(int _, bool __)
    {
        ResetCameraScale();
    }

    private void OnToggleMap(bool show)
    {
        UpdateZoomText(show);

        // Show the cursor.
        if (!show)
        {
            ShowMouse();
        }
        else // Hide the cursor.
        {
            HideMouse();
        }

        // Reset flag on open.
        if (show)
        {
            // Each time the map opens, zooming centers on the player again until the cursor is
            // moved.
            hasMovedCursor = false;
        }

        if (!show)
        {
            DisableZoomButtons();
        }
    }

    private void ResetCameraScale()
    {
        // With no zoom levels configured there is nothing to reset to.
        if (zoomLevels.Length == 0)
        {
            return;
        }

        var zoomLevel = zoomLevels[0];
        RectTransform trans = MapImage.transform.parent.GetComponent<RectTransform>();
        trans.localScale = zoomLevel.Scale;
        trans.anchoredPosition = zoomLevel.Position;
    }

    /// <summary>
    /// Pans the camera by manipulating the normalized scroll value.
    /// </summary>
    /// <param name="direction">Direction to pan.</param>
    /// <param name="speed">Speed to pan.</param>
    private void PanCamera(Vector2 direction, float speed)
    {
        // Uses unscaled time so panning still works while the game is paused. At the first zoom
        // level, horizontal speed is multiplied by the aspect ratio, so on a 16:9 screen it is
        // about 1.78 times the vertical speed.
        ScrollRect.verticalNormalizedPosition += direction.y * speed * Time.unscaledDeltaTime;
        ScrollRect.horizontalNormalizedPosition += direction.x * speed * Time.unscaledDeltaTime *
            (currentZoomLevel == 0 ? AspectRatioFitter.aspectRatio : 1);

        // Player moved intentionally, continue updating cursor.
        if (direction != Vector2.zero)
        {
            hasMovedCursor = true;
        }
    }

    /// <summary>
    /// Flag that's set to true when the map is zooming in or out.
    /// </summary>
    private bool isZoomTrulyActive => zoomRoutine != null;

    /// <summary>
    /// The routine that lerps the map zoom.
    /// </summary>
    private Coroutine zoomRoutine;

    /// <summary>
    /// The current zoom level the player is at.
    /// </summary>
    private int currentZoomLevel = 0;

    /// <summary>
    /// The duration of the zoom.
    /// </summary>
    [SerializeField]
    private float LerpZoomDuration;


    /// <summary>
    /// Flag that is set to true once the cursor has been moved.
    /// Used for zooming to let the player know where they are looking.
    /// </summary>
    private bool hasMovedCursor = false;

    private RectTransform _cursorRect;

    private RectTransform CursorRect
    {
        get
        {
            if (_cursorRect == null)
            {
                _cursorRect = Cursor.GetComponent<RectTransform>();
            }
            return _cursorRect;
        }
    }

    private RectTransform _mapImageParent;

    private RectTransform MapImageParent
    {
        get
        {
            if (_mapImageParent == null)
            {
                _mapImageParent = MapImage.transform.parent.GetComponent<RectTransform>();
            }
            return _mapImageParent;
        }
    }

    /// <summary>
    /// Inputs with magnitude under 0.05 are ignored, as are inputs while a zoom is already running,
    /// so each press moves exactly one level. At either end of the range nothing starts, but the
    /// zoom text is still refreshed.
    /// </summary>
    private void ZoomCamera(float offset)
    {
        if (Math.Abs(offset) < 0.05f || zoomRoutine != null)
        {
            return;
        }

        currentDevicePanSpeed = Vector2.zero;

        if (offset > 0 && currentZoomLevel < zoomLevels.Length - 1)
        {
            currentZoomLevel++;
            zoomRoutine = StartCoroutine(LerpZoomMap(zoomLevels[currentZoomLevel], LerpZoomDuration));
        }
        else if (offset < 0 && currentZoomLevel > 0)
        {
            currentZoomLevel--;
            zoomRoutine = StartCoroutine(LerpZoomMap(zoomLevels[currentZoomLevel], LerpZoomDuration));
        }

        UpdateZoomText();
    }

    /// <summary>
    /// The reticles only change while MapBehaviour reports it is opening. Zoom-in shows only below
    /// the last level, and zoom-out shows only above level zero.
    /// </summary>
    public void UpdateZoomText(bool shouldShowMap = true)
    {
        if (Singleton<GameManager>.applicationIsQuitting ||
            GameManager.IsQuittingToMenu)
        {
            return;
        }

        if (!shouldShowMap)
        {
            DisableZoomButtons();
            return;
        }

        if (Singleton<MapBehaviour>.Instance.IsOpening)
        {
            if (zoomInUI != null)
            {
                zoomInUI.SetActive(currentZoomLevel < zoomLevels.Length - 1 && shouldShowMap);
            }

            if (zoomOutUI != null)
            {
                zoomOutUI.SetActive(currentZoomLevel > 0 && shouldShowMap);
            }
        }
    }

    /// <summary>
    /// The factor used for linearly lerping zoom levels.
    /// </summary>
    private int lerpScaleFactor = 1;

    /// <summary>
    /// IsZoomActive is a static shared by every icon, and OnDeselect reads it to clear info that
    /// the cursor never exits. It is cleared at 75% of the duration, so icons become selectable
    /// again slightly before the zoom finishes.
    /// </summary>
    private IEnumerator LerpZoomMap(MapLerpInfo lerpInfo, float time)
    {
        // Allow zoom icons to do zoom lerp scaling.
        MapIconController.IsZoomActive = true;
        Singleton<MapIconManager>.Instance.HideInfo(true);

        float totalDeltaTime = 0f;

        //Either go to the player's position, or move to the mouse position.
        if (lerpInfo.CenterOnPlayer)
        {
            if (!hasMovedCursor)
            {
                // Falls back to the vehicle icon when no PlayerIcon exists. One of the two must
                // exist, or the next line throws.
                MapIconController playerIcon = MapImage.transform.GetComponentInChildren<PlayerIcon>();

                // Handle age gate abstractions.
                if (playerIcon == null)
                {
                    playerIcon = MapImage.transform.GetComponentInChildren<PlayerVehicleIcon>();
                }
                RectTransform icon = playerIcon.GetComponent<RectTransform>();
                // Anchors are negated and scaled because centering a child point means moving the
                // parent the opposite way. An icon at (100, 50) with a scale of 2 gives a target
                // of (-200, -100).
                lerpInfo.Position = icon.anchoredPosition;
                lerpInfo.Position.x *= -(lerpInfo.Scale.x);
                lerpInfo.Position.y *= -(lerpInfo.Scale.y);
            }
            else
            {
                lerpInfo.Position = Cursor.GetComponent<RectTransform>().anchoredPosition;
                lerpInfo.Position.x *= -(lerpInfo.Scale.x);
                lerpInfo.Position.y *= -(lerpInfo.Scale.y);
            }
        }

        // Lerps from the current value, not the start, with a growing t, which produces an
        // ease-out. If time is zero or less, the loop is skipped and the final values below are
        // applied at once.
        while (totalDeltaTime / time < 1)
        {
            totalDeltaTime += Time.unscaledDeltaTime;
            MapImageParent.localScale =
                Vector3.Lerp(MapImageParent.localScale, lerpInfo.Scale, totalDeltaTime / time / lerpScaleFactor);
            MapImageParent.anchoredPosition =
                Vector3.Lerp(MapImageParent.anchoredPosition, lerpInfo.Position, totalDeltaTime / time / lerpScaleFactor);

            if (totalDeltaTime / time > (0.75f))
            {
                MapIconController.IsZoomActive = false;
            }
            yield return null;
        }

        // Deal with the lerp rounding.
        MapImageParent.localScale = lerpInfo.Scale;
        MapImageParent.anchoredPosition = lerpInfo.Position;

        MapIconController.IsZoomActive = false;
        // Clearing the routine reference is what lets panning and new zooms resume.
        zoomRoutine = null;
    }

    /// <summary>
    /// Checks if an input vector is within the bounds of the map.
    /// </summary>
    /// <param name="position">The position to check.</param>
    /// <returns>Returns true if the position is in bounds.</returns>
    private bool InBounds(Vector3 position)
    {
        if (MapImage == null)
        {
            return false;
        }
        // The test is done in the scroll view's local space, so the cursor stays inside the
        // visible viewport rather than the whole map.
        return ScrollRectTransform.rect.Contains(ScrollRectTransform.InverseTransformPoint(position));
    }

    /// <summary>
    /// Checks that the user is using a device or keyboard movement input.
    /// </summary>
    /// <returns>Whether or not the active cursor input is a device or keyboard.</returns>
    private bool PointerShouldFollowPosition()
    {
        return Singleton<InputManager>.Instance.PlayerInput != null &&
            (LastInputType == BindingSourceType.DeviceBindingSource ||
             LastInputType == BindingSourceType.KeyBindingSource);
    }

    /// <summary>
    /// Updates the cursor position based on an input device.
    /// </summary>
    private void UpdateFutureCursorPosition()
    {
        // Any frame in which the position changes marks the cursor as moved, which redirects the
        // next center-on-player zoom to the cursor.
        previousPosition = futurePosition;

        if (LastInputType == BindingSourceType.DeviceBindingSource)
        {
            UpdateFuturePositionDevice();
        }
        else
        {
            UpdateFuturePositionMouse();
        }

        if (previousPosition != futurePosition)
        {
            hasMovedCursor = true;
        }
    }

    private void UpdateFuturePositionMouse()
    {
        currentMousePosition = Input.mousePosition;
        moveDelta = currentMousePosition - lastMousePosition;
        lastMousePosition = currentMousePosition;

        // The interpolation factor is deltaTime * 120, which is 1 or more at frame rates of 120
        // fps or lower, so the cursor effectively snaps to the mouse.
        futurePosition = Vector3.Lerp(previousPosition, currentMousePosition,
            Time.unscaledDeltaTime * cursorSpeedDefault);
    }

    /// <summary>
    /// Pins the cursor to the map point under the viewport center. It writes CursorRect directly
    /// and leaves futurePosition untouched.
    /// </summary>
    private void UpdateFuturePositionDevice()
    {
        var trans = (Vector3)MapImage.transform.parent.GetComponent<RectTransform>().anchoredPosition;
        trans /= MapImage.transform.parent.localScale.x;
        trans *= -1;
        CursorRect.anchoredPosition = trans;
    }

    /// <summary>
    /// Clamps diagonal input to unit length so diagonal movement is not faster than straight
    /// movement.
    /// </summary>
    private void UpdateFuturePosition(Vector2 move, float speed)
    {
        Vector3 direction = new(move.x, move.y, 0);

        if (direction.magnitude > 1f)
        {
            direction.Normalize();
        }

        direction *= Time.unscaledDeltaTime * speed;
        futurePosition += direction;
    }

    private void ApplyFuturePosition()
    {
        // For devices we can directly set the normalized position.
        if (LastInputType == BindingSourceType.DeviceBindingSource)
        {
            // UpdateFuturePositionDevice does instant changes that need no smoothing
            return;
        }

        // Steps from the previous target, not the cursor's current position, by at most deltaTime
        // * smoothing per frame.
        Cursor.transform.position = Vector3.MoveTowards(previousPosition, futurePosition,
            Time.unscaledDeltaTime * smoothing);
    }

    public void ShowMouse()
    {
        // Handles successfully finding the script
        if (hideCursorInactivity == null)
        {
            // The lookup is cached in a static field, so it happens once across all map
            // controllers until the found object is destroyed.
            hideCursorInactivity = FindObjectOfType<HideCursorInactivity>();
        }
        if (hideCursorInactivity != null)
        {
            // Only acts when the state differs, to avoid redundant visibility calls each time the
            // map toggles.
            if (HideCursorInactivity.HideCursor || !UnityEngine.Cursor.visible)
            {
                HideCursorInactivity.HideCursor = false;
                hideCursorInactivity.SetMouseVisible(visible: true, lockState: false);
            }
        }
    }

    public void HideMouse()
    {
        if (hideCursorInactivity == null)
        {
            hideCursorInactivity = FindObjectOfType<HideCursorInactivity>();
        }
        if (hideCursorInactivity != null)
        {
            if (!HideCursorInactivity.HideCursor || UnityEngine.Cursor.visible)
            {
                HideCursorInactivity.HideCursor = true;
                hideCursorInactivity.SetMouseVisible(visible: false, lockState: false);
            }

        }
    }
}
