/*
 * Drives a door that the player knocks on or rings to start an NPC conversation tied to a quest.
 * Trigger entry and exit and input-device changes recompute the state from the quest: Active
 * offers Ring with the knock or doorbell prompt, and anything else offers nothing. Pressing
 * Interact on this door plays the animation and subscribes StartConversation to
 * PlayerManager.OnRingDoorbell. That method fades to black, moves the player to the conversation
 * spot, starts the dialogue camera and fades back in. HideNPC and OnEndConversation later unhook
 * their handlers and reset the door and the player's doorbell references.
 */
using System.Collections;
using InControl;
using PixelCrushers.DialogueSystem;
using UnityEngine.Events;
using UnityEngine;
using Lanmevia;

public class QuestDoor : MonoBehaviour
{

	#region VARIABLES

	/// <summary>
	/// If this is not null, the text will replace 'Interact' on the players interactee.
	/// </summary>
	public string InteractionText = KNOCK_TEXT;

	/// <summary>
	/// Subtitle key to play when this prompt is active.
	/// </summary>
	[ConversationPopup(true)]
	public string ConversationKey;

	/// <summary>
	/// The quest key that must be set to Active or we do not pass Go.
	/// </summary>
	[QuestPopup(true)]
	public string QuestKey;

	/// <summary>
	/// Prompt texts; UpdateInteractionText and UpdateState choose one according to ActionType.
	/// </summary>
	public const string KNOCK_TEXT = "Knock on door";

	public const string RING_TEXT = "Ring doorbell";
	private const string ANIMATION_KEY_KNOCK_ON_DOOR = "KnockOnDoor";
	private const string ANIMATION_KEY_RING_DOORBELL = "RingDoorbell";

	/// <summary>
	/// What action is available if the player hasn't completed the quest requirements yet?
	/// </summary>
	public DoorBellAction currentActionState = DoorBellAction.Ring;

	public int ActionSoundIndex;

	public DoorBellActionType ActionType;

	private PlayerInteractable Interactable;

	public ConversationHandler ConversationHandlerNPC;

	public Transform ConversationSpotPlayer;

	public Address Address;


	private PlayerInteractable _NPCInteractable;

	private CustomDialogueManager mCustomDialogueManager;

	#endregion

	#region PROPERTIES

	/// <summary>
	/// Fetched from the NPC handler on first use and cached; ConversationHandlerNPC must be
	/// assigned before the first access.
	/// </summary>
	private PlayerInteractable NPCInteractable { get {


			if (_NPCInteractable == null)
			{

				_NPCInteractable = ConversationHandlerNPC.GetComponent<PlayerInteractable>();

			}
			return _NPCInteractable;
		}
	}

        /// <summary>
        /// Looked up by object name on each access until found, and returns null while no object
        /// with that name exists.
        /// </summary>
        public CustomDialogueManager CustomDialogueManager
        {
            get
            {

                if (mCustomDialogueManager == null)
                {

	                if (GameObject.Find("Custom Dialogue Manager"))
	                {
		                mCustomDialogueManager = GameObject.Find("Custom Dialogue Manager").GetComponent<CustomDialogueManager>();
	                }
                }

                return mCustomDialogueManager;
            }
        }

        #endregion

	#region MONOBEHAVIOUR METHODS

	void OnEnable()
	{
		Interactable = GetComponent<PlayerInteractable>();
		UpdateInteractionText();
		AddListeners();
	}

	void OnDisable()
	{
		if (!Singleton<GameManager>.applicationIsQuitting)
		{
			RemoveListeners();
		}
	}

	#endregion

	#region PUBLIC FUNCTIONS

	private void UpdateInteractionText()
	{
		if (ActionType == DoorBellActionType.KnockOnDoor)
		{
			InteractionText = KNOCK_TEXT;
		}
		else
		{
			InteractionText = RING_TEXT;
		}
	}

	private void AddListeners()
	{
		if (Interactable != null)
		{

			Interactable.OnEnterTrigger.AddListener(UpdateQuestStatus);
			Interactable.OnExitTrigger.AddListener(UpdateQuestStatus);
			Interactable.OnInput.AddListener(OnInput);
			Interactable.OnInputTypeChanged.AddListener(OnInputTypeChanged);
			// Sets which input action this interactable responds to; OnInput compares incoming
			// actions against the Interact name.
			Interactable.CurrentPlayerAction = Singleton<InputManager>.Instance.PlayerInput.Interact;
		}
		else
		{
			Debug.LogError("Unable to add listeners to null interactable", gameObject);
		}
	}

