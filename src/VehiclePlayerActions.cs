/*
 * Defines the vehicle action set of nine actions: steering left and right, throttle, brake,
 * handbrake, reset, radio, horn and exit. The constructor is private, so instances come only from
 * CreateWithDefaultBindings, which PlayerActions.CreateWithDefaultBindings calls. The base
 * constructor adds the set to InputManager.ActionSets under the name "Vehicle", so its bindings
 * are saved and loaded under "Bindings Vehicle". PlayerActions.SetPlayerData calls both overrides
 * for every registered set.
 */
using InControl;
using static LakeExtensions;

public class VehiclePlayerActions : LakeActionSet
{
    public PlayerAction ThrottleAxis;
    public PlayerAction BrakeAxis;
    public PlayerAction HandbrakeAxis;
    public PlayerAction SteerAxisLeft;
    public PlayerAction SteerAxisRight;
    public PlayerAction ResetVehicle;
    public PlayerAction ToggleRadio;
    public PlayerAction HonkHorn;
    public PlayerAction ExitVehicle;
    /// <summary>
    /// The name passed to the base constructor becomes part of the player prefs key, so renaming it
    /// stops previously saved vehicle bindings from being found.
    /// </summary>
    VehiclePlayerActions()
        : base("Vehicle")
    {
       
        SteerAxisLeft = CreatePlayerAction("Steer Left");
        SteerAxisRight = CreatePlayerAction("Steer Right");
        ThrottleAxis = CreatePlayerAction("Throttle");
        BrakeAxis = CreatePlayerAction("Brake");
        HandbrakeAxis = CreatePlayerAction("Handbrake");
        ResetVehicle = CreatePlayerAction("Reset Vehicle");
        HonkHorn = CreatePlayerAction("Honk Horn");
        ToggleRadio = CreatePlayerAction("Toggle Radio");
        ExitVehicle = CreatePlayerAction("Exit Vehicle");
    }
    public static VehiclePlayerActions CreateWithDefaultBindings()
    {
        var playerActions = new VehiclePlayerActions();
        // These keyboard defaults use the same keys as the walking actions in PlayerActions; each
        // set keeps its own bindings.
        playerActions.SteerAxisLeft.AddDefaultBinding( Key.LeftArrow); //Left arrow
        playerActions.SteerAxisLeft.AddDefaultBinding( Key.A);
        playerActions.SteerAxisRight.AddDefaultBinding(Key.RightArrow); //Right arrow
        playerActions.SteerAxisRight.AddDefaultBinding( Key.D);
        playerActions.ThrottleAxis.AddDefaultBinding(Key.W);
        playerActions.ThrottleAxis.AddDefaultBinding(Key.UpArrow); //Up arrow
        playerActions.BrakeAxis.AddDefaultBinding(Key.S);
        playerActions.BrakeAxis.AddDefaultBinding(Key.DownArrow); //Down arrow
        playerActions.HandbrakeAxis.AddDefaultBinding(Key.Space); //Space
        playerActions.ResetVehicle.AddDefaultBinding(Key.X);
        // ResetVehicle and HonkHorn both default to Action3 on controllers.
        playerActions.ResetVehicle.AddDefaultBinding(InputControlType.Action3);
        playerActions.ToggleRadio.AddDefaultBinding(Key.R);
        playerActions.HonkHorn.AddDefaultBinding(Key.Q);
        playerActions.HonkHorn.AddDefaultBinding(InputControlType.Action3);
        
        // Controller defaults put steering on the left stick, throttle and brake on the right and
        // left triggers, and the handbrake on Action2.
        playerActions.SteerAxisLeft.AddDefaultBinding(InputControlType.LeftStickLeft);
        playerActions.SteerAxisRight.AddDefaultBinding(InputControlType.LeftStickRight);
        playerActions.ThrottleAxis.AddDefaultBinding(InputControlType.RightTrigger);
        playerActions.BrakeAxis.AddDefaultBinding(InputControlType.LeftTrigger);
        playerActions.HandbrakeAxis.AddDefaultBinding(InputControlType.Action2);
        playerActions.ToggleRadio.AddDefaultBinding(InputControlType.Action4);
        // E and Action1 match the defaults for Interact and EnterVehicle in PlayerActions.
        playerActions.ExitVehicle.AddDefaultBinding( Key.E);
        playerActions.ExitVehicle.AddDefaultBinding(InputControlType.Action1);
        return playerActions;
    }

    /// <summary>
    /// Called through PlayerActions.AssignMinRequiredBindings, which covers each of the nine
    /// actions.
    /// </summary>
    public override void AssignMinRequiredBindings()
    {
        SteerAxisLeft.SetMinRequiredBindings();
        SteerAxisRight.SetMinRequiredBindings();
        ThrottleAxis.SetMinRequiredBindings();
        BrakeAxis.SetMinRequiredBindings();
        HandbrakeAxis.SetMinRequiredBindings();
        ExitVehicle.SetMinRequiredBindings();
        HonkHorn.SetMinRequiredBindings();
        ToggleRadio.SetMinRequiredBindings();
        ResetVehicle.SetMinRequiredBindings();
    }

    /// <summary>
    /// Tags each of the nine actions with the Vehicle group so they can be told apart from actions
    /// in the other sets.
    /// </summary>
    public override void SetPlayerData()
    {
        SteerAxisLeft.SetUserData(PlayerActionGroup.Vehicle);
        SteerAxisRight.SetUserData(PlayerActionGroup.Vehicle);
        ThrottleAxis.SetUserData(PlayerActionGroup.Vehicle);
        BrakeAxis.SetUserData(PlayerActionGroup.Vehicle);
        HandbrakeAxis.SetUserData(PlayerActionGroup.Vehicle);
        ExitVehicle.SetUserData(PlayerActionGroup.Vehicle);
        HonkHorn.SetUserData(PlayerActionGroup.Vehicle);
        ToggleRadio.SetUserData(PlayerActionGroup.Vehicle);
        ResetVehicle.SetUserData(PlayerActionGroup.Vehicle);
    }
}
