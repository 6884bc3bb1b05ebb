/*
 * Turns a trigger collider into a point where the player can interact, and sends the player to a
 * stand point before the interaction fires. Trigger enter, stay and exit set InRange,
 * PlayerManager.IsInteracting and PlayerManager.LastInteractedObject, and raise OnEnterTrigger or
 * OnExitTrigger. ManualUpdate, while nothing blocks input, runs ListenForInputEvent. That method
 * either raises OnInput at once or stores it in the static ActionOnArrival and starts navigation.
 * OnArrival, which a coroutine started by OnEnable adds as a listener on the player controller,
 * then runs that stored action. Conversation handlers can also start on their own through a
 * Dialogue System Lua flag and a distance check.
 */
#region

using Lanmevia;
using InControl;
using PixelCrushers.DialogueSystem;
using System;
using System.Collections;
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using UnityEngine.UI;

#endregion

/// <summary>
/// Raised with the name of the action that fired and this interactable's GameObject.
/// </summary>
[System.Serializable]
public class InputEvent : UnityEvent<string, GameObject>
{
}

/// <summary>
/// Reports the binding source type when the device the player uses changes while this object is in
/// range.
/// </summary>
[System.Serializable]
public class InputSourceEvent : UnityEvent<BindingSourceType>
{
}

/// <summary>
/// Unity adds a Collider along with this component, and the trigger callbacks below depend on it.
/// </summary>
[RequireComponent(typeof(Collider))]
public class PlayerInteractable : MonoBehaviour
{
    /// <summary>
    /// When false, every PressedAlternate property returns false, so only CurrentPlayerAction can
    /// trigger an interaction.
    /// </summary>
    [Tooltip("Use the alternate input system. This allows 2 sets of input (positive, negative).")]
    public bool UseAlternateInput;
    /// <summary>
    /// SetActions overwrites this on enable and on resume, so a value set in the inspector does not
    /// last. Its Name is what OnInput carries.
    /// </summary>
    public PlayerAction CurrentPlayerAction;
    public PlayerAction InputPositive;
    public PlayerAction InputNegative;
    public bool useAlternatePositiveAction;
    [HideInInspector] public InputSourceEvent OnInputTypeChanged = new InputSourceEvent();

    /// <summary>
    /// Stand point for the player. When it is null, both navigation methods return without moving
    /// the player. Its distance from this object is the radius used in SendPlayerToTarget.
    /// </summary>
    public Transform PlayerTarget;


    /// <summary>
    /// Used as the symmetric limit when SendPlayerToTarget clamps the player's signed angle.
    /// </summary>
    [Tooltip("Max angle (+/-) we can stray from standing directly infront of the object (0 degrees).")]
    public float AngleDiff = 45f;
    // The angle relative to the target 
    public float LookAtAngle = 0f;
    /// <summary>
    /// Last destination computed by SendPlayerToTarget, drawn as the red gizmo cube.
    /// </summary>
    public Vector3 PointOnCircle = Vector3.zero;
    public  float GizmoSize = 0.5f;
    /// <summary>
    /// Built in Start. A character named "Shop Keeper" gives the Lua variable
    /// "ShopKeeper.AutoPlayDialogue".
    /// </summary>
    private string AutoPlayVariableTag = "";
    /// <summary>
    /// Radius of the circle around this object. It stays 1 until SendPlayerToTarget measures the
    /// distance to PlayerTarget.
    /// </summary>
    private float TargetDistance = 1f;
    private readonly Vector3 normal = Vector3.up;
    private float BaseAngleDiff = 270f;

    [HideInInspector] public UnityEvent OnEnterTrigger;
    [HideInInspector] public UnityEvent OnExitTrigger;
    [HideInInspector] public InputEvent OnInput;
    public bool InRange;
    /// <summary>
    /// One of the conditions in IsInteractionAllowed, so clearing it blocks input without disabling
    /// the component.
    /// </summary>
    [HideInInspector] public bool IsAvailable = true;
    /// <summary>
    /// Part of the auto-conversation cycle in CheckForPlayerProximity. While it is true, a
    /// conversation can start only after the player comes within MIN_DISTANCE_AUTO_CONVERSATION.
    /// </summary>
    [HideInInspector] public bool AutoConversationInactive = false;

    /// <summary>
    /// Reads a boolean Dialogue System variable. If the variable is missing, it logs an error and
    /// returns true, so auto-play stays on.
    /// </summary>
    public bool AutoPlayDialogue
    {
        get
        {
            if (DialogueLua.DoesVariableExist(AutoPlayVariableTag))
            {
                return DialogueLua.GetVariable(AutoPlayVariableTag).asBool;
            }
            else
            {
                Debug.LogError($"Variable for {ConversationHandler.CharacterName} could not be found, variable search: \"{AutoPlayVariableTag}\"");
                return true;
            }
        }
    }

