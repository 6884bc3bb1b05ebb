/*
 * Drives the full-screen map. Update turns toggle and close input into ToggleShowMap calls, which
 * switch the animator, menu state, blur, delivery list, control prompts and player movement
 * together and raise OnToggleMap. Other code closes the map through the static CloseMap, which
 * reaches the enabled instance via OnForceToggleMap, and pause or inventory events also close it.
 * TeleportLoad is the coroutine used by travel points: it closes the map, sets IsTeleporting to
 * block toggling, and waits for scene loading before releasing input.
 */
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using Lanmevia;
using InControl;
using PlayerPrefsWrapping;
using UnityEngine;
using UnityEngine.UI;

public class MapBehaviour : Lanmevia.Singleton<MapBehaviour>
{
    [UnityEngine.Tooltip("Animator that controls moving the map")]
    public Animator MapAnimator;

    /// <summary>
    /// Remembers whether the delivery list was visible when the map last closed; because it starts
    /// true, the first open shows the list.
    /// </summary>
    private bool wasDeliveryListOpen = true;
    private bool open = false;

    public bool IsOpening { get { return open; } }
    public static bool IsOpen = false;
    public static bool IsTransistioning = false;
    public static bool IsTeleporting = false;

    public GameObject LoadingObject;
    public MapController MapController;

    [SerializeField]
    private GameObject blurPostProcessing;

    #region Sounds

    // Sound FMOD events
    public EventReference EventReferenceMapOpen;
    public EventReference EventReferenceMapClose;

    #endregion Sounds

    #region UI

    // UI texts
    [SerializeField] private GameObject openDeliveryListUI;

    [SerializeField] private GameObject closeDeliveryListUI;

    [SerializeField] private GameObject closeMapUI;

    // Sprites
    [SerializeField] private Image openDeliveryListImage;

    [SerializeField] private Image closeDeliveryListImage;

    [SerializeField] private Image closeMapImage;

    #endregion UI

    public delegate void ForceToggleMapEvent(bool open);
    public delegate void ToggleMapEvent(bool open);

    public static event ForceToggleMapEvent OnForceToggleMap;
    public static event ToggleMapEvent OnToggleMap;

    /// <summary>
    /// Resets to closed on each enable and subscribes ToggleShowMap(bool) to OnForceToggleMap;
    /// OnDisable removes the same handlers and clears the static flags.
    /// </summary>
    private void OnEnable()
    {
        MapAnimator.enabled = true;
        open = false;
        MapAnimator.SetBool("Open", open);
        IsOpen = open;

        OnForceToggleMap += ToggleShowMap;
        CargoDoorHandler.OnInventoryOpen += UpdateMapVisibility;
        GameManager.OnRequestPause += OnPauseRequested;
    }

    private void OnDisable()
    {
        OnForceToggleMap -= ToggleShowMap;
        CargoDoorHandler.OnInventoryOpen -= UpdateMapVisibility;

        open = false;
        IsOpen = false;
        IsTransistioning = false;
        IsTeleporting = false;

        GameManager.OnRequestPause -= OnPauseRequested;

    }

    private void OnPauseRequested(bool wantsToPause)
    {
        if (wantsToPause && IsOpen)
        {
            CloseMap();
        }
    }

    private void UpdateMapVisibility(bool open)
    {
        if (open && IsOpen)
        {
            CloseMap();
        }
    }


    /// <summary>
    /// Every condition must hold: no teleport in progress, no loading screen, no player pause, no
    /// inventory, agenda or arcade game open, and no flow transition shown.
    /// </summary>
    private bool IsToggleAllowed => !IsTeleporting && !UILoadingStreamer.Instance.IsShowing && !GameManager.IsGamePausedByPlayer && !CargoDoorHandler.InventoryOpen && !Lanmevia.Singleton<PlayerAgenda>.Instance.IsOpen && !ArcadeInteractable.IsPlayerPlaying && !Lanmevia.Singleton<GameManager>.Instance.FlowHandler.TransitionShown;
    private void Update()
    {
        // Releasing ToggleMap flips the map either way; releasing CloseMap counts only while
        // IsOpen is set and no transition runs, and it still goes through the toggle. Both are
        // ignored on the intro day.
        if (Singleton<InputManager>.Instance.PlayerInput.MapPlayerActions.ToggleMap.WasReleased ||
            (IsOpen && !IsTransistioning && Singleton<InputManager>.Instance.PlayerInput.MapPlayerActions.CloseMap.WasReleased))
        {
            if (IsToggleAllowed && !TimeManager.Instance.IsIntroDay)
            {
                ToggleShowMap();
            }
        }
    }

    public void UpdateCameras()
    {
    }

    public static void CloseMap()
    {
        // Does nothing when no instance is enabled, since nothing is subscribed then.
        if (OnForceToggleMap != null)
            OnForceToggleMap.Invoke(false);
    }

    public void ToggleShowMap(bool shouldOpen)
    {
        // Requests, including close requests, are dropped while pausing is not allowed or a
        // conversation other than a musing is active.
        if (!GameManager.IsPauseAllowed || (CustomDialogueManager.IsConversationActive && !CustomDialogueManager.IsPlayingMusing))
        {
            return;
        }

        if (open != shouldOpen)
        {
            // Passes the new state, so going from closed to open plays the open sound.
            PlayAudioMapToggle(shouldOpen);
        }

        open = shouldOpen;

        if (open)
        {
            MapController.Cursor.gameObject.SetActive(open);
            LoadingObject.gameObject.SetActive(!open);
            GameManager.IsMenuOpen = true;
            VCPController.SetMenuEnabled();
            // Restores the delivery list to how it was when the map was last closed.
            PlayerManager.Instance.ToggleShowDeliveryList(this.wasDeliveryListOpen);

            SetBlur();

            MapController.UpdateZoomText(open);
        }
        else
        {
            VCPController.SetMenuDisabled();
            GameManager.IsMenuOpen = false;
            // Saves the list's visibility before hiding it, so the next open can restore it.
            this.wasDeliveryListOpen = PlayerManager.Instance.showingDeliveryList;
            PlayerManager.Instance.ToggleShowDeliveryList(false);
            ResetBlur();

            MapController.DisableZoomButtons();
        }
        MapAnimator.SetBool("Open", open);

        ToggleInteractionUIText(open);

        // Player movement input stays off for as long as the map is open.
        PlayerMovementController.AllowInput = !open;

        if (OnToggleMap != null)
            OnToggleMap.Invoke(open);
    }

