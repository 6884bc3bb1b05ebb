/*
 * Defines the map screen controls as an action set: opening and closing, zoom, waypoints and
 * panning, where the four pan directions are combined into one two-axis action. Each pan direction
 * has arrow-key, WASD and right-stick defaults, and each zoom direction has scroll wheel, key,
 * D-pad and trigger defaults. The instance comes only from CreateWithDefaultBindings. The
 * overrides tag the ten button actions with the map group and give each the same (0, 0)
 * minimum-binding value, leaving MapPanning untagged.
 */
using InControl;

public class MapPlayerActions : LakeActionSet
{
    public PlayerAction ToggleMap;
    public PlayerAction CloseMap;
    public PlayerAction MapZoomIn;
    public PlayerAction MapZoomOut;
    public PlayerTwoAxisAction MapPanning;
    public PlayerAction MapPanUp;
    public PlayerAction MapPanDown;
    public PlayerAction MapPanLeft;
    public PlayerAction MapPanRight;
    public PlayerAction PlaceWaypoint;
    public PlayerAction RemoveWaypoint;

    private MapPlayerActions()
        : base("Map")
    {
        ToggleMap = CreatePlayerAction("Toggle Map");
        CloseMap = CreatePlayerAction("Close Map");
        MapZoomIn = CreatePlayerAction("Map Zoom In");
        MapZoomOut = CreatePlayerAction("Map Zoom Out");
        MapPanUp = CreatePlayerAction("Map Pan Up");
        MapPanDown = CreatePlayerAction("Map Pan Down");
        MapPanLeft = CreatePlayerAction("Map Pan Left");
        MapPanRight = CreatePlayerAction("Map Pan Right");
        // The arguments are negative X, positive X, negative Y and positive Y: holding D and W
        // together pans with positive X and positive Y, and holding A gives a negative X.
        MapPanning = CreateTwoAxisPlayerAction(MapPanLeft, MapPanRight, MapPanDown, MapPanUp);
        PlaceWaypoint = CreatePlayerAction("Place Waypoint");
        RemoveWaypoint = CreatePlayerAction("Remove Waypoint");
    }

    public static MapPlayerActions CreateWithDefaultBindings()
    {
        var playerActions = new MapPlayerActions();
        // RightBumper is also the default of InventoryTabRight and MenuTabRight, and Escape on
        // CloseMap is shared with CloseAgenda, StartMenu and PutAwayPhotoCamera.
        playerActions.ToggleMap.AddDefaultBinding(InputControlType.RightBumper);
        playerActions.ToggleMap.AddDefaultBinding(Key.M);
        playerActions.CloseMap.AddDefaultBinding(Key.Escape);

        playerActions.MapPanDown.AddDefaultBinding(Key.DownArrow);
        playerActions.MapPanUp.AddDefaultBinding(Key.UpArrow);
        playerActions.MapPanLeft.AddDefaultBinding(Key.LeftArrow);
        playerActions.MapPanRight.AddDefaultBinding(Key.RightArrow);
        playerActions.MapPanDown.AddDefaultBinding(Key.S);
        playerActions.MapPanUp.AddDefaultBinding(Key.W);
        playerActions.MapPanLeft.AddDefaultBinding(Key.A);
        playerActions.MapPanRight.AddDefaultBinding(Key.D);
        playerActions.MapPanDown.AddDefaultBinding(InputControlType.RightStickDown);
        playerActions.MapPanUp.AddDefaultBinding(InputControlType.RightStickUp);
        playerActions.MapPanLeft.AddDefaultBinding(InputControlType.RightStickLeft);
        playerActions.MapPanRight.AddDefaultBinding(InputControlType.RightStickRight);

        // The negative scroll wheel zooms out and the positive one zooms in; D-pad and triggers
        // follow the same down/left-is-out, up/right-is-in split.
        playerActions.MapZoomOut.AddDefaultBinding(Mouse.NegativeScrollWheel);
        playerActions.MapZoomOut.AddDefaultBinding(Key.Minus);
        playerActions.MapZoomOut.AddDefaultBinding(InputControlType.DPadDown);
        playerActions.MapZoomOut.AddDefaultBinding(InputControlType.LeftTrigger);
        playerActions.MapZoomIn.AddDefaultBinding(Mouse.PositiveScrollWheel);
        playerActions.MapZoomIn.AddDefaultBinding(Key.Equals);
        playerActions.MapZoomIn.AddDefaultBinding(InputControlType.DPadUp);
        playerActions.MapZoomIn.AddDefaultBinding(InputControlType.RightTrigger);

        // Placing and removing a waypoint share X and ActionLeft by default; nothing in this set
        // distinguishes the two.
        playerActions.RemoveWaypoint.AddDefaultBinding(Key.X);
        playerActions.RemoveWaypoint.AddDefaultBinding(InputControlType.ActionLeft);
        playerActions.PlaceWaypoint.AddDefaultBinding(Key.X);
        playerActions.PlaceWaypoint.AddDefaultBinding(InputControlType.ActionLeft);

        return playerActions;
    }

    public override void SetPlayerData()
    {
        ToggleMap.SetUserData(LakeExtensions.PlayerActionGroup.Map);
        CloseMap.SetUserData(LakeExtensions.PlayerActionGroup.Map);
        MapZoomIn.SetUserData(LakeExtensions.PlayerActionGroup.Map);
        MapZoomOut.SetUserData(LakeExtensions.PlayerActionGroup.Map);
        MapPanUp.SetUserData(LakeExtensions.PlayerActionGroup.Map);
        MapPanDown.SetUserData(LakeExtensions.PlayerActionGroup.Map);
        MapPanLeft.SetUserData(LakeExtensions.PlayerActionGroup.Map);
        MapPanRight.SetUserData(LakeExtensions.PlayerActionGroup.Map);
        PlaceWaypoint.SetUserData(LakeExtensions.PlayerActionGroup.Map);
        RemoveWaypoint.SetUserData(LakeExtensions.PlayerActionGroup.Map);
    }

    public override void AssignMinRequiredBindings()
    {
        ToggleMap.SetMinRequiredBindings(0, 0);
        CloseMap.SetMinRequiredBindings(0, 0);
        MapZoomIn.SetMinRequiredBindings(0, 0);
        MapZoomOut.SetMinRequiredBindings(0, 0);
        MapPanUp.SetMinRequiredBindings(0, 0);
        MapPanDown.SetMinRequiredBindings(0, 0);
        MapPanLeft.SetMinRequiredBindings(0, 0);
        MapPanRight.SetMinRequiredBindings(0, 0);
        PlaceWaypoint.SetMinRequiredBindings(0, 0);
        RemoveWaypoint.SetMinRequiredBindings(0, 0);
    }
}