	private void RemoveListeners()
	{
		if (Interactable != null)
		{

			Interactable.OnEnterTrigger.RemoveListener(UpdateQuestStatus);
			Interactable.OnExitTrigger.RemoveListener(UpdateQuestStatus);
			Interactable.OnInput.RemoveListener(OnInput);
			Interactable.OnInputTypeChanged.RemoveListener(OnInputTypeChanged);
		}
	}

	private void UpdateQuestStatus()
	{
		UpdateState();
			// State is recomputed first so the UI receives the current prompt text and the action
			// as an int.
			Interactable.UpdateUI(InteractionText, (int)currentActionState);

	}


	private void OnInput(string action, GameObject obj)
	{
		if (CargoDoorHandler.InventoryOpen)
		{
			return;
		}
		if (PlayerManager.IsInteracting && Equals(obj, gameObject))
		{

			if (action == Singleton<InputManager>.Instance.PlayerInput.Interact.Name)
			{

				ExecuteFunction(currentActionState);
			}

		}
	}

	private void ExecuteFunction(DoorBellAction action)
	{
		if (action == DoorBellAction.None)
		{
			return;
		}

		PlayerInteractable.ActionOnArrival = null;


		if (Interactable.IsInteractionAllowed)
		{
			switch (action)
			{
				case DoorBellAction.Ring:

					// The conversation does not start here: StartConversation waits for
					// PlayerManager.OnRingDoorbell and unsubscribes itself when it runs, so each
					// ring gives one start.
					PlayerManager.OnRingDoorbell += StartConversation;

					// Resetting the trigger before setting it drops any trigger still pending from
					// an earlier press.
					Singleton<PlayerManager>.Instance.PlayerController.PlayerAnimator.ResetTrigger(ActionType == DoorBellActionType.KnockOnDoor ? ANIMATION_KEY_KNOCK_ON_DOOR : ANIMATION_KEY_RING_DOORBELL);
					Singleton<PlayerManager>.Instance.PlayerController.PlayerAnimator.SetTrigger(ActionType == DoorBellActionType.KnockOnDoor ? ANIMATION_KEY_KNOCK_ON_DOOR : ANIMATION_KEY_RING_DOORBELL);

					// Clearing the state makes further Interact presses do nothing until
					// UpdateState runs again.
					currentActionState = DoorBellAction.None;
					InteractionText = string.Empty;
					Singleton<PlayerManager>.Instance.ActiveDoorbell = null;
					Singleton<PlayerManager>.Instance.ActiveQuestDoorbell = this;
					break;

				// Deliver is accepted but does nothing beyond resetting the interaction delay
				// below.
				case DoorBellAction.Deliver:
					break;
			}
			Singleton<PlayerManager>.Instance.ResetInteractionDelay();
		}
	}


	/// <summary>
	/// Start a convo with the NPC. Show NPC and fade back in, at the same time, opening up on the NPC.
	/// </summary>
	/// <param name="address"></param>
	public void StartConversation(Address address)
	{
		currentActionState = DoorBellAction.None;
		InteractionText = string.Empty;
		if (Singleton<TimeManager>.HasInstance)
		{
			// HideNPC later calls FadeMinimap with the last two values swapped.
			Singleton<TimeManager>.Instance.FadeMinimap(1f, 1f, 0.0f);
		}

		// Everything in this callback runs after the fade to black. The unsubscribe at the end
		// runs as soon as CameraFadeToBlack returns, whether or not its callback has run yet.
		Singleton<CameraManager>.Instance.CameraFadeToBlack(() =>
		{


			DialogueManager.instance.conversationEnded += OnEndConversation;

			var dse = FindObjectOfType<DialogueSystemEvents>();
			// If the conversation is cancelled, the Transform overload of HideNPC restores the
			// door state.
			if (dse != null) dse.conversationEvents.onConversationCancelled.AddListener(HideNPC);


			StartCoroutine(WaitForFadeComplete(() =>
			{
				if (!string.IsNullOrEmpty(ConversationKey))
				{
					Singleton<GameManager>.Instance.LastInteracted = NPCInteractable;
					// Moves the player to ConversationSpotPlayer before the conversation camera is
					// initialised.
					ShowNPC();
					HeadLookControllerExtension.InvokeTargetRefresh();
					Singleton<ConversationManager>.Instance.ActiveConversation = ConversationHandlerNPC;
					CustomDialogueManager.SetDialogueText(ConversationKey, Color.white);
					ConversationHandlerNPC.ConversationCameraController.Initialize();
					ConversationHandlerNPC.ConversationCameraController.TransitionToConversation();
					// The screen stays black for one second and then fades back in over 0.5
					// seconds; only then is HideNPC hooked to OnCameraObscured.
					StartCoroutine(Wait(1f, () =>
					{
						Singleton<CameraManager>.Instance.CameraFadeFromBlack(0.5f, () =>
						{
							Singleton<CameraManager>.Instance.OnCameraObscured += HideNPC;
						});
					}));
				}
				else
				{
					Debug.LogError("Attempting to start conversation with empty key", gameObject);
				}
			}));
		}, 0.6f);

		// unsubscribe from door ring
		PlayerManager.OnRingDoorbell -= StartConversation;
	}