    /// <summary>
    /// The action is static, so one pending action is shared by every interactable. Each new
    /// registration overwrites the previous one. OnArrival clears it and then runs it.
    /// </summary>
    public static Action ActionOnArrival;
    public const float MAX_DISTANCE_INTERACTION = 0.25f;
    /// <summary>
    /// Distance from this object, toward the player, at which SendPlayerToInspectTarget places the
    /// destination.
    /// </summary>
    public const float MAX_DISTANCE_INSPECTION = 3f;
    /// <summary>
    /// Boundary that CheckForPlayerProximity uses both to start an auto conversation and to re-arm
    /// it.
    /// </summary>
    public const float MIN_DISTANCE_AUTO_CONVERSATION = 5f;
    private const float MIN_DISTANCE_UPDATE = 10f;
    /// <summary>
    /// Last device type that UpdateInputType accepted, used to ignore repeated notifications.
    /// </summary>
    private BindingSourceType lastUpdatedDeviceType;
    private Vector3 targetLookAtPosition;
    /// <summary>
    /// Search radius passed to NavMesh.SamplePosition in IsAgentOnNavMesh.
    /// </summary>
    float onMeshThreshold = 1f;
    private bool isGhostBlastersGame;

    /// <summary>
    /// Musings do not count as conversations here, so they do not block interaction.
    /// </summary>
    public bool IsConversationActive
    {
        get
        {
            return CustomDialogueManager.IsConversationActive && !CustomDialogueManager.IsPlayingMusing;
        }
    }
    /// <summary>
    /// True only when no global state blocks input: cooldown, map, fade, evening and end-of-day
    /// events, date fade, photo camera, an ongoing movement action or an arcade session. An arcade
    /// interactable still accepts input during its own session.
    /// </summary>
    public bool IsInteractionAllowed
    {
        get
        {
            return !PlayerManager.Instance.IsCooldownActive &&
                !MapBehaviour.IsOpen &&
                !CameraManager.Instance.IsFadeActive &&
                !EveningMenu.EveningEventActive &&
                !EndDayEvent.EndDayEventActive &&
                !TimeManager.FadeDateActive &&
                !PhotoCamera.enabled &&
                !PlayerMovementController.isDoingAction &&
                IsAvailable &&
                IsArcadeOrNotPlaying;
        }
    }

    private Collider mCollider;

    /// <summary>
    /// These cached lookups query again whenever the cached reference compares equal to null. That
    /// includes a component that Unity has destroyed.
    /// </summary>
    private Collider Collider
    {
        get
        {
            if (mCollider == null)
            {
                mCollider = GetComponent<Collider>();
            }
            return mCollider;
        }
    }

    private ItemInteractable mItem;

    private ItemInteractable Item
    {
        get
        {
            if (mItem == null)
            {
                mItem = GetComponent<ItemInteractable>();
            }
            return mItem;
        }
    }

    private MailboxHandler mMailbox;

    private MailboxHandler Mailbox
    {
        get
        {
            if (mMailbox == null)
            {
                mMailbox = GetComponent<MailboxHandler>();
            }
            return mMailbox;
        }
    }

    private CargoDoorHandler _cargoDoor;

    private CargoDoorHandler CargoDoorHandler
    {
        get
        {
            if (_cargoDoor == null)
            {
                _cargoDoor = GetComponent<CargoDoorHandler>();
            }
            return _cargoDoor;
        }
    }

    public bool HasItemInspectKey()
    {
        return Item != null && Item.HasKey();
    }

    /// <summary>
    /// Only the object that owns PlayerManager.LastInteractedObject, or any object when no one owns
    /// it, may update the shared prompt. It must also be active and enabled.
    /// </summary>
    public bool IsUpdateAllowed
    {
        get
        {
            if (PlayerManager.LastInteractedObject == gameObject || PlayerManager.LastInteractedObject == null)
            {
                if (gameObject.activeInHierarchy)
                {
                    return isActiveAndEnabled;
                }
            }
            return false;
        }
    }

    public float DistanceToPlayer
    {
        get
        {
            return Vector3.Distance(transform.position, PlayerManager.Instance.PlayerController.transform.position);
        }
    }

