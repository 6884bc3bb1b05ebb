/*
 * Builds an action set named "Rebinding" holding three actions for rebinding menus: cancel, clear
 * and reset to default. It also holds GenericAction, which gets a default binding for every key,
 * controller control and mouse value, so that any input can trigger it. The constructor is
 * private, so CreateWithDefaultBindings is the way to obtain an instance with these defaults. The
 * two overrides set minimum binding counts and user data for the actions and configure listen
 * options for capturing new bindings.
 */
using InControl;
using static LakeExtensions;

/// <summary>
/// Some additional actions that we can add to the rebinding actionset. With this you can handle your rebinding more freely, allow to clearing a bind, or nuke it at once
/// </summary>
public class RebindingPlayerActions : LakeActionSet
{
    public PlayerAction CancelRebind;
    public PlayerAction ClearRebind;
    public PlayerAction ResetRebind;
    public PlayerAction GenericAction;

    private RebindingPlayerActions() : base("Rebinding")
    {
        CancelRebind = CreatePlayerAction("Cancel rebind");
        ClearRebind = CreatePlayerAction("Clear binding");
        ResetRebind = CreatePlayerAction("Reset binding to default");

        GenericAction = CreatePlayerAction("Why");
    }

    public static RebindingPlayerActions CreateWithDefaultBindings()
    {
        RebindingPlayerActions pa = new RebindingPlayerActions();

        // Each control action receives one keyboard and one controller default.
        pa.CancelRebind.AddDefaultBinding(Key.Escape);
        pa.CancelRebind.AddDefaultBinding(InputControlType.Action2);

        pa.ClearRebind.AddDefaultBinding(Key.Delete);
        pa.ClearRebind.AddDefaultBinding(InputControlType.Action4);

        pa.ResetRebind.AddDefaultBinding(Key.C);
        pa.ResetRebind.AddDefaultBinding(InputControlType.Action3);

        // Binds every value of each enum in turn, so GenericAction answers to any key, controller
        // control or mouse input.
        foreach (Key k in System.Enum.GetValues(typeof(Key)))
        {
            pa.GenericAction.AddDefaultBinding(k);
        }
        foreach (InputControlType inputType in System.Enum.GetValues(typeof(InputControlType)))
        {
            pa.GenericAction.AddDefaultBinding(inputType);
        }
        foreach (Mouse mouse in System.Enum.GetValues(typeof(Mouse)))
        {
            pa.GenericAction.AddDefaultBinding(mouse);
        }
        return pa;
    }

    public override void AssignMinRequiredBindings()
    {
        // Only the three control actions get these arguments; GenericAction is left unchanged
        // here.
        CancelRebind.SetMinRequiredBindings(0, 0);
        ClearRebind.SetMinRequiredBindings(0, 0);
        ResetRebind.SetMinRequiredBindings(0, 0);
    }

    public override void SetPlayerData()
    {
        CancelRebind.SetUserData(PlayerActionGroup.None);
        ClearRebind.SetUserData(PlayerActionGroup.None);
        ResetRebind.SetUserData(PlayerActionGroup.None);
        GenericAction.SetUserData(PlayerActionGroup.None);

        PreventInputWhileListeningForBinding = false;
        // Duplicate bindings within the set are allowed and left in place. Unknown controllers,
        // modifier keys, mouse buttons, the scroll wheel and non-standard controls can all be
        // captured.
        ListenOptions = new BindingListenOptions
        {
            AllowDuplicateBindingsPerSet = true,
            UnsetDuplicateBindingsOnSet = false,

            IncludeUnknownControllers = true,
            IncludeModifiersAsFirstClassKeys = true,

            IncludeControllers = true,
            IncludeKeys = true,
            IncludeMouseButtons = true,
            IncludeMouseScrollWheel = true,
            IncludeNonStandardControls = true,
        };
    }
}
