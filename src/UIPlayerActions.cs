/*
 * Defines the general interface controls (back, start menu, menu tabs, the agenda and the delivery
 * list) as an action set built only through CreateWithDefaultBindings. The overrides tag all seven
 * actions with the UI group and give each the same (0, 0) minimum-binding value.
 */
using System.Collections.Generic;
using InControl;

public class UIPlayerActions : LakeActionSet
{
    public PlayerAction ToggleDeliveryList;
    public PlayerAction ToggleAgenda;
    public PlayerAction CloseAgenda;
    public PlayerAction StartMenu;
    public PlayerAction MenuTabLeft;
    public PlayerAction MenuTabRight;
    public PlayerAction Back;

    private UIPlayerActions()
        : base("UI")
    {
        Back = CreatePlayerAction("Back / Cancel");
        ToggleDeliveryList = CreatePlayerAction("Toggle Delivery List");
        StartMenu = CreatePlayerAction("Start");
        MenuTabLeft = CreatePlayerAction("Menu Tab Left");
        MenuTabRight = CreatePlayerAction("Menu Tab Right");

        ToggleAgenda = CreatePlayerAction("Toggle Agenda");
        CloseAgenda = CreatePlayerAction("Close Agenda");
    }

    public static UIPlayerActions CreateWithDefaultBindings()
    {
        var playerActions = new UIPlayerActions();
        // LeftBumper and Tab are defaults of both ToggleDeliveryList and ToggleAgenda, and
        // LeftBumper also of MenuTabLeft; these sets do not keep such shared inputs apart.
        playerActions.ToggleDeliveryList.AddDefaultBinding(InputControlType.LeftBumper);
        playerActions.ToggleDeliveryList.AddDefaultBinding(Key.Tab);
        playerActions.ToggleAgenda.AddDefaultBinding(InputControlType.LeftBumper);
        playerActions.ToggleAgenda.AddDefaultBinding(Key.Tab);
        // Escape is the default of both CloseAgenda and StartMenu.
        playerActions.CloseAgenda.AddDefaultBinding(Key.Escape);

        playerActions.Back.AddDefaultBinding(Key.F);
        playerActions.Back.AddDefaultBinding(InputControlType.ActionRight);

        // Start gets Escape plus two gamepad controls, Menu and Start, so controllers that have
        // either button can open it.
        playerActions.StartMenu.AddDefaultBinding(Key.Escape);
        playerActions.StartMenu.AddDefaultBinding(InputControlType.Menu);
        playerActions.StartMenu.AddDefaultBinding(InputControlType.Start);

        // Each tab direction has a bumper and a trigger, and there is no keyboard default for
        // tabs.
        playerActions.MenuTabLeft.AddDefaultBinding(InputControlType.LeftBumper);
        playerActions.MenuTabRight.AddDefaultBinding(InputControlType.RightBumper);
        playerActions.MenuTabLeft.AddDefaultBinding(InputControlType.LeftTrigger);
        playerActions.MenuTabRight.AddDefaultBinding(InputControlType.RightTrigger);

        return playerActions;
    }

    public override void SetPlayerData()
    {
        Back.SetUserData(LakeExtensions.PlayerActionGroup.UI);
        StartMenu.SetUserData(LakeExtensions.PlayerActionGroup.UI);
        ToggleAgenda.SetUserData(LakeExtensions.PlayerActionGroup.UI);
        CloseAgenda.SetUserData(LakeExtensions.PlayerActionGroup.UI);
        ToggleDeliveryList.SetUserData(LakeExtensions.PlayerActionGroup.UI);
        MenuTabLeft.SetUserData(LakeExtensions.PlayerActionGroup.UI);
        MenuTabRight.SetUserData(LakeExtensions.PlayerActionGroup.UI);
    }

    public override void AssignMinRequiredBindings()
    {
        Back.SetMinRequiredBindings(0, 0);
        StartMenu.SetMinRequiredBindings(0, 0);
        ToggleAgenda.SetMinRequiredBindings(0, 0);
        CloseAgenda.SetMinRequiredBindings(0, 0);
        ToggleDeliveryList.SetMinRequiredBindings(0, 0);
        MenuTabLeft.SetMinRequiredBindings(0, 0);
        MenuTabRight.SetMinRequiredBindings(0, 0);
    }
}
