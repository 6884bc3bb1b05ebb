using System;
using System.Collections;
using System.Collections.Generic;
using Lanmevia;
using InControl;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A single map marker. It is placed from its assigned world transform, counter-scales against the
/// map's zoom, and can be hovered, shown as selected, or confirmed as a travel destination.
/// </summary>
public class MapIconController : MonoBehaviour
{
    [HideInInspector]
    public Transform ScaleParent;

    public GameObject Flag;

    /// The color for which this graphic will fade to when it's deselected by the player.
    public Color ColorDefault = Color.white;

    /// The color for which this graphic will fade to when it's selected by the player.
    public Color ColorSelected = Color.red;

    /// The color for which this graphic will fade to when it's pressed by the player.
    public Color ColorPressed = Color.grey;

    /// UnityEvent that's called when this icon has been selected (or hovered over).
    [HideInInspector]
    public UnityEvent OnIconSelected = new UnityEvent();

    /// UnityEvent that's called when this icon has been deselected.
    [HideInInspector]
    public UnityEvent OnIconDeselected = new UnityEvent();

    /// <summary>
    /// Defining this class allows the <see cref="IconPressedEvent"/> type
    /// to be serialized. It's fine to just reference this type.
    /// </summary>
    [System.Serializable]
    public class IconPressedEvent : UnityEvent<MapIconController>
    { }

    /// UnityEvent that's called when this icon has been pressed.
    [HideInInspector]
    public IconPressedEvent OnIconPressed = new IconPressedEvent();

    /// <summary>
    /// Assigned from outside this class.
    /// </summary>
    [HideInInspector]
    public PointOfInterestIcon MinimapIcon;

    // Icons already have access to the assigned object.
    // We need additional logic to disable this function if
    // a vehicle already has a point of interest assigned.
    [HideInInspector]
    public Transform assignedObject;

    /// <summary>
    /// Compared each frame with assignedObject so the icon repositions whenever the target changes.
    /// </summary>
    private Transform previousObject;

    private RectTransform icon;

    // RectTransform object that's used by the analog stick.
    private RectTransform _cursor;

    private RectTransform cursor
    {
        get
        {
            if (_cursor == null)
            {
                _cursor = Singleton<MapIconManager>.Instance.Cursor;
            }
            return _cursor;
        }
    }

    /// Length of the canvas length and world length.
    public static float CANVAS_LENGTH = 1080.0f;
    /// <summary>
    /// World extent mapped onto the canvas. A world position of 2048 on x lands at 540 on the
    /// canvas, half the canvas length.
    /// </summary>
    private const float WORLD_LENGTH = 4096.0f;

    /// The scalar used to divide the positions than from the center of the world by.
    public static float RelativeScalar
    {
        get
        {
            return WORLD_LENGTH / 2.0f;
        }
    }

    private const float MAP_SCALE = 1.0f;

    /// Whether or not this icon should display its text.
    private bool ShowInfo = false;

    /// Action to display (like assign waypoint, raid).
    protected string ActionText;

    public bool _Debug;

    /// <summary>
    /// Static and shared with MapController, which sets it during zoom lerps. While it is true,
    /// selection is refused and deselection is forced.
    /// </summary>
    public static bool IsZoomActive = false;

    private Image _image;
    public Image Image
    {
        get
        {
            if (_image == null)
            {
                _image = GetComponent<Image>();
            }
            return _image;
        }
    }

    /// Vector that stores the icon's relative location in the scene.
    private Vector3 relativeLocation;

    public string Title;

    public string SubTitle;

    /// <summary>
    /// Allow this icon to be set as the selected tracking point.
    /// </summary>
    public bool AllowTravel;

    /// The default scale value.
    private const float BaseScale = 5;

    /// The factor the scale should shrink per zoom level.
    private const float ScaleFactor = 0.5f;

    /// <summary>
    /// Subscriptions are held from Start until OnDestroy, so they stay active while the object is
    /// disabled.
    /// </summary>
    private void Start()
    {
        MapBehaviour.OnToggleMap += Refresh;
        MapIconManager.OnIconClick += OnSelect;
    }

    private void OnDestroy()
    {
        MapBehaviour.OnToggleMap -= Refresh;
        MapIconManager.OnIconClick -= OnSelect;
    }

    /// <summary>
    /// Falls back to this transform, so the icon marks its own location when nothing is assigned.
    /// </summary>
    private void OnEnable()
    {
        if (assignedObject == null)
        {
            assignedObject = transform;
        }

        if (icon == null)
        {
            // Default to our transform
            icon = (transform as RectTransform);
        }

        CalculateCanvasPos();
    }

    public void Refresh(bool visible)
    {
        CalculateCanvasPos();
    }

    private void Update()
    {
        if (MapBehaviour.IsOpen)
        {
            if (previousObject != assignedObject)
            {
                CalculateCanvasPos();
            }

            if (cursor != null)
            {
                CheckCursorOverlap();
            }

            UpdateScale();
        }
    }

