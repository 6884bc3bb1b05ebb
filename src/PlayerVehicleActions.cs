using InControl;

/// <summary>
/// Has no actions; it is created only so that the set exists.
/// </summary>
public class PlayerVehicleActions : LakeActionSet
{
    private PlayerVehicleActions()
        : base("Player Vehicle Actions")
    {

    }

    public static PlayerVehicleActions CreateWithDefaultBindings()
    {
        var playerActions = new PlayerVehicleActions();

        //Needs to exist but no point for the player to update this
        return playerActions;
    }

    public override void SetPlayerData()
    {

    }

    public override void AssignMinRequiredBindings()
    {

    }
}
