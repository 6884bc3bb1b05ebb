using Lanmevia;
using System.Collections.Generic;
using InControl;
using PlatformFunc;
using PlayerPrefsWrapping;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Manages active player input and receiving <see cref="PlayerActions"/>
/// </summary>
public class InputManager : Singleton<InputManager>
{
    /// <summary>
    /// Created lazily by the PlayerInput getter; HasValidInput reads this field directly so it does
    /// not trigger creation.
    /// </summary>
    private PlayerActions m_PlayerInput;
    
    /// <summary>
    /// Time it takes in seconds for input to be fully reenabled.
    /// </summary>
    private const float PAUSE_INPUT_RECOVERY_MAX_TIME = 0.2f;
 
    /// <summary>
    /// True when Steam Input was initialized successfully; Steam Input is then updated every frame.
    /// </summary>
    private static bool IsInitialized = false;

    public List<LakeActionSet> ActionSets = new List<LakeActionSet>();

    /// <summary>
    /// Time since last pausing.
    /// </summary>
    private float inputRecoveryTimer;

    /// <summary>
    /// Access the player's input structure.
    /// </summary>
    /// <value>The instance.</value>
    public PlayerActions PlayerInput
    {
        get
        {
            if (m_PlayerInput == null)
            {
                // First access builds defaults and then overlays any saved "Bindings" entries from
                // prefs.
                m_PlayerInput = PlayerActions.CreateBindings();
            }

            return m_PlayerInput;
        }
        private set
        {
            m_PlayerInput = value;
        }
    }

    public bool HasValidInput => m_PlayerInput != null;

    /// <summary>
    /// Deadzone bounds as fractions of axis travel, 0.1 to 0.9 by default.
    /// </summary>
    public float DeadzoneVerticalLower = 0.1f;
    public float DeadzoneVerticalUpper = 0.9f;
    public float DeadzoneHorizontalLower = 0.1f;
    public float DeadzoneHorizontalUpper = 0.9f;
    [Tooltip("Minimum amount of mouse movement (delta) needed to register")]
    public float DeadzoneVerticalMinMouseDelta = 1f;
    
    protected InputManager()
    {
    }

    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Rebuilds all action sets from defaults. Rebind buttons drop their listeners first so they do
    /// not keep references to sets about to be destroyed.
    /// </summary>
    public void ResetToDefault()
    {
        ControlsRebindWindow controlRebindWindow = FindObjectOfType<ControlsRebindWindow>();
        if (controlRebindWindow != null)
        {
            foreach (var kvpRebindButtons in controlRebindWindow.rebindButtons)
            {
                foreach (var rebindButton in kvpRebindButtons.Value)
                {
                    rebindButton.RemoveListeners();
                }
            }
        }

        PlayerInput.Reset();
        m_PlayerInput.Destroy();
        
        foreach (var set in ActionSets)
        { 
            // Sets whose UserData equals the None group description are skipped for reset and
            // destroy but are still removed from the list by Clear below.
            if (set.UserData != LakeExtensions.PlayerActionGroup.None.Description().ToString())
            {
                set.Reset();
                set.Destroy();
            }
        }
        
        // Must be cleared before CreateWithDefaultBindings, because each new set adds itself to
        // this list in its constructor.
        ActionSets.Clear();

      

        PlayerInput = PlayerActions.CreateWithDefaultBindings();
        PlayerActions.CreateListenOptions(PlayerInput);

        // Subscribes the broadcaster to InControl's static event again after the sets were
        // rebuilt.
        InputTypeBroadcaster.Instance.SubscribeToLastInputTypeChanged();
        InputModuleActionAdapter inputModuleActionAdapter = FindObjectOfType<InputModuleActionAdapter>();

        if (inputModuleActionAdapter)
        {
            inputModuleActionAdapter.UpdateInputModule();
        }
        else
        {
            Debug.LogError("Unable to update UI bindings", gameObject);
        }
    }

    // Update is called once per frame
    void Update()
    {
        // RunFrame is called only when both the platform layer and SteamInput.Init succeeded in
        // OnEnable.
        if (PlatformFunctionality.Initialized && IsInitialized)
        {
            SteamInput.RunFrame();
        }
        
        // Timer stays at zero for the whole pause and counts up only after unpausing; with the 0.2
        // s limit, input is blocked for roughly the first 0.2 s of play, e.g. about 12 frames at
        // 60 fps.
        if (GameManager.IsGamePausedByPlayer || GameManager.IsGamePaused)
        {
            inputRecoveryTimer = 0f;
        }
        else
        {
            inputRecoveryTimer += Time.deltaTime;
        }
    }
    
    /// <summary>
    /// Lets callers restart the 0.2 s input block without a pause.
    /// </summary>
    public void ResetCooldown()
    {
        inputRecoveryTimer = 0f;
    }
   
    /// <summary>
    /// returns true if unpausing has occurred recently and player input should be blocked.
    /// </summary>
    public bool IsCooldownActive => inputRecoveryTimer < PAUSE_INPUT_RECOVERY_MAX_TIME;
    
    /// <summary>
    /// OnEnable is called when the object becomes enabled and active.
    /// https://docs.unity3d.com/ScriptReference/MonoBehaviour.OnEnable.html
    /// </summary>
    private void OnEnable()
    {
        GameManager.OnQuitToMenu += HandleQuitToMenu;
        InControl.InputManager.OnDeviceDetached += OnDeviceDetached;

        if (PlatformFunctionality.Initialized)
        {
            IsInitialized = SteamInput.Init();
        }
    }

    /// <summary>
    /// A controller disconnect pauses the game, but only when it is running, not already paused,
    /// and the active scene build index is above 1.
    /// </summary>
    private void OnDeviceDetached(InputDevice device)
    {
        if (!GameManager.IsGamePaused && GameManager.IsGameStarted)
        {
            //Skip pausing when in the game start scene
            if (SceneManager.GetActiveScene().buildIndex > 1)
            {
                Lanmevia.Singleton<GameManager>.Instance.PauseGame(true);
            }
        }
    }
    private void OnDisable()
    {
        // Goes through the property, so if no input was ever created one is built here just to be
        // destroyed.
        PlayerInput.Destroy();
        ActionSets.Clear();
        GameManager.OnQuitToMenu -= HandleQuitToMenu;
        InControl.InputManager.OnDeviceDetached -= OnDeviceDetached;
    }

    private void HandleQuitToMenu()
    {
        // Returns the object to the scene so it is unloaded with the menu transition.
        this.gameObject.ResetDontDestroyOnLoad();
    }

    private void OnApplicationQuit()
    {
        // Flushes prefs on quit so bindings written via SetString are kept.
        PlayerPrefsWrapper.Save();
    }


}
