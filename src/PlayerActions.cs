using Lanmevia;
using InControl;
using PlayerPrefsWrapping;
using static LakeExtensions;
/// <summary>
/// A set of <see cref="PlayerAction"/> s describing the player's inputs.
/// </summary>
public class PlayerActions : LakeActionSet
{
    public PlayerAction WalkForward;
    public PlayerAction WalkBackward;
    public PlayerAction WalkLeft;
    public PlayerAction WalkRight;
    public PlayerTwoAxisAction Walk;
    public PlayerAction SprintModifier;
    public PlayerAction Interact;
    public PlayerAction EnterVehicle;
    public GhostBlastersPlayerActions GhostBlastersPlayerActions;
    public VehiclePlayerActions VehiclePlayerActions;
    public PhotoCameraPlayerActions PhotoCameraPlayerActions;
    public InventoryPlayerActions InventoryPlayerActions;
    public MapPlayerActions MapPlayerActions;
    public CameraPlayerActions CameraPlayerActions;
    public UIPlayerActions UIPlayerActions;
    public DialogPlayerActions DialogPlayerActions;
    public InputModuleActionAdapter.InputModuleActions UIActions;
    public RebindingPlayerActions RebindingActions;
    /// <summary>
    /// Key to exit the listening state.<br/>
    /// Key.Escape is not accepted as a valid keybinding!
    /// </summary>
    public const Key StopListeningForBindingsKey = Key.Escape;
    
    /// <summary>
    /// Helper property indicates if any input was received this frame
    /// (Input.anyKey didn't account for mouse movement).
    /// </summary>
    public bool HasInput => 
        UnityEngine.Input.anyKey ||
        Lanmevia.Singleton<InputManager>.Instance.PlayerInput.Walk.Value != UnityEngine.Vector2.zero ||
        Lanmevia.Singleton<InputManager>.Instance.PlayerInput.CameraPlayerActions.CameraHorizontal.Value >= 0.1f ||
        Lanmevia.Singleton<InputManager>.Instance.PlayerInput.CameraPlayerActions.CameraVertical.Value >= 0.1f;

    private PlayerActions() : base("Player Actions")
    {
        //Movement
        WalkForward = CreatePlayerAction("Walk Forward");
        WalkBackward = CreatePlayerAction("Walk Backward");
        WalkLeft = CreatePlayerAction("Walk Left");
        WalkRight = CreatePlayerAction("Walk Right");
        // Argument order is negative X, positive X, negative Y, positive Y, so forward maps to +Y.
        Walk = CreateTwoAxisPlayerAction(WalkLeft, WalkRight, WalkBackward, WalkForward);
        SprintModifier = CreatePlayerAction("Sprint Modifier");
        Interact = CreatePlayerAction("Interact");
        EnterVehicle = CreatePlayerAction("Enter Vehicle");
    }

    private static bool isAzerty;
    private static bool _checkedAzerty;
    public static bool IsAzerty
    {
        get
        {
            // Checked once and cached; reads the current keyboard layout name of the W key, and
            // assumes Keyboard.current is not null.
            if (!_checkedAzerty)
            {
                isAzerty = UnityEngine.InputSystem.Keyboard.current.wKey.displayName.ToLower() == "z";
                _checkedAzerty = true;
            }

            return isAzerty;
        }
    }
    
    
    /// <summary>
    /// Builds defaults, then loads any saved string per set over them. Sets without a saved key
    /// keep their defaults.
    /// </summary>
    public static PlayerActions CreateBindings()
    {
        var playerActions = CreateWithDefaultBindings();
       
        foreach (var lakeActions in InputManager.Instance.ActionSets)
        {
            if (PlayerPrefsWrapper.HasKey("Bindings " + lakeActions.SetName))
            {
                // The "No Name" fallback is not reached since HasKey was checked just above.
                string savedBindings = PlayerPrefsWrapper.GetString("Bindings " + lakeActions.SetName, "No Name");
                lakeActions.Load(savedBindings);
            }
        }
        CreateListenOptions(playerActions);
        return playerActions;
    }

