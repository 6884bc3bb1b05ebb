using InControl;
using Lanmevia;
using UnityEngine;

/// <summary>
/// The door of an address on the delivery list. Holding a parcel for the address, the player
/// rings or knocks; the animation's event raises PlayerManager.OnRingDoorbell, and the resident's
/// conversation (a QuestDoor on the same door), or AttemptDelivery, hands the parcel over. Listed
/// before the QuestDoor, the doorbell takes the press while a parcel is held; the QuestDoor rings
/// for its quest otherwise.
/// </summary>
[RequireComponent(typeof(PlayerInteractable))]
public class InteractableDoorbell : MonoBehaviour
{
	private const string KNOCK_TEXT = "Knock on door";
	private const string RING_TEXT = "Ring doorbell";
	private const string ANIMATION_KEY_KNOCK_ON_DOOR = "KnockOnDoor";
	private const string ANIMATION_KEY_RING_DOORBELL = "RingDoorbell";

	public Address Address;
	public DoorBellActionType ActionType;
	[Tooltip("The doorbell's sound for the player's ring or knock; 0 keeps the default")]
	public int ActionSoundIndex;
	[Tooltip("Marks the address on the minimap while it has a parcel to take")]
	public SpriteRenderer mailWaypoint;
	public int minutesForDelivery = 5;

	public DoorBellAction currentActionState = DoorBellAction.None;
	public string InteractionText = string.Empty;

	private PlayerInteractable Interactable;

	private void OnEnable()
	{
		Interactable = GetComponent<PlayerInteractable>();
		Interactable.OnEnterTrigger.AddListener(UpdateState);
		Interactable.OnInput.AddListener(OnInput);
		Interactable.OnInputTypeChanged.AddListener(OnInputTypeChanged);
		Interactable.CurrentPlayerAction = Singleton<InputManager>.Instance.PlayerInput.Interact;
	}

	private void OnDisable()
	{
		if (Singleton<GameManager>.applicationIsQuitting)
			return;
		Interactable.OnEnterTrigger.RemoveListener(UpdateState);
		Interactable.OnInput.RemoveListener(OnInput);
		Interactable.OnInputTypeChanged.RemoveListener(OnInputTypeChanged);
		PlayerManager.OnRingDoorbell -= OnRingDoorbell;
	}

	/// <summary>
	/// The door can be rung while the player holds a parcel for this address. Only the hands are
	/// read: GetMail would take a parcel left in the truck into the hands.
	/// </summary>
	public void UpdateState()
	{
		bool holdsParcel = Singleton<PlayerManager>.Instance.HasMailForAddressEquipped(Address);
		currentActionState = holdsParcel ? DoorBellAction.Ring : DoorBellAction.None;
		InteractionText = !holdsParcel ? string.Empty : ActionType == DoorBellActionType.KnockOnDoor ? KNOCK_TEXT : RING_TEXT;
		Interactable.UpdateUI(InteractionText, (int)currentActionState);
	}

	private void OnInputTypeChanged(BindingSourceType type)
	{
		UpdateState();
	}

	private void OnInput(string action, GameObject obj)
	{
		if (CargoDoorHandler.InventoryOpen || !PlayerManager.IsInteracting || !Equals(obj, gameObject))
			return;
		if (action != Singleton<InputManager>.Instance.PlayerInput.Interact.Name || currentActionState != DoorBellAction.Ring)
			return;
		if (!Interactable.IsInteractionAllowed)
			return;

		PlayerInteractable.ActionOnArrival = null;
		string trigger = ActionType == DoorBellActionType.KnockOnDoor ? ANIMATION_KEY_KNOCK_ON_DOOR : ANIMATION_KEY_RING_DOORBELL;
		Animator animator = Singleton<PlayerManager>.Instance.PlayerController.PlayerAnimator;
		animator.ResetTrigger(trigger);
		animator.SetTrigger(trigger);

		// The ring clip's closing event (PlayerManager.InvokeRingDoorbell) lets the resident answer.
		PlayerManager.OnRingDoorbell -= OnRingDoorbell;
		PlayerManager.OnRingDoorbell += OnRingDoorbell;

		// The prompt clears so the door cannot be rung again while the resident answers.
		currentActionState = DoorBellAction.None;
		InteractionText = string.Empty;
		Singleton<PlayerManager>.Instance.ActiveQuestDoorbell = null;
		Singleton<PlayerManager>.Instance.ActiveDoorbell = this;
		Singleton<PlayerManager>.Instance.ResetInteractionDelay();
	}

	/// <summary>
	/// The resident answers: the door's conversation (its QuestDoor) hands the parcel over through
	/// ConversationHandler.DeliverMailConversation; a door with no conversation takes it at once.
	/// </summary>
	private void OnRingDoorbell(Address address)
	{
		PlayerManager.OnRingDoorbell -= OnRingDoorbell;
		if (address != Address)
			return;
		QuestDoor conversation = GetComponent<QuestDoor>();
		if (conversation != null)
			conversation.StartConversation(address);
		else
			AttemptDelivery();
	}

	/// <summary>
	/// Hands the held parcel for this address over. From a conversation the conversation delivers
	/// it, and the door only stops asking for it.
	/// </summary>
	public void AttemptDelivery(bool fromConversation = false)
	{
		Mail mail = Singleton<PlayerManager>.Instance.GetMail(Address);
		if (mail == null)
			return;

		if (!fromConversation)
		{
			if (!Singleton<PlayerManager>.Instance.DeliverMail(mail))
				return;
			Singleton<TimeManager>.Instance.QueueTime(0, 0, minutesForDelivery);
		}

		if (mailWaypoint != null)
			mailWaypoint.gameObject.SetActive(false);
		currentActionState = DoorBellAction.None;
		InteractionText = string.Empty;
		Interactable.UpdateUI(InteractionText, (int)currentActionState);
	}
}
