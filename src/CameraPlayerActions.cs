/*
 * Defines the camera look controls as a named action set: four directional button actions, each
 * fed by default by mouse movement and the right stick, are paired into a horizontal and a
 * vertical axis. Callers get an instance only through CreateWithDefaultBindings, since the
 * constructor is private. The two overrides then tag the directional actions with the camera group
 * and give each the same (0, 0) minimum-binding value.
 */
using InControl;

public class CameraPlayerActions : LakeActionSet
{
    public PlayerAction ChangeCamera;
    public PlayerAction CameraHorizontalLeft;
    public PlayerAction CameraHorizontalRight;
    public PlayerOneAxisAction CameraHorizontal;
    public PlayerAction CameraVerticalUp;
    public PlayerAction CameraVerticalDown;
    public PlayerOneAxisAction CameraVertical;

    /// <summary>
    /// Only the directional actions are created as buttons here; the axis actions read from them,
    /// so rebinding a direction also changes what the axis reports.
    /// </summary>
    private CameraPlayerActions()
        : base("Camera")
    {
        CameraHorizontalLeft = CreatePlayerAction("Camera Horizontal Left");
        CameraHorizontalRight = CreatePlayerAction("Camera Horizontal Right");
        // The first argument is the negative side: mouse or stick movement to the left gives a
        // negative horizontal value, and movement to the right a positive one.
        CameraHorizontal = CreateOneAxisPlayerAction(CameraHorizontalLeft, CameraHorizontalRight);

        CameraVerticalUp = CreatePlayerAction("Camera Vertical Up");
        CameraVerticalDown = CreatePlayerAction("Camera Vertical Down");
        // Down is passed first, so it is the negative side; pushing the right stick up yields a
        // positive vertical value.
        CameraVertical = CreateOneAxisPlayerAction(CameraVerticalDown, CameraVerticalUp);
    }

    public static CameraPlayerActions CreateWithDefaultBindings()
    {
        var playerActions = new CameraPlayerActions();
        playerActions.CameraHorizontalLeft.AddDefaultBinding(Mouse.NegativeX);
        playerActions.CameraHorizontalRight.AddDefaultBinding(Mouse.PositiveX);
        playerActions.CameraHorizontalLeft.AddDefaultBinding(InputControlType.RightStickLeft);
        playerActions.CameraHorizontalRight.AddDefaultBinding(InputControlType.RightStickRight);

        playerActions.CameraVerticalUp.AddDefaultBinding(Mouse.PositiveY);
        playerActions.CameraVerticalDown.AddDefaultBinding(Mouse.NegativeY);
        playerActions.CameraVerticalUp.AddDefaultBinding(InputControlType.RightStickUp);
        playerActions.CameraVerticalDown.AddDefaultBinding(InputControlType.RightStickDown);

        return playerActions;
    }

    public override void SetPlayerData()
    {
        // Only the four directional actions are tagged; the two composite axis actions carry no
        // user data.
        CameraHorizontalLeft.SetUserData(LakeExtensions.PlayerActionGroup.Camera);
        CameraHorizontalRight.SetUserData(LakeExtensions.PlayerActionGroup.Camera);

        CameraVerticalUp.SetUserData(LakeExtensions.PlayerActionGroup.Camera);
        CameraVerticalDown.SetUserData(LakeExtensions.PlayerActionGroup.Camera);
    }

    public override void AssignMinRequiredBindings()
    {
        CameraHorizontalLeft.SetMinRequiredBindings(0, 0);
        CameraHorizontalRight.SetMinRequiredBindings(0, 0);

        CameraVerticalUp.SetMinRequiredBindings(0, 0);
        CameraVerticalDown.SetMinRequiredBindings(0, 0);
    }
}