    /// <summary>
    /// Returns the squared distance on the XZ plane, ignoring height, so compare it with squared
    /// thresholds. Offsets of (3, 5, 4) give 9 + 16 = 25.
    /// </summary>
    public float RealDistanceToPlayer
    {
        get
        {
            return GetSqrDistXZ(transform.position, PlayerManager.Instance.PlayerController.transform.position);
        }
    }

    public static float GetSqrDistXZ(Vector3 a, Vector3 b)
    {
        return new Vector3(a.x - b.x, 0, a.z - b.z).sqrMagnitude;
    }

    private VanTransitionTrigger _vtt;

    private VanTransitionTrigger VanTransitionTrigger
    {
        get
        {
            if (_vtt == null)
            {
                _vtt = GetComponent<VanTransitionTrigger>();
            }
            return _vtt;
        }
    }

    private ConversationHandler _conversation;

    private ConversationHandler ConversationHandler
    {
        get
        {
            if (_conversation == null)
            {
                _conversation = GetComponent<ConversationHandler>();
            }
            return _conversation;
        }
    }

    public void Inspect()
    {
        // Reads the field, not the property. Start has already filled it through the
        // ConversationHandler property when a handler exists.
        if (_conversation != null)
        {
            if (!_conversation.IsInteractableArticy)
            {
                return;
            }
        }

        if (HasItemInspectKey() && IsInteractionAllowed && !IsConversationActive)
        {
            // Turns the player toward this object, starts the item's dialogue, hides the prompt
            // and ends the in-range interaction state.
            PlayerManager.Instance.PlayerController.LookAt = transform;
            PlayerManager.Instance.PlayerController.LookAtDestination();
            Item.SetDialogue();
            UserInterfaceManager.Instance.Hide();
            PlayerManager.IsInteracting = false;
        }
    }

    private void Start()
    {
        InRange = false;
        if (ConversationHandler != null)
        {
            // Spaces are removed after the postfix is appended, so the Lua variable name contains
            // no spaces.
            AutoPlayVariableTag = (ConversationHandler.CharacterName + AUTOPLAY_POSTFIX).Replace(" ", "");
        }
    }

