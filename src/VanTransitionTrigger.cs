/*
 * Offers the on-foot player a prompt to enter the van and, on the EnterVehicle input, hands
 * control to a WorldTransition. Trigger entry, trigger exit and input-device changes all call
 * SetState. SetState resets the action to Leave and shows the Enter prompt only when no inventory,
 * map, fade or interaction rule blocks it. OnInput then runs the current action for input aimed at
 * this object.
 */
using UnityEngine;
using UnityEngine.Events;
using InControl;
using Lanmevia;

[RequireComponent(typeof(PlayerInteractable))]
public class VanTransitionTrigger : MonoBehaviour {

	#region ENUMS

	/// <summary>
	/// Leave starts the vehicle transition, Inspect calls the interactable's Inspect, and None does
	/// nothing.
	/// </summary>
	public enum TransitionAction
	{
		None,
		Leave,			// Will enter the van
		Inspect
	}


	#endregion

	#region VARIABLES

	// The pre-localization text defining the inspect text.
	[Tooltip("Text to describe what we are about to do with this object")]
	public string InspectText = "Look at ";

	// The item name to insert into the InspectText.
	[Tooltip("Text to display being the item name (e.g. mailbox, car, whatever).")]
	public string InspectName = "van";

	[HideInInspector]
	public WorldTransition TransitionTrigger;


	public TransitionAction currentActionState = TransitionAction.Leave;

	private const string InteractionText = "Enter";

	private PlayerInteractable Interactable;

	#endregion

	#region MONOBEHAVIOUR METHODS

	void OnEnable()
	{
		Interactable = GetComponent<PlayerInteractable>();
		AddListeners();
		// AddListeners has already assigned the same action; both lines set EnterVehicle.
		Interactable.CurrentPlayerAction = Singleton<InputManager>.Instance.PlayerInput.EnterVehicle;
	}

	#endregion

	#region PUBLIC FUNCTIONS

	public void AddListeners()
	{
		Interactable.OnEnterTrigger.AddListener(SetState);
		Interactable.OnExitTrigger.AddListener(SetState);
		Interactable.OnInput.AddListener(OnInput);
		Interactable.OnInputTypeChanged.AddListener(OnInputTypeChanged);
		Interactable.CurrentPlayerAction = Singleton<InputManager>.Instance.PlayerInput.EnterVehicle;
	}

	#endregion

	#region PRIVATE FUNCTIONS

	private void ExecuteFunction(TransitionAction action)
	{
		if (action == TransitionAction.None)
		{
			return;
		}

		PlayerInteractable.ActionOnArrival = null;

		if (Interactable.IsInteractionAllowed)
		{
			switch (action)
			{
				case TransitionAction.Leave:

					// Interaction is ended before the transition starts, and the prompt is hidden
					// after it.
					PlayerManager.IsInteracting = false;

					if(TransitionTrigger == null)
					{
						// The WorldTransition is found on the first Leave and kept in the field
						// for later calls.
						TransitionTrigger = FindObjectOfType<WorldTransition>();
					}

					TransitionTrigger.TransitionToVehicle(null);

					Singleton<UserInterfaceManager>.Instance.Hide();
					
					break;
				case TransitionAction.Inspect:

					Interactable.Inspect();

					break;
			}
			Singleton<PlayerManager>.Instance.ResetInteractionDelay();

		}
	}

	public void OnInputTypeChanged(BindingSourceType type)
	{
		SetState();
	}

	public void SetState()
	{
		// Reset runs before the early returns, so the action is Leave even when no prompt is
		// shown.
		currentActionState = TransitionAction.Leave;

		if (CargoDoorHandler.InventoryOpen)
		{
			return;
		}

		// The prompt is hidden before the checks, so any failed check below leaves it hidden. An
		// open inventory returns before this line and leaves the UI as it was.
		Singleton<UserInterfaceManager>.Instance.Hide();

		if (MapBehaviour.IsOpen)
		{
			return;
		}

		if (!Interactable.IsUpdateAllowed)
		{
			return;
		}

		if (Singleton<CameraManager>.Instance.IsFadeActive)
		{
			return;
		}

		if (!Interactable.IsUserInterfaceUpdateAllowed)
		{
			return;
		}

		Singleton<UserInterfaceManager>.Instance.ShowUIElementPositive(InteractionText, Singleton<ControllerImageLibrary>.Instance.FindKeyForInput(Singleton<InputManager>.Instance.PlayerInput.EnterVehicle));
	}

	public void OnInput(string action, GameObject obj)
	{
		if (CargoDoorHandler.InventoryOpen)
		{
			return;
		}

		// Reassigned on every input outside the inventory, before the check that the input targets
		// this object.
		Interactable.CurrentPlayerAction = Singleton<InputManager>.Instance.PlayerInput.EnterVehicle;

		if (PlayerManager.IsInteracting && Equals(obj, gameObject))
		{
			if (action == Singleton<InputManager>.Instance.PlayerInput.EnterVehicle.Name)
			{
				ExecuteFunction(currentActionState);
				return;
			}

		}
	}


	#endregion

}