	/// <summary>
	/// Only moves the player and does not touch the NPC. ConversationSpotPlayer must be set
	/// whenever ConversationHandlerNPC is.
	/// </summary>
	private void ShowNPC()
	{
		if (ConversationHandlerNPC)
		{
			Singleton<PlayerManager>.Instance.PlayerController.transform.position = ConversationSpotPlayer.position;
			Singleton<PlayerManager>.Instance.PlayerController.transform.rotation = ConversationSpotPlayer.rotation;
		}
	}

	private void HideNPC(Transform t)
	{
		HideNPC(); // wrap call in one that takes a slightly different type.
	}

	/// <summary>
	/// Unsubscribes itself first, so each subscription hides at most once. UpdateState then
	/// restores the prompt if the quest is still Active.
	/// </summary>
	private void HideNPC()
	{
		Singleton<CameraManager>.Instance.OnCameraObscured -= HideNPC;
		Singleton<TimeManager>.Instance.FadeMinimap(1f, 0f, 1f);
		currentActionState = DoorBellAction.None;
		InteractionText = string.Empty;
		UpdateState();
	}

	private IEnumerator WaitForFadeComplete(System.Action callback)
	{
		// Waits until the camera has no fade routine and no active fade, and TimeManager's date
		// fade has ended.
		yield return new WaitUntil(() => Singleton<CameraManager>.Instance.FadeRoutine == null && !Singleton<CameraManager>.Instance.IsFadeActive && !TimeManager.FadeDateActive);
		callback?.Invoke();
	}

	/// <summary>
	/// Fixed half-second delay; StartConversation uses the overload that takes seconds.
	/// </summary>
	private IEnumerator Wait(System.Action callback)
	{
		yield return Yielders.Get(0.5f);
		callback?.Invoke();
	}

	private IEnumerator Wait(float seconds, System.Action callback)
	{
		yield return Yielders.Get(seconds);
		callback?.Invoke();
	}

	/// <summary>
	/// Runs when the Dialogue System conversation ends. Clears both doorbell references on
	/// PlayerManager and resets the NPC's conversation cameras when they exist.
	/// </summary>
	public void OnEndConversation(Transform t)
	{
		Singleton<PlayerManager>.Instance.ActiveDoorbell = null;
		Singleton<PlayerManager>.Instance.ActiveQuestDoorbell = null;
		DialogueManager.instance.conversationEnded -= OnEndConversation;
		if (ConversationHandlerNPC != null && ConversationHandlerNPC.ConversationCameraController != null)
		{
			ConversationHandlerNPC.ConversationCameraController.ResetConversationCameras(ConversationHandlerNPC.transform);
		}
	}

	private void OnInputTypeChanged(BindingSourceType type)
	{
		UpdateQuestStatus();
	}


	public void UpdateState()
	{
		// While the inventory is open, the previous state and text are kept unchanged.
		if (CargoDoorHandler.InventoryOpen)
		{
			return;
		}

		// Any quest state other than Active leaves the door with no action and an empty prompt.
		if (QuestLog.GetQuestState(QuestKey) == QuestState.Active)
		{
			currentActionState = DoorBellAction.Ring;
			InteractionText = ActionType == DoorBellActionType.KnockOnDoor ? KNOCK_TEXT : RING_TEXT;
		}
		else
		{
			currentActionState = DoorBellAction.None;
			InteractionText = string.Empty;
		}
	}

	#endregion
}