    public static PlayerActions CreateWithDefaultBindings()
    {
        var playerActions = new PlayerActions();

        // Each sub-set registers itself in InputManager.ActionSets as it is created, so
        // SetPlayerData and the save loops below cover all of them.
        playerActions.GhostBlastersPlayerActions = GhostBlastersPlayerActions.CreateWithDefaultBindings();
        playerActions.UIActions = InputModuleActionAdapter.InputModuleActions.CreateActions();
        playerActions.VehiclePlayerActions = VehiclePlayerActions.CreateWithDefaultBindings();
        playerActions.PhotoCameraPlayerActions = PhotoCameraPlayerActions.CreateWithDefaultBindings();
        playerActions.MapPlayerActions = MapPlayerActions.CreateWithDefaultBindings();
        playerActions.InventoryPlayerActions = InventoryPlayerActions.CreateWithDefaultBindings();
        playerActions.CameraPlayerActions = CameraPlayerActions.CreateWithDefaultBindings();
        playerActions.DialogPlayerActions = DialogPlayerActions.CreateWithDefaultBindings();
        playerActions.UIPlayerActions = UIPlayerActions.CreateWithDefaultBindings();
        playerActions.RebindingActions = RebindingPlayerActions.CreateWithDefaultBindings();
        // The only sub-set given its group data here; SetPlayerData below then runs over every
        // registered set, this one included.
        playerActions.RebindingActions.SetPlayerData();
        //Movement
        playerActions.WalkForward.AddDefaultBinding(Key.W);
        playerActions.WalkForward.AddDefaultBinding(Key.UpArrow);
        playerActions.WalkForward.AddDefaultBinding(InputControlType.LeftStickUp);
        playerActions.WalkBackward.AddDefaultBinding(Key.S);
        playerActions.WalkBackward.AddDefaultBinding(Key.DownArrow);
        playerActions.WalkBackward.AddDefaultBinding(InputControlType.LeftStickDown);
        playerActions.WalkLeft.AddDefaultBinding(Key.A);
        playerActions.WalkLeft.AddDefaultBinding(Key.LeftArrow);
        playerActions.WalkLeft.AddDefaultBinding(InputControlType.LeftStickLeft);
        playerActions.WalkRight.AddDefaultBinding(Key.D);
        playerActions.WalkRight.AddDefaultBinding(Key.RightArrow);
        playerActions.WalkRight.AddDefaultBinding(InputControlType.LeftStickRight);
        playerActions.SprintModifier.AddDefaultBinding(Key.LeftShift);
        playerActions.SprintModifier.AddDefaultBinding(InputControlType.RightTrigger);
        playerActions.Interact.AddDefaultBinding(Key.E);
        playerActions.Interact.AddDefaultBinding(InputControlType.Action1);
        // Same keys as Interact; which one fires is left to the caller's context.
        playerActions.EnterVehicle.AddDefaultBinding(Key.E);
        playerActions.EnterVehicle.AddDefaultBinding(InputControlType.Action1);
        
        SetPlayerData(playerActions);
        CreateListenOptions(playerActions);
        return playerActions;
    }
    
    /// <summary>
    /// Returns default key bindings as string
    /// </summary>
    public static string DefaultBindings { get; private set; }

    /// <summary>
    /// Sets player data to player actions to distinct between them.
    /// </summary>
    /// <param name="actions"></param>
    public static void SetPlayerData(PlayerActions actions)
    {
        // Runs over every registered set, not only the one passed in; actions is used only to
        // forward.
        foreach (var lakeActions in InputManager.Instance.ActionSets)
        {
            lakeActions.SetPlayerData();
        }

        AssignMinRequiredBindings(actions);
    }
    
    public static void AssignMinRequiredBindings(PlayerActions actions)
    {
        foreach (var lakeActions in InputManager.Instance.ActionSets)
        {
            lakeActions.AssignMinRequiredBindings();
        }
    }

