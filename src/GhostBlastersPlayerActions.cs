/*
 * Defines the twin-stick controls of the Ghost Blasters set. Four movement and four shooting
 * directions, each bound by default to one key and one stick direction, are combined into a
 * horizontal and a vertical axis per stick, alongside a single shockwave button. The instance
 * comes only from CreateWithDefaultBindings, as the constructor is private. The overrides tag the
 * nine button actions with the Ghostblasters group and give each the same (0, 0) minimum-binding
 * value, leaving the four axis actions untagged.
 */
using InControl;

public class GhostBlastersPlayerActions : LakeActionSet
{
    public PlayerAction LeftStickUp;
    public PlayerAction LeftStickDown;
    public PlayerAction LeftStickLeft;
    public PlayerAction LeftStickRight;
    public PlayerOneAxisAction LeftStickHorizontal;
    public PlayerOneAxisAction LeftStickVertical;
    public PlayerAction RightStickUp;
    public PlayerAction RightStickDown;
    public PlayerAction RightStickLeft;
    public PlayerAction RightStickRight;
    public PlayerOneAxisAction RightStickHorizontal;
    public PlayerOneAxisAction RightStickVertical;
    public PlayerAction SpectralShockwave;

    private GhostBlastersPlayerActions()
        : base("Ghost Blasters")
    {
        // The field names follow the gamepad sticks, while the action names are Move and Shoot.
        LeftStickUp = CreatePlayerAction("Move Up");
        LeftStickDown = CreatePlayerAction("Move Down");
        LeftStickLeft = CreatePlayerAction("Move Left");
        LeftStickRight = CreatePlayerAction("Move Right");
        LeftStickHorizontal = CreateOneAxisPlayerAction(LeftStickLeft, LeftStickRight);
        // Down and Left are the negative sides, so W or left stick up gives a positive
        // LeftStickVertical, and A a negative LeftStickHorizontal.
        LeftStickVertical = CreateOneAxisPlayerAction(LeftStickDown, LeftStickUp);

        RightStickUp = CreatePlayerAction("Shoot Up");
        RightStickDown = CreatePlayerAction("Shoot Down");
        RightStickLeft = CreatePlayerAction("Shoot Left");
        RightStickRight = CreatePlayerAction("Shoot Right");
        RightStickHorizontal = CreateOneAxisPlayerAction(RightStickLeft, RightStickRight);
        // This uses the same sign convention as the movement axes: the up arrow gives a positive
        // RightStickVertical, and the left arrow a negative RightStickHorizontal.
        RightStickVertical = CreateOneAxisPlayerAction(RightStickDown, RightStickUp);

        SpectralShockwave = CreatePlayerAction("Spectral Shockwave");
    }

    public static GhostBlastersPlayerActions CreateWithDefaultBindings()
    {
        var playerActions = new GhostBlastersPlayerActions();
        // WASD stands in for the left stick and the arrow keys for the right stick, so a keyboard
        // player moves and aims with separate hands.
        playerActions.LeftStickUp.AddDefaultBinding(Key.W);
        playerActions.LeftStickUp.AddDefaultBinding(InputControlType.LeftStickUp);
        playerActions.LeftStickDown.AddDefaultBinding(Key.S);
        playerActions.LeftStickDown.AddDefaultBinding(InputControlType.LeftStickDown);
        playerActions.LeftStickLeft.AddDefaultBinding(Key.A);
        playerActions.LeftStickLeft.AddDefaultBinding(InputControlType.LeftStickLeft);
        playerActions.LeftStickRight.AddDefaultBinding(Key.D);
        playerActions.LeftStickRight.AddDefaultBinding(InputControlType.LeftStickRight);

        playerActions.RightStickUp.AddDefaultBinding(Key.UpArrow);
        playerActions.RightStickUp.AddDefaultBinding(InputControlType.RightStickUp);
        playerActions.RightStickDown.AddDefaultBinding(Key.DownArrow);
        playerActions.RightStickDown.AddDefaultBinding(InputControlType.RightStickDown);
        playerActions.RightStickLeft.AddDefaultBinding(Key.LeftArrow);
        playerActions.RightStickLeft.AddDefaultBinding(InputControlType.RightStickLeft);
        playerActions.RightStickRight.AddDefaultBinding(Key.RightArrow);
        playerActions.RightStickRight.AddDefaultBinding(InputControlType.RightStickRight);

        // Space and ActionBottom are also defaults of ContinueDialogueLine in DialogPlayerActions;
        // nothing in these sets keeps them apart.
        playerActions.SpectralShockwave.AddDefaultBinding(Key.Space);
        playerActions.SpectralShockwave.AddDefaultBinding(InputControlType.ActionBottom);

        return playerActions;
    }

    public override void SetPlayerData()
    {
        LeftStickUp.SetUserData(LakeExtensions.PlayerActionGroup.Ghostblasters);
        LeftStickDown.SetUserData(LakeExtensions.PlayerActionGroup.Ghostblasters);
        LeftStickLeft.SetUserData(LakeExtensions.PlayerActionGroup.Ghostblasters);
        LeftStickRight.SetUserData(LakeExtensions.PlayerActionGroup.Ghostblasters);
        RightStickUp.SetUserData(LakeExtensions.PlayerActionGroup.Ghostblasters);
        RightStickDown.SetUserData(LakeExtensions.PlayerActionGroup.Ghostblasters);
        RightStickLeft.SetUserData(LakeExtensions.PlayerActionGroup.Ghostblasters);
        RightStickRight.SetUserData(LakeExtensions.PlayerActionGroup.Ghostblasters);

        SpectralShockwave.SetUserData(LakeExtensions.PlayerActionGroup.Ghostblasters);
    }

    public override void AssignMinRequiredBindings()
    {
        LeftStickUp.SetMinRequiredBindings(0, 0);
        LeftStickDown.SetMinRequiredBindings(0, 0);
        LeftStickLeft.SetMinRequiredBindings(0, 0);
        LeftStickRight.SetMinRequiredBindings(0, 0);
        RightStickUp.SetMinRequiredBindings(0, 0);
        RightStickDown.SetMinRequiredBindings(0, 0);
        RightStickLeft.SetMinRequiredBindings(0, 0);
        RightStickRight.SetMinRequiredBindings(0, 0);

        SpectralShockwave.SetMinRequiredBindings(0, 0);
    }
}