    private void SetBlur()
    {
        blurPostProcessing.SetActive(true);
    }

    private void ResetBlur()
    {
        blurPostProcessing.SetActive(false);
    }

    private void PlayAudioMapToggle(bool open)
    {
        EventReference playedEvent = open ? EventReferenceMapOpen : EventReferenceMapClose;
        // Volume is the saved MasterVolume preference, defaulting to 1.
        FMODExtensions.PlayOneShot(playedEvent, PlayerPrefsWrapper.GetFloat("MasterVolume", 1));
    }

    private void ToggleShowMap()
    {
        ToggleShowMap(!open);
    }

    private void ToggleLoadingEvent(bool activate)
    {
        // Activation hides the minimap panel and the cursor and closes the map, and IsTeleporting
        // then blocks toggling through IsToggleAllowed. The deactivating call clears it, restores
        // the panel, closes the map again and returns movement input.
        SimpleSingleton<MinimapWaypoint>.Instance.Minimap.Panel.SetActive(!activate);

        if (activate)
        {
            MapController.Cursor.gameObject.SetActive(!activate);
            CloseMap();
        }

        IsTeleporting = activate;
        if (!activate)
        {
            CloseMap();
        }
        PlayerMovementController.AllowInput = !activate;
    }

    /// <summary>
    /// Should be used for fast traveling to wait for the loading screen, else the loading screen will be invisible
    /// </summary>
    public IEnumerator TeleportLoad()
    {
        ToggleLoadingEvent(true);
        GameManager.Instance.VehicleCameraController.mode = CustomCameraController.Mode.SmoothFollow;

        // Yields Yielders.Get(1f) first so the loading screen can appear, then polls once per
        // frame until SceneLoadingProgress reaches 1, and finally resets Streamer.RangeMultiplier
        // to 1.
        yield return Yielders.Get(1f);
        while (SimpleSingleton<PersistentLoadingManager>.Instance.SceneLoadingProgress < 1)
        {
            yield return null;
        }

        ToggleLoadingEvent(false);
        Streamer.RangeMultiplier = 1f;
    }

    /// <summary>
    /// Toggles the UI tiles with information about the controls for the map
    /// </summary>
    public void ToggleInteractionUIText(bool show)
    {
        closeMapUI.SetActive(show);

        bool keyboardBindingsInputAssigned = false;

        // look to see if there is any binding assigned to keyboard input for closeMap action
        if (Singleton<InputManager>.Instance.PlayerInput.MapPlayerActions.CloseMap.Bindings.Count > 0)
        {
            foreach (BindingSource source in Singleton<InputManager>.Instance.PlayerInput.MapPlayerActions.CloseMap.Bindings)
            {
                // Looks for a CloseMap binding of the last input type: a device binding after
                // controller input, a key binding otherwise.
                if (Singleton<InputManager>.Instance.PlayerInput.RebindingActions.LastInputType == BindingSourceType.DeviceBindingSource)
                {
                    if (source as DeviceBindingSource != null)
                    {
                        keyboardBindingsInputAssigned = true;
                    }
                }
                else
                {
                    if (source as KeyBindingSource != null)
                    {
                        keyboardBindingsInputAssigned = true;
                    }
                }
            }
        }

        // check if there is any keyboard binding applied, if so, then use the sprite corresponding to the 'set' key binding
        if (keyboardBindingsInputAssigned)
        {
            closeMapImage.sprite = Singleton<ControllerImageLibrary>.Instance.FindSpriteForPlayerAction(Singleton<InputManager>.Instance.PlayerInput.MapPlayerActions.CloseMap);
        }
        else
        {
            // Without such a binding the ToggleMap sprite is shown instead, since releasing
            // ToggleMap also closes the map.
            closeMapImage.sprite = Singleton<ControllerImageLibrary>.Instance.FindSpriteForPlayerAction(Singleton<InputManager>.Instance.PlayerInput.MapPlayerActions.ToggleMap);
        }

        // Passes the field open, which ToggleShowMap has already set to the new state, so the
        // delivery prompts follow the map.
        UpdateDeliveryListText(open);
    }

    public void UpdateDeliveryListText(bool show = true)
    {
        // With show true, exactly one of the open and close prompts is visible, chosen by whether
        // the list is showing; with show false both are hidden. Both images use the
        // ToggleDeliveryList sprite because that one action opens and closes the list.
        openDeliveryListUI.SetActive(!PlayerManager.Instance.showingDeliveryList & show);
        closeDeliveryListUI.SetActive(PlayerManager.Instance.showingDeliveryList & show);

        openDeliveryListImage.sprite =
            Singleton<ControllerImageLibrary>.Instance.FindSpriteForPlayerAction(Singleton<InputManager>.Instance.PlayerInput.UIPlayerActions.ToggleDeliveryList);
        closeDeliveryListImage.sprite =
            Singleton<ControllerImageLibrary>.Instance.FindSpriteForPlayerAction(Singleton<InputManager>.Instance.PlayerInput.UIPlayerActions.ToggleDeliveryList);
    }
}
