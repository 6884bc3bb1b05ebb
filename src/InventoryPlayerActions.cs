/*
 * Defines the inventory controls (picking up, storing, closing and tab switching) as an action set
 * built only through CreateWithDefaultBindings. The overrides tag all five actions with the
 * inventory group and give each the same (0, 0) minimum-binding value.
 */
using InControl;

public class InventoryPlayerActions : LakeActionSet
{
    public PlayerAction PickupPackage;
    public PlayerAction StorePackage;
    public PlayerAction CloseInventory;
    public PlayerAction InventoryTabLeft;
    public PlayerAction InventoryTabRight;

    private InventoryPlayerActions()
        : base("Inventroy")
    {
        PickupPackage = CreatePlayerAction("Pickup Package");
        StorePackage = CreatePlayerAction("Store Package");
        CloseInventory = CreatePlayerAction("Close Inventory");
        InventoryTabLeft = CreatePlayerAction("Inventory Tab Left");
        InventoryTabRight = CreatePlayerAction("Inventory Tab Right");
    }

    public static InventoryPlayerActions CreateWithDefaultBindings()
    {
        var playerActions = new InventoryPlayerActions();
        // Each action gets one key and one gamepad button, except the tab actions, which have only
        // bumpers and so no keyboard default.
        playerActions.PickupPackage.AddDefaultBinding(Key.E);
        playerActions.PickupPackage.AddDefaultBinding(InputControlType.ActionBottom);
        playerActions.StorePackage.AddDefaultBinding(Key.X);
        playerActions.StorePackage.AddDefaultBinding(InputControlType.ActionLeft);
        playerActions.CloseInventory.AddDefaultBinding(Key.F);
        playerActions.CloseInventory.AddDefaultBinding(InputControlType.ActionRight);
        // LeftBumper is also a default of ToggleDeliveryList, ToggleAgenda and MenuTabLeft in
        // UIPlayerActions, and RightBumper of ToggleMap and MenuTabRight.
        playerActions.InventoryTabLeft.AddDefaultBinding(InputControlType.LeftBumper);
        playerActions.InventoryTabRight.AddDefaultBinding(InputControlType.RightBumper);

        return playerActions;
    }

    public override void SetPlayerData()
    {
        PickupPackage.SetUserData(LakeExtensions.PlayerActionGroup.Inventory);
        StorePackage.SetUserData(LakeExtensions.PlayerActionGroup.Inventory);
        CloseInventory.SetUserData(LakeExtensions.PlayerActionGroup.Inventory);
        InventoryTabLeft.SetUserData(LakeExtensions.PlayerActionGroup.Inventory);
        InventoryTabRight.SetUserData(LakeExtensions.PlayerActionGroup.Inventory);
    }

    public override void AssignMinRequiredBindings()
    {
        PickupPackage.SetMinRequiredBindings(0, 0);
        StorePackage.SetMinRequiredBindings(0, 0);
        CloseInventory.SetMinRequiredBindings(0, 0);
        InventoryTabLeft.SetMinRequiredBindings(0, 0);
        InventoryTabRight.SetMinRequiredBindings(0, 0);
    }
}
