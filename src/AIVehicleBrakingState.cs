/// <summary>
/// Braking modes for an AI vehicle; NONE is 0, the default value.
/// </summary>
public enum AIVehicleBrakingState
{
	NONE,
	NORMAL_BRAKING,
	BRAKING_TO_SPEED,
	HARD_BRAKING,
	BRAKING_FOR_PLAYER
}