    private void UpdateScale()
    {
        if (ScaleParent != null)
        {
            // The shrink factor is inverse to the parent's scale. At a parent scale of 5, the icon
            // scale is 5 / 5 * 0.5 = 0.5.
            transform.localScale = new Vector3(BaseScale / ScaleParent.localScale.x * ScaleFactor,
                                              BaseScale / ScaleParent.localScale.y * ScaleFactor, 1);
        }
    }

    /// <summary>
    /// Calculates the x and y position on the canvas relative to the center of the world.
    /// </summary>
    private void CalculateCanvasPos()
    {
        if (assignedObject != null)
        {
            Vector3 position = assignedObject.position;

            // Calculates the position from the center of the world.
            relativeLocation = position / RelativeScalar;

            // Determine transform. On some objects, it could
            // be null. To avoid this problem, grab the rect
            // transform.
            if (icon == null)
            {
                // Default to our transform
                icon = (transform as RectTransform);
            }

            // Moves the point between the values -.5f (corner) and (.5f).
            icon.localPosition = new Vector3(relativeLocation.x * (CANVAS_LENGTH / 2.0f),
                                             relativeLocation.z * (CANVAS_LENGTH / 2.0f), 0f);

            previousObject = assignedObject;
        }
    }

    private void CheckCursorOverlap()
    {
        // The action prompt and confirmation work only for a hovered travel icon while the map is
        // not transitioning. Confirmation fires on release, not on press.
        if (!MapBehaviour.IsTransistioning && ShowInfo && AllowTravel)
        {
            Singleton<UserInterfaceManager>.Instance.ShowUIElementPositive(ActionText,
                Singleton<ControllerImageLibrary>.Instance.FindKeyForInput(
                    Singleton<InputManager>.Instance.PlayerInput.Interact));

            if (Singleton<InputManager>.Instance.PlayerInput.Interact.WasReleased)
            {
                OnConfirm();
            }
            return;
        }
    }

    /// <summary>
    /// Called when the icon is selected.
    /// </summary>
    /// <param name="obj">The icon that selected this icon.</param>
    public void OnSelect(GameObject obj)
    {
        // Only handle selection if this icon is the one selected and NOT zooming.
        if (obj == gameObject && !IsZoomActive)
        {
            if (OnIconSelected != null)
            {
                OnIconSelected.Invoke();
            }
            ShowInfo = true;
            StartCoroutine(FadeColor(Image, ColorSelected));
        }
        else
        {
            // Every icon receives every click, so each non-target icon deselects itself.
            OnDeselect(null);
        }
    }

    /// <summary>
    /// Called when a icon is deselected.
    /// </summary>
    /// <param name="obj">Otherwise, the icon that was selected last.</param>
    public void OnDeselect(GameObject obj = null)
    {
        // First case is cursor leaving the icon.
        // Second case is another icon being selected.
        // Third case is map info removal at zooming start (cursor doesn't exit collision, must hide manually).
        if (((obj == null || obj == gameObject) && gameObject.activeInHierarchy) || IsZoomActive)
        {
            ShowInfo = false;

            if (OnIconDeselected != null)
            {
                OnIconDeselected.Invoke();
            }


            // The active autopilot point keeps the selected color after hover ends, which marks
            // the current destination.
            if (gameObject.activeInHierarchy && this != Singleton<AutoPilotManager>.Instance.ActivePoint)
            {
                StartCoroutine(FadeColor(Image, ColorDefault));
            }
            else // If this is the point the player has selected to travel to and the coloration doesn't already indicate as much, bring it back to the traveling color state
            {
                if (this == Singleton<AutoPilotManager>.Instance.ActivePoint && Image.color != ColorSelected)
                {
                    StartCoroutine(FadeColor(Image, ColorSelected));
                }
            }
        }
    }

    public void ForceDeselect()
    {
        // Same logic as the above function but ignores checks
        // because we are disabling the icon
        ShowInfo = false;

        if (OnIconDeselected != null)
        {
            OnIconDeselected.Invoke();
        }

        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(FadeColor(Image, ColorDefault));
        }
        else
        {
            // A disabled object cannot start coroutines, so the fade runs on the GameManager
            // instead.
            Singleton<GameManager>.Instance
                .StartCoroutine(FadeColor(Image, ColorDefault));
        }
    }

    private void OnConfirm()
    {
        if (OnIconPressed != null)
        {
            OnIconPressed.Invoke(this);
        }

        StartCoroutine(FadeColor(Image, ColorPressed));
    }

    /// Coroutine that fades the color of a graphic from its current color to the
    /// target color.
    private IEnumerator FadeColor(Image graphic, Color targetColor)
    {
        // Duration is 0.1 s in unscaled time, so fades still run while the game is paused.
        float i = 0;
        float rate = 1 / DEFAULT_FADE_DURATION;
        Color start = graphic.color;

        // The loop ends once i passes 1, and the final assignment snaps to the exact target color.
        while (i <= 1)
        {
            i += Time.unscaledDeltaTime * rate;
            graphic.color = Color.Lerp(start, targetColor, i);

            yield return null;
        }

        graphic.color = targetColor;
    }

    /// <summary>
    /// Default fade duration.
    /// </summary>
    private const float DEFAULT_FADE_DURATION = 0.1f;
}