    public void ManualUpdate()
    {
        // Returns early during a conversation or a pause, so no input, proximity or walk-cancel
        // handling runs.
        if (IsConversationActive)
        {
            return;
        }
        if (GameManager.IsGamePausedByPlayer || GameManager.IsGamePaused)
        {
            return;
        }

        // The screen can still be black once a fade's flag has dropped (the end of a
        // conversation waits there before fading back), so that is checked as well.
        if (!CameraManager.Instance.IsFadeActive
            && !CameraManager.Instance.ActualScreenObscured
            && !GameManager.IsGamePaused
            && !InputManager.Instance.IsCooldownActive
            && InRange
            && !PlayerManager.Instance.IsInVehicle)
        {
            ListenForInputEvent();

            // Auto-play needs the controller's switch to be on and applies only to objects that
            // have a conversation handler.
            if (ConversationHandler != null)
            {
                if (PlayerManager.Instance.PlayerController.AutoPlayDialogueSwitch && !IsConversationActive)
                {
                    CheckForPlayerProximity(DistanceToPlayer);
                }
            }

            // A Walk press cancels any pending arrival action for every interactable and resets
            // the controller, so the player can walk away from a queued interaction.
            if (InputManager.Instance.PlayerInput.Walk.WasPressed)
            {
                if (ActionOnArrival != null)
                {
                    ActionOnArrival = null;
                    PlayerManager.Instance.PlayerController.Reset();
                }
                InputManager.Instance.ResetCooldown();
                PlayerManager.Instance.ResetInteractionDelay();
            }
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        // Only an active object tagged Player counts. Any other collider entering the trigger is
        // ignored.
        if (other.CompareTag(PLAYER_TAG) && other.gameObject.activeInHierarchy)
        {
            if (PlayerManager.LastInteractedObject == null || PlayerManager.LastInteractedObject != gameObject)
            {
                PlayerManager.LastInteractedObject = gameObject;
            }
            UserInterfaceManager.Instance.Hide();

            // With a mouse as the last input, the current ControllerImageLibrary type is passed
            // back in. UpdateActions then sees no change, so the prompt keeps its keyboard or
            // controller style.
            if (InputManager.Instance.PlayerInput.RebindingActions.LastInputType != BindingSourceType.MouseBindingSource)
            {
                UpdateActions(InputManager.Instance.PlayerInput.RebindingActions.LastInputType);
            }
            else
            {
                UpdateActions(ControllerImageLibrary.lastInputType);
            }

            PlayerManager.IsInteracting = true;
            PlayerManager.Instance.AllowInteraction();
            InRange = true;
            SendEvent(OnEnterTrigger);
        }
    }

    /// <summary>
    /// Requires UseAlternateInput. Being pressed this frame is enough, unlike the main action,
    /// which fires on release.
    /// </summary>
    private bool PressedAlternateInput
    {
        get
        {
            return UseAlternateInput && (InputPositive.WasPressed || InputNegative.WasPressed);
        }
    }

    private bool PressedAlternateInputPositive
    {
        get
        {
            return UseAlternateInput && InputPositive.WasPressed;
        }
    }

    private bool PressedAlternateInputNegative
    {
        get
        {
            return UseAlternateInput && InputNegative.WasPressed;
        }
    }

    private void AlternateRegisterOnArrival()
    {
        // If both are pressed in the same frame, the positive input wins.
        if (PressedAlternateInputPositive)
        {
            ActionOnArrival = () =>
            {
                SendEvent(OnInput, InputPositive.Name, gameObject);
            };
        }
        else if (PressedAlternateInputNegative)
        {
            ActionOnArrival = () =>
            {
                SendEvent(OnInput, InputNegative.Name, gameObject);
            };
        }
    }

    /// <summary>
    /// Used during an arcade session, where the event fires at once with no walk to a stand point.
    /// </summary>
    private void AlternateFireEvent()
    {
        if (PressedAlternateInputPositive)
        {
            SendEvent(OnInput, InputPositive.Name, gameObject);
        }
        else if (PressedAlternateInputNegative)
        {
            SendEvent(OnInput, InputNegative.Name, gameObject);
        }
    }

    private bool hasMail;
    private Mail cachedMail;

    /// <summary>
    /// Flow: gate checks, then alternate input, then the mailbox checks, then registering the main
    /// action. After that it either runs the action in place or sends the player to a stand point.
    /// OnArrival later runs the registered action.
    /// </summary>
    private void ListenForInputEvent()
    {
        if (!InRange)
        {
            return;
        }

        if (_conversation != null && !_conversation.IsInteractableArticy)
        {
            return;
        }

        if (IsConversationActive || !IsInteractionAllowed)
        {
            return;
        }


        bool pressedAlternateInput = PressedAlternateInput;
        // && binds tighter than ||. So this passes when the main action was released, or when an
        // alternate input was pressed.
        if ((CurrentPlayerAction != null && CurrentPlayerAction.WasReleased || pressedAlternateInput)
            && InRange
            && PlayerManager.IsInteracting
            && base.enabled)
        {
            if (pressedAlternateInput)
            {
                if (ArcadeInteractable.IsPlayerPlaying)
                {
                    AlternateFireEvent();
                }
                else
                {
                    AlternateRegisterOnArrival();
                }
            }

            if (UserInterfaceManager.Instance.ElementsFaded)
            {
                UserInterfaceManager.Instance.Hide();
            }

            // Cached in fields, so the lambda in Find and later code see the same delivery state.
            hasMail = Mailbox != null && PlayerManager.Instance.CanDeliverMail(new Mail(Mailbox.MailBox.Address));

            // Objects without a mailbox always continue. A mailbox continues only when the player
            // can deliver mail to its address.
            if (Mailbox == null || hasMail)
            {
                if (hasMail)
                {
                    cachedMail = PlayerManager.Instance.DeliveryData.Deliveries.Find(x => x.Address == Mailbox.MailBox.Address);
                    // Stops when the mail is already delivered. It also stops when the player
                    // holds no package and the mail's BagID is negative.
                    if (cachedMail.IsDelivered
                        || !PlayerManager.Instance.IsHoldingPackage
                        && cachedMail.BagID < 0)
                    {
                        return;
                    }
                }

                // An alternate press keeps the action registered above. Only the main action
                // overwrites ActionOnArrival here.
                if (!pressedAlternateInput)
                {
                    if (!GameManager.IsGamePaused && !GameManager.IsGamePausedByPlayer)
                    {
                        ActionOnArrival = () =>
                        {
                            SendEvent(OnInput, CurrentPlayerAction.Name, gameObject);
                        };
                    }
                }

                // When the player is off the NavMesh or sitting on a bench, no navigation can
                // follow. The pending action runs where the player stands and, unlike in
                // OnArrival, stays set.
                if (!IsAgentOnNavMesh(PlayerManager.Instance.PlayerController.gameObject) || BenchHandler.IsSitting)
                {
                    if (ActionOnArrival != null && !GameManager.IsGamePaused && !GameManager.IsGamePausedByPlayer)
                    {
                        ActionOnArrival();
                    }
                }
                else
                {
                    // A bench refuses while the player holds an item or a package, or on the intro
                    // day. The registered action stays pending.
                    if (BenchHandler != null)
                    {
                        if (PlayerManager.Instance.IsHoldingItem ||
							PlayerManager.Instance.IsHoldingPackage ||
							TimeManager.Instance.IsIntroDay)
                        {
                            return;
                        }
                    }


                    // A doorbell in any state other than Ring acts in place without moving the
                    // player.
                    if (Doorbell != null && Doorbell.currentActionState != DoorBellAction.Ring)
                    {
                        if (ActionOnArrival != null && !GameManager.IsGamePaused && !GameManager.IsGamePausedByPlayer)
                        {
                            ActionOnArrival();
                        }
                        return;
                    }


                    // Objects without a conversation handler get a computed stand point. NPCs go
                    // through the controller's own NPC navigation.
                    if (ConversationHandler == null)
                    {
                        SendPlayerToTarget();
                    }
                    else
                    {
                        SendPlayerToTargetNPC();
                    }
                }
            }
        }
    }

    private BenchHandler _bench;

    private BenchHandler BenchHandler
    {
        get
        {
            if (_bench == null)
            {
                _bench = GetComponent<BenchHandler>();
            }
            return _bench;
        }
    }

    InteractableDoorbell _doorbell;

    InteractableDoorbell Doorbell
    {
        get
        {
            if (_doorbell == null)
            {
                _doorbell = GetComponent<InteractableDoorbell>();
            }
            return _doorbell;
        }
    }

    /// <summary>
    /// True when a NavMesh point lies within onMeshThreshold and matches the agent's X and Z
    /// approximately. Height is ignored, so standing above the mesh still counts, but a nearest
    /// point 0.5 to the side does not.
    /// </summary>
    public bool IsAgentOnNavMesh(GameObject agentObject)
    {
        if (NavMesh.SamplePosition(agentObject.transform.position, out NavMeshHit hit, onMeshThreshold, NavMesh.AllAreas)
            && Mathf.Approximately(agentObject.transform.position.x, hit.position.x)
            && Mathf.Approximately(agentObject.transform.position.z, hit.position.z))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// An arcade interactable stays usable during a session. Other objects are blocked while any
    /// arcade game is being played.
    /// </summary>
    private bool IsArcadeOrNotPlaying
    {
        get
        {
            return isGhostBlastersGame || !ArcadeInteractable.IsPlayerPlaying;
        }
    }

    /// <summary>
    /// Uses hysteresis around 5 units. OnEnable arms the check. Coming within 5 units disarms it
    /// and, if auto-play is on, queues OnInput and walks the player to the NPC. Moving beyond 5
    /// units re-arms it. While disarmed and in range, an auto-start that is still running is
    /// completed by calling OnArrival directly.
    /// </summary>
    private void CheckForPlayerProximity(float distanceToPlayer)
    {
        if (AutoConversationInactive)
        {
            if (distanceToPlayer <= MIN_DISTANCE_AUTO_CONVERSATION)
            {
                AutoConversationInactive = false;
                if (AutoPlayDialogue)
                {
                    ActionOnArrival = () =>
                    {
                        SendEvent(OnInput, CurrentPlayerAction.Name, gameObject);
                        PlayerManager.Instance.PlayerController.IsAutoStarting = false;
                    };
                    SendPlayerToTargetNPC();
                    PlayerManager.Instance.PlayerController.UpdateAgentVelocity();
                    // Cleared right after navigation starts, and again by the action itself when
                    // the player arrives.
                    PlayerManager.Instance.PlayerController.IsAutoStarting = false;
                }
            }
        }
        else
        {
            if (distanceToPlayer > MIN_DISTANCE_AUTO_CONVERSATION && AutoPlayDialogue)
            {
                AutoConversationInactive = true;
            }
            else
            {
                if (PlayerManager.Instance.PlayerController.IsAutoStarting && InRange && AutoPlayDialogue)
                {
                    OnArrival();
                }
            }
        }
    }

    private void Awake()
    {
        // Checked once here, so adding or removing ArcadeInteractable later does not change
        // IsArcadeOrNotPlaying.
        isGhostBlastersGame = GetComponent<ArcadeInteractable>() != null;
        InRange = false;
    }

    private void OnEnable()
    {
        SetActions();
        GameManager.OnResume += OnResume;
        if (!PlayerManager.applicationIsQuitting)
        {
            // The player controller may not exist yet, so adding the OnArrival listener is
            // deferred to a coroutine.
            StartCoroutine(AddEventListenerWait());
        }
        // If the broadcaster does not exist yet, this object gets no device-change notifications
        // until it is enabled again.
        if(InputTypeBroadcaster.Instance != null)
        {
            InputTypeBroadcaster.Instance.LastInputTypeChanged += UpdateInputType;
        }
        WorldTransition.OnTransition += OnTransition;
        if (Mailbox != null)
        {
            // Preset for mailboxes. SendPlayerToTarget recomputes it when navigating.
            LookAtAngle = 270f;
        }

        AutoConversationInactive = true;
        // Registers this object once in the shared list. OnDisable removes it again.
        if (InteractableManager.Interactables != null)
        {
            if (!InteractableManager.Interactables.Contains(this))
            {
                InteractableManager.Interactables.Add(this);
            }
        }
    }

    /// <summary>
    /// Actions are rebound after a pause, because SetActions reads the current bindings from
    /// PlayerInput.
    /// </summary>
    private void OnResume(bool requestedByUser)
    {
        SetActions();
    }

    /// <summary>
    /// A world transition forgets the in-range state, so the next trigger enter or stay sets it
    /// again.
    /// </summary>
    private void OnTransition(bool transitioningToPlayer)
    {
        InRange = false;
    }

    IEnumerator AddEventListenerWait()
    {
        // Yields one frame at a time until the player controller exists or the application starts
        // quitting.
        while (!PlayerManager.applicationIsQuitting && PlayerManager.Instance.PlayerController == null)
        {
            yield return null;
        }
        PlayerManager.Instance.PlayerController.OnArrival.AddListener(OnArrival);
    }

    /// <summary>
    /// Always hides the prompt first, so returning early leaves nothing shown. A prompt is shown
    /// only when positiveActionState is nonzero, no auto-start is running and an action is bound.
    /// </summary>
    public void UpdateUI(string txtPositive, int positiveActionState = 0)
    {
        UserInterfaceManager.Instance.Hide();
        if (MapBehaviour.IsOpen || !IsUpdateAllowed || CameraManager.Instance.IsFadeActive || !IsUserInterfaceUpdateAllowed)
        {
            return;
        }

        if (positiveActionState != 0)
        {
            if (!PlayerManager.Instance.PlayerController.IsAutoStarting)
            {
                if (CurrentPlayerAction != null)
                {
                    UserInterfaceManager.Instance.ShowUIElementPositive(txtPositive, ControllerImageLibrary.Instance.FindKeyForInput(CurrentPlayerAction));
                }
            }
        }
    }

    public bool IsUserInterfaceUpdateAllowed
    {
        get
        {
            // Unlike IsConversationActive, this reads the Dialogue System manager directly, while
            // musings are still allowed.
            if (InRange && !UserInterfaceManager.Instance.ElementsFaded && (!DialogueManager.IsConversationActive || CustomDialogueManager.IsPlayingMusing))
            {
                if (PlayerMovementController.AllowInput)
                {
                    return IsInteractionAllowed;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// A van transition trigger takes the enter-vehicle binding. Everything else uses the interact
    /// binding.
    /// </summary>
    private void SetActions()
    {
        if (VanTransitionTrigger != null)
        {
            CurrentPlayerAction = InputManager.Instance.PlayerInput.EnterVehicle;
        }
        else
        {
            CurrentPlayerAction = InputManager.Instance.PlayerInput.Interact;
        }
    }

    /// <summary>
    /// Mouse input is stored as keyboard and None is ignored. The comparison happens before that
    /// mapping, so a mouse event while the type is keyboard rewrites the same value.
    /// </summary>
    public void UpdateActions(BindingSourceType type)
    {
        if (ControllerImageLibrary.lastInputType != type && type != BindingSourceType.None)
        {
            if (type == BindingSourceType.MouseBindingSource)
            {
                type = BindingSourceType.KeyBindingSource;
            }
            ControllerImageLibrary.lastInputType = type;
        }
    }

    public const string PLAYER_TAG = "Player";

    /// <summary>
    /// Records the device type even when out of range. A later event of the same type is then
    /// ignored, so entering the trigger is what refreshes the prompt.
    /// </summary>
    private void UpdateInputType(BindingSourceType type)
    {
        if (type == lastUpdatedDeviceType || type == BindingSourceType.MouseBindingSource || type == BindingSourceType.None)
        {
            return;
        }

        if (InRange && PlayerManager.IsInteracting && !IsConversationActive)
        {
            UpdateActions(type);
            OnInputTypeChanged.Invoke(type);
        }
        lastUpdatedDeviceType = type;
    }

    private void OnDisable()
    {
        InRange = false;

        GameManager.OnResume -= OnResume;
        WorldTransition.OnTransition -= OnTransition;
        CleanUp();
        // While quitting, the shared list is left alone, because it may already be gone.
        if (!GameManager.applicationIsQuitting)
        {
            if (InteractableManager.Interactables.Contains(this))
            {
                InteractableManager.Interactables.Remove(this);
            }
        }
    }

    /// <summary>
    /// Removes the arrival listener and the device-change handler. Any exception during teardown is
    /// logged instead of thrown.
    /// </summary>
    private void CleanUp()
    {
        try
        {
            if (!PlayerManager.applicationIsQuitting)
            {
                if (PlayerManager.Instance)
                {
                    if (InputManager.Instance)
                    {
                        if (PlayerManager.Instance.PlayerController != null)
                        {
                            if (PlayerManager.Instance.PlayerController.OnArrival != null)
                            {
                                PlayerManager.Instance.PlayerController.OnArrival.RemoveListener(OnArrival);
                            }
                        }
                        InputTypeBroadcaster.Instance.LastInputTypeChanged -= UpdateInputType;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Debug.LogError(ex);
        }
    }

    private void OnArrival()
    {
        // The action is cleared before it runs, so an action registered during the call survives.
        // While the game is paused the action stays pending for a later arrival.
        if (ActionOnArrival != null)
        {
            if (!GameManager.IsGamePaused)
            {
                Action action = ActionOnArrival;
                ActionOnArrival = null;
                action();
            }
        }
    }

    /// <summary>
    /// Keeps InRange true while the player stays inside. In each physics step where the prompt is
    /// hidden and no fade is active, OnEnterTrigger is raised again.
    /// </summary>
    private void OnTriggerStay(Collider other)
    {
        if (other.CompareTag(PLAYER_TAG) && other.gameObject.activeInHierarchy)
        {
            if (!InRange)
            {
                InRange = true;
            }
            if (UserInterfaceManager.Instance.IsHidden)
            {
                UserInterfaceManager.Instance.Hide();
                PlayerManager.IsInteracting = true;
                InRange = true;
                if (CameraManager.Instance.IsFadeActive)
                {
                    return;
                }
                SendEvent(OnEnterTrigger);
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        // Unlike enter and stay, exit does not check whether the player object is active, so the
        // state is cleared even when the player is deactivated.
        if (other.CompareTag(PLAYER_TAG))
        {
            if (PlayerManager.LastInteractedObject == gameObject)
            {
                PlayerManager.LastInteractedObject = null;
            }
            InRange = false;

            PlayerManager.IsInteracting = false;
            UserInterfaceManager.Instance.Hide();
            SendEvent(OnExitTrigger);
        }
    }

    public static void ResetActions()
    {
        // Clears the pending action shared by all interactables.
        ActionOnArrival = null;
    }

    /// <summary>
    /// Point on a circle of the given radius around this object's XZ position. The angle is in
    /// degrees and reduced by the object's yaw, and the height comes from source. At the origin
    /// with yaw 0, an angle of 90 and a radius of 2, the result is (0, y, 2).
    /// </summary>
    public Vector3 GetPointInCircle(Transform source, float angle, float radius)
    {
        Vector2 v2c = new Vector2(transform.position.x, transform.position.z);
        angle -= transform.rotation.eulerAngles.y;
        float xr = (float)((radius) * Mathf.Cos(angle * Mathf.PI / 180f)) + v2c.x;
        float yr = (float)((radius) * Mathf.Sin(angle * Mathf.PI / 180f)) + v2c.y;
        return new Vector3(xr, source.position.y, yr);
    }

    public const string AUTOPLAY_POSTFIX = ".AutoPlayDialogue";

    /// <summary>
    /// PlayerTarget only gates the call here. The controller navigates toward this object's
    /// transform.
    /// </summary>
    private void SendPlayerToTargetNPC()
    {
        if (PlayerTarget == null)
        {
            return;
        }
        PlayerManager.Instance.PlayerController.StartNavigationToNPC(transform, this);
    }

    private Vector3 targetDirection = Vector3.zero;
    private Vector3 baseTargetDirection = Vector3.zero;

    /// <summary>
    /// Places the destination on the circle through PlayerTarget. The player's side of the object
    /// is kept, but held within AngleDiff of the stand direction. With AngleDiff 45, a player 70
    /// degrees off that direction is sent to the point 45 degrees off.
    /// </summary>
    private void SendPlayerToTarget()
    {
        if (PlayerTarget == null)
        {
            return;
        }

        targetDirection = PlayerManager.Instance.PlayerController.transform.position - transform.position;
        baseTargetDirection = PlayerTarget.position - transform.position;
        TargetDistance = Vector3.Distance(transform.position, PlayerTarget.position);

        targetLookAtPosition = transform.position + (targetDirection.normalized * TargetDistance);
        // 360 minus the unsigned angle between the stand direction and the object's right axis. A
        // PlayerTarget straight to the right gives 360.
        BaseAngleDiff = 360-Vector3.Angle(PlayerTarget.position - transform.position, transform.right);
        LookAtAngle = Mathf.Clamp(AngleSigned(targetDirection, baseTargetDirection, normal), -AngleDiff, AngleDiff);
        LookAtAngle += BaseAngleDiff;
        PointOnCircle = GetPointInCircle(transform, LookAtAngle, TargetDistance);

        PlayerManager.Instance.PlayerController.StartNavigationToTarget(PointOnCircle, this);
    }

    /// <summary>
    /// Signed angle in degrees from v1 to v2 about n, in the range -180 to 180. With v1 = (1,0,0),
    /// v2 = (0,0,1) and n = up, the cross product is (0,-1,0), so the result is atan2(-1, 0) = -90.
    /// </summary>
    public static float AngleSigned(Vector3 v1, Vector3 v2, Vector3 n)
    {
        return Mathf.Atan2(Vector3.Dot(n, Vector3.Cross(v1, v2)), Vector3.Dot(v1, v2)) * Mathf.Rad2Deg;
    }

    /// <summary>
    /// Targets the point MAX_DISTANCE_INSPECTION units from this object along the line toward the
    /// player.
    /// </summary>
    private void SendPlayerToInspectTarget()
    {
        if (PlayerTarget == null)
        {
            return;
        }
        targetDirection = PlayerManager.Instance.PlayerController.transform.position - transform.position;
        targetLookAtPosition = transform.position + (targetDirection.normalized * MAX_DISTANCE_INSPECTION);
        PlayerManager.Instance.PlayerController.StartNavigationToTarget(targetLookAtPosition, this);
    }



    /// <summary>
    /// Yellow shows the circle point for the current angle, green the look-at point and red the
    /// last navigation destination.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(GetPointInCircle(transform, LookAtAngle, TargetDistance), GizmoSize);
        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(targetLookAtPosition, GizmoSize);
        Gizmos.color = Color.red;
        Gizmos.DrawWireCube(PointOnCircle, new Vector3(GizmoSize, GizmoSize, GizmoSize));
    }
	
    public void SendEvent(UnityEvent e)
    {
        // A new event has no listeners, so a null event is simply a no-op.
        if (e == null)
        {
            e = new UnityEvent();
        }
        e.Invoke();
    }

    public void SendEvent(InputEvent e, string action, GameObject obj)
    {
        // While paused, the input is dropped. This also applies to actions that ActionOnArrival
        // runs late.
        if (GameManager.IsGamePaused || GameManager.IsGamePausedByPlayer)
        {
            return;
        }
        if (e == null)
        {
            e = new InputEvent();
        }
        e.Invoke(action, obj);
    }

    /// <summary>
    /// Starts with the first binding, then takes the last binding that matches the current device
    /// type. Mouse is mapped to keyboard, so the mouse case is never reached. A key binding returns
    /// its first included key, and a controller binding returns the platform prefix plus its
    /// control name. Anything else returns an empty string.
    /// </summary>
    public string GetInputImageKey(PlayerAction action)
    {
        BindingSource source = action.Bindings[0];
        ReadOnlyCollection<BindingSource> list = action.Bindings;
        var lastInputType = InputManager.Instance.PlayerInput.RebindingActions.LastInputType;
        if (lastInputType == BindingSourceType.MouseBindingSource)
        {
            lastInputType = BindingSourceType.KeyBindingSource;
        }
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].BindingSourceType == lastInputType)
            {
                source = list[i];
            }
        }
        switch (lastInputType)
        {
            case BindingSourceType.KeyBindingSource:
                {
                    KeyBindingSource keySource = (source as KeyBindingSource);
                    if (keySource != null)
                    {
                        return keySource.Control.GetInclude(0).ToString();
                    }
                }
                break;
            case BindingSourceType.MouseBindingSource:
                break;
            case BindingSourceType.DeviceBindingSource:
                {
                    DeviceBindingSource deviceSource = (source as DeviceBindingSource);
                    if (deviceSource != null)
                    {
                        return LakeExtensions.GetControllerPrefix() + deviceSource.Control.ToString();
                    }
                }
                break;
            default:
                break;
        }

        return string.Empty;
    }
}