    /// <summary>
    /// Sets options for binding listening on player action sets.
    /// </summary>
    /// <param name="actions"></param>
    public static void CreateListenOptions(PlayerActions actions)
    {
        // Create a binding listen options to control how listening for new bindings works.
        actions.ListenOptions = new BindingListenOptions();

        // When true, the player will not be able to provide input while listening for new bindings.
        // This prevents a player from mistakenly using existing bindings to change control settings.
        actions.PreventInputWhileListeningForBinding = false;

        // When true, bindings will also be accepted from unknown devices (not explicity supported by the game).
        actions.ListenOptions.IncludeUnknownControllers = true;

        // When true, modifier keys like `Key.LeftShift` can be bound on their own instead of only as modifiers.
        actions.ListenOptions.IncludeModifiersAsFirstClassKeys = true;

        //When true, bindings can exist twice in the same set, when false, a specific input will replace any existing bindings
        actions.ListenOptions.AllowDuplicateBindingsPerSet = true;

        // When false, bindings won't be accepted from mouse buttons.
        actions.ListenOptions.IncludeMouseButtons = false;

        //Whether to include mouse scrollwheel bindings in listening
        actions.ListenOptions.IncludeMouseScrollWheel = true;

        //Whether to unset any duplicate bindings.
        //For example, if this is set, you might swap "CTRL" from one action to another
        //Vs, when not set, you'll end up with two actions trying to use the primary CTRL key.
        actions.ListenOptions.UnsetDuplicateBindingsOnSet = false;

        // The max number of bindings per type allowed on this action (e.g. bindings from Keyboard).
        // A value of 0 will disable this limit.
        // Values above 0 will automatically close the listen window once max bindings of a single type is exceeded.
        actions.ListenOptions.MaxAllowedBindingsPerType = 2;
    }

    /// <summary>
    /// Save only key bindings to player prefs
    /// </summary>
    public void SaveAllBindings()
    {
        foreach (var lakeActions in InputManager.Instance.ActionSets)
        {
            string setKey = "Bindings " + lakeActions.SetName;
            string bindings = lakeActions.Save();
            PlayerPrefsWrapper.SetString(setKey, bindings);
        }
    }

    /// <summary>
    /// Writes a snapshot under a separate "TMP_Bindings" prefix so the saved "Bindings" entries are
    /// not touched, letting a cancelled edit be rolled back.
    /// </summary>
    public void SaveTemporaryBindings()
    {
        foreach (var lakeActions in InputManager.Instance.ActionSets)
        {
            string setKey = "TMP_Bindings " + lakeActions.SetName;
            string bindings = lakeActions.Save();
            PlayerPrefsWrapper.SetString(setKey, bindings);
        }
    }
    public void LoadTemporaryBindings()
    {
        foreach (var lakeActions in InputManager.Instance.ActionSets)
        {
            string setKey = "TMP_Bindings " + lakeActions.SetName;
            // Loads whatever string is stored; calling this before any snapshot exists passes the
            // wrapper's default value to Load.
            lakeActions.Load(PlayerPrefsWrapper.GetString(setKey));
        }
    }
    /// <summary>
    /// Load only key bindings from player prefs
    /// </summary>
    public void LoadAllBindings()
    {
        foreach (var lakeActions in InputManager.Instance.ActionSets)
        {
            string setKey = "Bindings " + lakeActions.SetName;
            lakeActions.Load(PlayerPrefsWrapper.GetString(setKey));
        }
    }

    public override void SetPlayerData()
    {
        WalkForward.SetUserData(PlayerActionGroup.Player);
        WalkBackward.SetUserData(PlayerActionGroup.Player);
        WalkLeft.SetUserData(PlayerActionGroup.Player);
        WalkRight.SetUserData(PlayerActionGroup.Player);
        SprintModifier.SetUserData(PlayerActionGroup.Player);
        Interact.SetUserData(PlayerActionGroup.Player);
        EnterVehicle.SetUserData(PlayerActionGroup.Player);
    }

    /// <summary>
    /// Walk itself is left out; only its four direction actions get a minimum.
    /// </summary>
    public override void AssignMinRequiredBindings()
    {
        WalkForward.SetMinRequiredBindings();
        WalkBackward.SetMinRequiredBindings();
        WalkLeft.SetMinRequiredBindings();
        WalkRight.SetMinRequiredBindings();                   
        SprintModifier.SetMinRequiredBindings();
        Interact.SetMinRequiredBindings();
        EnterVehicle.SetMinRequiredBindings();
    }
}
