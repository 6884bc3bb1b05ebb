/*
 * Defines the dialogue controls, continue and skip, as an action set built only through
 * CreateWithDefaultBindings. Both actions are tagged with the dialogue group and given the same
 * (0, 0) minimum-binding value.
 */
using InControl;

public class DialogPlayerActions : LakeActionSet
{
    public PlayerAction ContinueDialogueLine;
    public PlayerAction SkipDialogueLine;

    private DialogPlayerActions()
        : base("UI")
    {
        ContinueDialogueLine = CreatePlayerAction("Continue Dialogue Line");
        SkipDialogueLine = CreatePlayerAction("Skip Dialogue Line");
    }

    public static DialogPlayerActions CreateWithDefaultBindings()
    {
        var playerActions = new DialogPlayerActions();
        // Continue has one gamepad button and two keys; skip has one of each.
        playerActions.ContinueDialogueLine.AddDefaultBinding(InputControlType.ActionBottom);
        playerActions.ContinueDialogueLine.AddDefaultBinding(Key.E);
        playerActions.ContinueDialogueLine.AddDefaultBinding(Key.Space);
        playerActions.SkipDialogueLine.AddDefaultBinding(InputControlType.ActionRight);
        playerActions.SkipDialogueLine.AddDefaultBinding(Key.F);

        return playerActions;
    }

    public override void SetPlayerData()
    {
        ContinueDialogueLine.SetUserData(LakeExtensions.PlayerActionGroup.Dialogue);
        SkipDialogueLine.SetUserData(LakeExtensions.PlayerActionGroup.Dialogue);
    }

    public override void AssignMinRequiredBindings()
    {
        ContinueDialogueLine.SetMinRequiredBindings(0, 0);
        SkipDialogueLine.SetMinRequiredBindings(0, 0);
    }
}
