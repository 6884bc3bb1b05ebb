/*
 * Pairs an Action name with an array of InControl player actions.
 */
using System;

public struct ActionIdentifier
{
	public enum Action
	{
		ExitVehicle,
		EnterVehicle,
		Interact,
		Look,
		ToggleMap,
		Drive,
		Sprint,
		Walk
	}

	public Action ActionName;
	public InControl.PlayerAction[] Actions;
}
