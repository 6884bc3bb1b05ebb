/*
 * Drives one NPC through a state machine of Idle, OnWalkPoint, Walking, PlayerCloseBy and
 * InConversation, stepped by Update each frame once InitAgent has run after the game has loaded.
 * Walking sends the NavMeshAgent to the current WalkPoint of the current WalkCycle. On arrival,
 * OnWalkPoint sets that point's animator bool and trigger and holds for its Duration before
 * SetNextWalkPoint picks the next point. EnableNPCBehaviour and DisableNPCBehaviour, matched by
 * object name, switch the cycle on and off and record the choice in LastArticyStateReceived, which
 * also decides whether a finished conversation resumes Walking or falls back to Idle. Custom
 * destinations and queued actions set aside the cycle for a while; ResetStateQueue, hooked to the
 * conversation-end event and to the end of a queued action, clears them.
 */
using UnityEngine;
using UnityEngine.AI;
using GraphLogger;
using Lanmevia;
using System;
using System.Linq;
using System.Collections;
using PixelCrushers.DialogueSystem;

[RequireComponent(typeof(NavMeshAgent))]
public class NPCBehaviour : MonoBehaviour
{
    public bool ShowDebug;

    /// <summary>
    /// Records which branch OnEnable took, so OnDisable removes the OnGameLoaded subscription only
    /// in the case where one was added.
    /// </summary>
    private bool GameWasStartedOnEnable;
    public bool Initialized;
    private Animator AnimController;
    private PlayerInteractable InteractableNPC;
    /// <summary>
    /// Set to 2 by EnableNPCBehaviour and to 1 by DisableNPCBehaviour. With 2, InitAgent starts the
    /// cycle and a finished conversation resumes Walking. It stays 0 until either call, and 0 acts
    /// like 1.
    /// </summary>
    public int LastArticyStateReceived;

    public NewNPCState State;
    /// <summary>
    /// The state before the last SetState call; the PlayerCloseBy state returns to it once the
    /// player leaves.
    /// </summary>
    public NewNPCState PreviousState;
    public ConversationState ConversationState;
    public ConversationHandler ConversationInfo { get; private set; }
    public WalkCycle[] WalkCycles;
    public WalkCycle CurrentWalkCycle;
    /// <summary>
    /// Index into CurrentWalkCycle.WalkPoints. A restart sets it to -1, so the increment in
    /// SetNextWalkPoint lands on the first point.
    /// </summary>
    private int CurrentPointIndex;
    [SerializeField]
    private WalkPoint CurrentWalkPoint;
    private WalkPoint PreviousWalkPoint;
    /// <summary>
    /// Seconds since the last state change or walk point pick, not advanced while
    /// LoadingOnDateScreen is set; OnWalkPoint leaves the point once it reaches CurrentDuration.
    /// </summary>
    public float Timer;
    public float CurrentDuration = 10f;
    /// <summary>
    /// Horizontal distance within which ArrivedAtDestination counts the NPC as arrived; height
    /// differences are ignored.
    /// </summary>
    public float ArrivalDistance = 0.1f;

    public bool AgentIsStopped = true;
    [SerializeField]
    private float rotateToPlayerAngle = 90f;

    private readonly float DefaultWaitTimeAtDestination = 5f;

    /// <summary>
    /// Captured once in Awake; every restart of the cycle warps the agent back here.
    /// </summary>
    private Vector3 startPosition;
    [HideInInspector] public NavMeshAgent Agent;
    public bool AgentPathPending;
    [SerializeField]
    private bool isWalkingActive;
    [SerializeField]
    [Tooltip("Determines wheter the full body lookat should be active even when autoPlayDialogue is false")]
    private bool isLookRotationActiveAlways;
    private bool isLookRotationActive => isLookRotationActiveAlways || (InteractableNPC.AutoPlayDialogue && InteractableNPC.AutoConversationInactive);

    /// <summary>
    /// While true, CheckConversation returns false, so no conversation can take the NPC off a
    /// custom destination; NavigateToCustomDestination sets it and ResetStateQueue clears it.
    /// </summary>
    private bool shouldOverrideConversationState;

    public bool ShowInEditor = true;

    private bool PreviousPlayerCloseBy;
    public bool PlayerCloseBy;

    private NewNPCState previousState;
    private ConversationState previousConversationState;
    private Vector3 positionBeforeCustomDestination;
    /// <summary>
    /// Set through SetConversationOverride; while true, CheckConversation reports a conversation
    /// for this NPC whenever any conversation is active, whether or not this NPC is in it.
    /// </summary>
    private bool OverrideConversationState;
    private Coroutine setAnimatorCoroutine;
    /// <summary>
    /// While true, the walk cycle does not advance: SetNextWalkPoint keeps CurrentWalkPoint and the
    /// OnWalkPoint state waits instead of picking a point.
    /// </summary>
    private bool useCustomDestination;
    /// <summary>
    /// The action bool to play on arrival at a custom destination; Idle means nothing is queued.
    /// </summary>
    private NPCState queuedCustomState;
    private float queuedCustomStateDuration;
    /// <summary>
    /// The temporary object made by NavigateToCustomDestination, whose WalkPoint serves as the
    /// target; the enable and disable calls destroy it.
    /// </summary>
    private GameObject customDestination;
    private Coroutine endQueuedStateRoutine;

    private readonly Vector3 RaycastOffset = new Vector3(0f, 0.5f, 0f);
    /// <summary>
    /// Buffer for RaycastToGround, which reads at most three hits per frame and allocates nothing.
    /// </summary>
    private readonly RaycastHit[] raycastHits = new RaycastHit[3];

    private bool warnedAboutArticyPath = false;
    private bool warnedAboutArray = false;

    #region Transform Cache
    private Transform _npcTransform;
    #endregion

    private void Awake()
    {
        //Set the start position the first time that this NPC is loaded.
        GetComponents();
        // Awake runs once per object, so later disables and re-enables keep this first position.
        startPosition = NPCTransform.position;
    }

    private void GetComponents()
    {
        ConversationInfo = this.GetComponent<ConversationHandler>();

        Agent = GetComponent<NavMeshAgent>();
        // The Animator sits on the ConversationHandler's CharacterModel, so ConversationInfo must
        // be fetched before this line.
        AnimController = ConversationInfo.CharacterModel.GetComponent<Animator>();
        InteractableNPC = GetComponent<PlayerInteractable>();
    }

    private void OnEnable()
    {
        //Check to see if the game is 'loaded', and if so initialize the Agent right away. 
        if (GameManager.IsGameStarted)
        {
            GameWasStartedOnEnable = true;
            InitAgent();
        }
        //Otherwise, subscribe the Init to the OnGameLoaded event. (This only listens once.)        
        else
        {
            // If the game is not started yet, initialization waits for OnGameLoaded, and Update
            // does nothing until then because Initialized stays false.
            GameManager.OnGameLoaded += InitAgent;
        }
    }

    private void OnDisable()
    {
        if (!GameWasStartedOnEnable)
        {
            GameManager.OnGameLoaded -= InitAgent;
        }

        // Clearing Initialized makes Update idle until the next OnEnable runs InitAgent again.
        Initialized = false;
        GameWasStartedOnEnable = false;
    }

    #region Custom Behaviour Functions
    public void EnableNPCBehaviour(string character)
    {
        // Only the NPC whose object name equals the given character reacts, so the same call can
        // be sent to every NPC.
        if(character != gameObject.name)
        {
            return;
        }
        
        if (ShowDebug)
        {
            Debug.Log(gameObject.name + ": NPCState = 2, enabling behaviour.");
        }

        LastArticyStateReceived = 2;
        ConversationInfo.IgnoreLookAt = false;
        ConversationInfo.IgnoreLookAtBeforeConversation = false;
        useCustomDestination = false;

        Destroy(customDestination);
        CurrentWalkPoint = null;
        Timer = 0;

        // Before initialization only the flags are set, and InitAgent starts the cycle later
        // because LastArticyStateReceived is now 2.
        if (Initialized)
        {
            TeleportToStartPosition();
            CurrentPointIndex = -1;
            SetNextWalkPoint();
        }
    }
    public void DisableNPCBehaviour(string character)
    {
        if(character != gameObject.name)
        {
            return;
        }

        if (ShowDebug)
        {
            Debug.Log(gameObject.name + ": NPCState = 1, disabling walk cycle behaviour.");
        }

        LastArticyStateReceived = 1;
        useCustomDestination = false;
        CurrentWalkPoint = null;

        if (Initialized)
        {
            // ResetPath and isStopped are only valid on an active agent placed on a navmesh, so
            // the path is cleared under this guard before the agent is switched off.
            if (Agent.isActiveAndEnabled && Agent.isOnNavMesh)
            {
                Agent.ResetPath();
                Agent.isStopped = true;
            }

            Agent.enabled = false;
        }

        isWalkingActive = false;
        Destroy(customDestination);
        setAnimatorCoroutine = null;
        // SetState(Idle) stops the walk animation and disables the agent again, which also covers
        // the case where the NPC was not yet initialized.
        SetState(NewNPCState.Idle);
    }

    private void InitAgent()
    {
        if(ShowDebug)
        {
            Debug.Log(gameObject.name + ": InitAgent.");
        }

        // RaycastToGround only hits these layers when it snaps the NPC to the ground.
        GroundRaycastLayerMask = LayerMask.GetMask("Default", "Grass", "Terrain", "Road", "Wood", "Stone");

        // References are fetched again in case they were lost while the object was disabled.
        if (Agent == null || AnimController == null || ConversationInfo == null)
        {
            GetComponents();
        }

        AnimController.transform.localRotation = Quaternion.identity;

        // The listener is added on each initialization, and ResetStateQueue then runs whenever a
        // conversation ends.
        Singleton<GameManager>.Instance.OnConversationEnd.AddListener(ResetStateQueue);

        Initialized = true;
        // Starts the cycle from the start position if EnableNPCBehaviour came before
        // initialization.
        if (LastArticyStateReceived == 2) 
        { 
            TeleportToStartPosition();
            CurrentPointIndex = -1;
            SetNextWalkPoint();
        }
    }

    private void TeleportToStartPosition()
    {
        // Warp needs the agent on a navmesh; off it, the NPC simply stays where it is.
        if(!Agent.isOnNavMesh) { return; }

        if (Agent.Warp(startPosition))
        {
            if (ShowDebug)
            {
                Debug.Log(gameObject.name + ": warped to start position.");
            }
        }
        else
        {
            Debug.Log(gameObject.name + ": tried to warp to start position, but failed.");
        }
    }

    private void SetState(NewNPCState newState)
    {
        PreviousState = State;

        if (ShowDebug)
        {
            Debug.Log(gameObject.name + ": setting State from " + PreviousState.ToString() + " to " + newState.ToString() + ".");
        }

        // Leaving PlayerCloseBy releases the look at the player through ResetRotation before the
        // new state starts.
        switch (PreviousState)
        {
            case NewNPCState.Walking:
                break;

            case NewNPCState.PlayerCloseBy:
                ResetRotation();
                break;
        }

        State = newState;
        // Each state change restarts the Timer, so the Duration on a walk point counts from
        // arrival.
        Timer = 0;

        switch (State)
        {
            case NewNPCState.Idle:
                // Idle both stops the walk and switches the agent off; the Walking case switches
                // it back on.
                StopWalking();
                Agent.enabled = false;
                break;

            case NewNPCState.OnWalkPoint:

                // Starts the arrival animation of the walk point, or does nothing for a custom
                // destination with empty animator fields.
                FireAnimatorVariables();

                // A queued action plays on arrival at a custom destination, for its queued time.
                if (useCustomDestination && queuedCustomState != NPCState.Idle)
                {
                    // With Idle as the previous state, only the queued action's bool is set to
                    // true; EndQueuedState turns it off after the queued duration.
                    ForcedSetAnimator(NPCState.Idle, queuedCustomState);
                    endQueuedStateRoutine = StartCoroutine(EndQueuedState(queuedCustomStateDuration));
                }

                // A Duration of zero or less means the point is a pass-through and the next point
                // is picked at once, or by Update on the next frame when coming from a walk point.
                if (CurrentDuration > 0)
                {
                    if (ShowDebug)
                    {
                        Debug.Log(gameObject.name + ": staying on " + CurrentWalkPoint.name + " for " + CurrentDuration + " seconds.");
                    }

                    if (AnimController.GetBool("Walking"))
                    {
                        StopWalking();
                    }

                    ConversationInfo.LookAtDestination(CurrentWalkPoint.CachedTransform.rotation);
                }
                else if (PreviousState != NewNPCState.OnWalkPoint)
                {
                    if (ShowDebug)
                    {
                        Debug.Log(gameObject.name + ": arrived on Walk Point without duration, moving on.");
                    }

                    SetNextWalkPoint();
                }
                break;

            case NewNPCState.Walking:
                if (!Agent.enabled)
                {
                    Singleton<AICharacterManager>.Instance.HumanoidNavmeshSurface.enabled = false;
                    Agent.enabled = true;
                    Singleton<AICharacterManager>.Instance.HumanoidNavmeshSurface.enabled = true; 
                    if(ShowDebug)
                    {
                        Debug.Log(gameObject.name + ": enabling Agent.");
                    }
                }

                // Without a navmesh under it the agent gets no destination, and the NPC stays in
                // Walking until a later change.
                if (!Agent.isOnNavMesh)
                {
                    Debug.LogWarning(gameObject.name + " is not on a navmesh.", gameObject);
                }
                else if (Agent.isActiveAndEnabled && Agent.isOnNavMesh)
                {
                    Agent.SetDestination(CurrentWalkPoint.CachedTransform.position);
                    Agent.isStopped = false;

                    if (ShowDebug)
                    {
                        Debug.Log(gameObject.name + ": setting a course for destination " + CurrentWalkPoint.name + ".");
                    }

                    if (ShowDebug)
                    {
                        Debug.Log(gameObject.name + ": Agent.pathPending = " + Agent.pathPending + ".");
                    }

                    // While the path is still being computed the walk animation stays off;
                    // Update's late start calls StartWalking once the path is ready.
                    if (!Agent.pathPending)
                    {
                        ConversationInfo.LookAtDestination(CurrentWalkPoint.CachedTransform);
                        StartWalking();
                    }
                    else
                    {
                        AnimController.SetBool("Walking", false);
                    }
                }
                else
                {
                    Debug.Log(gameObject.name + ": wanted to start wakling, but isActiveAndEnabled = " + Agent.isActiveAndEnabled + " and isOnNavMesh = " + Agent.isOnNavMesh + ".");
                }
                break;

            case NewNPCState.PlayerCloseBy:
                ResetRotation();
                break;

            case NewNPCState.InConversation:
                if (ShowDebug)
                {
                    Debug.Log(gameObject.name + ": starting conversation.");
                }

                AnimController.ResetTrigger("Trigger_Exit");
                AnimController.SetTrigger("Trigger_Exit");
                AnimController.SetBool("Checking", false);
                // Saves the current IgnoreLookAt so the conversation code can restore it
                // afterwards.
                ConversationInfo.IgnoreLookAtBeforeConversation = ConversationInfo.IgnoreLookAt;

                //Setting this to true..
                AnimController.SetBool("Conversation", true);
                AnimController.SetFloatBlend(this, "ConversationBlendValue", 1);

                // If the NPC is already talking when the conversation starts, talking is set here
                // at once; later changes are picked up by the InConversation branch of Update.
                if (ConversationState == ConversationState.Talking)
                {
                    AnimController.SetBool("Talking", true);
                    AnimController.SetFloatBlend(this, "TalkingBlendValue", 1);
                }
                break;

            default:

                break;
        }
    }

    private void Update()
    {
        if (Initialized)
        {
            // While the date loading screen shows, nothing runs, not even the Timer, so waits on
            // walk points do not run out during loading.
            if(TimeManager.LoadingOnDateScreen)
            {
                return;
            }

            Timer += Time.deltaTime;

            switch (State)
            {
                case NewNPCState.Idle:
                    // In each state a conversation takes priority over a nearby player, and a
                    // nearby player takes priority over walking.
                    if (CheckConversation())
                    {
                        SetState(NewNPCState.InConversation);
                    }
                    else if (PlayerCloseBy)
                    {
                        SetState(NewNPCState.PlayerCloseBy);
                    }
                    break;

                case NewNPCState.OnWalkPoint:

                    if (CheckConversation())
                    {
                        // Clears the point's animator bool and trigger so the point's animation
                        // does not continue through the conversation.
                        ResetAnimatorVariables();
                        SetState(NewNPCState.InConversation);
                    }
                    else if (PlayerCloseBy)
                    {
                        SetState(NewNPCState.PlayerCloseBy);
                    }
                    else
                    {
                        if (Agent.isActiveAndEnabled && Agent.isOnNavMesh)
                        {
                            AgentIsStopped = Agent.isStopped;
                        }

                        // A custom destination holds the NPC here indefinitely until
                        // ResetStateQueue pushes the Timer past CurrentDuration and clears
                        // useCustomDestination.
                        if (WalkCycles.Length != 0 && !useCustomDestination && Timer >= CurrentDuration)
                        {
                            SetNextWalkPoint();
                        }
                      
                    }

                    break;

                case NewNPCState.Walking:
                    if (CheckConversation())
                    {
                        StopWalking();
                        SetState(NewNPCState.InConversation);
                    }
                    else if (PlayerCloseBy)
                    {
                        SetState(NewNPCState.PlayerCloseBy);
                    }
                    else
                    {
                        if (Agent.isActiveAndEnabled && Agent.isOnNavMesh)
                        {
                            // Each frame the NPC is snapped onto the highest ground hit below it.
                            RaycastToGround();
                            AgentIsStopped = Agent.isStopped;
                            AgentPathPending = Agent.pathPending;

                            if (!Agent.pathPending)
                            {
                                // Covers both a path that was pending when the Walking state began
                                // and an agent that was stopped since.
                                if (!AnimController.GetBool("Walking") || Agent.isStopped)
                                {
                                    if (ShowDebug)
                                    {
                                        Debug.Log(gameObject.name + ": late start after " + Mathf.Round(Timer) + " seconds.");
                                    }

                                    StartWalking();
                                }
                            }
                        }

                        // For example, with ArrivalDistance 0.1 an NPC 0.08 away on the ground
                        // plane arrives, and SetState(OnWalkPoint) starts the point's wait.
                        if (ArrivedAtDestination())
                        {
                            if (ShowDebug)
                            {
                                Debug.Log(gameObject.name + ": arrived on " + CurrentWalkPoint.name + " after " + Mathf.Round(Timer) + " seconds.");
                            }

                            SetState(NewNPCState.OnWalkPoint);
                        }
                    }
                    break;

                case NewNPCState.PlayerCloseBy:

                    if(PlayerCloseBy == false)
                    {
                        // Returns to the state from before the player came close, unless that
                        // state was itself PlayerCloseBy.
                        if(PreviousState != NewNPCState.PlayerCloseBy)
                        {
                            SetState(PreviousState);
                        }
                    }
                    else
                    {
                        Transform playerTransform = Singleton<PlayerManager>.Instance.ActivePlayer.transform;
                        Transform thisTransform = ConversationInfo.CharacterModel.transform;

                        // Vector3.Angle gives 0 to 180 degrees. With the threshold at 90 and the
                        // player at 135 degrees behind the model, the NPC turns again. The NPC
                        // also turns on the first frame the player is close.
                        float angle = Vector3.Angle(thisTransform.forward, playerTransform.position - thisTransform.position);
                        if(PlayerCloseBy != PreviousPlayerCloseBy || (angle > rotateToPlayerAngle || angle < -rotateToPlayerAngle))
                        {
                            ConversationInfo.LookAtDestination(false);
                        }
                    }

                    break;

                case NewNPCState.InConversation:

                    if (CheckConversation() == false)
                    {
                        if (ShowDebug)
                        {
                            Debug.Log(gameObject.name + ": ending conversation.");
                        }

                        //Set all conversation vars back to defaults.
                        AnimController.SetBool("Talking", false);

                        // The blend back to zero is only started when the talking blend is not
                        // already at zero.
                        if (AnimController.GetFloat("TalkingBlendValue") != 0f)
                        {
                            AnimController.SetFloatBlend(this, "TalkingBlendValue", 0);
                        }

                        AnimController.SetBool("Conversation", false);
                        AnimController.SetFloatBlend(this, "ConversationBlendValue", 0);

                        //If we're still receiving instructions from Articy, return to Walking, otherwise return to Idle.
                        if (LastArticyStateReceived == 2)
                        {
                            SetState(NewNPCState.Walking);
                        }
                        else
                        {
                            SetState(NewNPCState.Idle);
                        }
                    }
                    else
                    {
                        // Compared with the previous frame's value, so each switch between
                        // Listening and Talking starts its blend only once.
                        if (ConversationState == ConversationState.Listening && previousConversationState != ConversationState)
                        {
                            AnimController.SetBool("Talking", false);
                            AnimController.SetFloatBlend(this, "TalkingBlendValue", 0);
                        }
                        else if (ConversationState == ConversationState.Talking && previousConversationState != ConversationState)
                        {
                            AnimController.SetBool("Talking", true);
                            AnimController.SetFloatBlend(this, "TalkingBlendValue", 1);
                        }
                    }
                    break;

                default:

                    break;
            }

            // These values from the end of this frame are what next frame's change checks compare
            // against.
            PreviousPlayerCloseBy = this.PlayerCloseBy;
            previousState = State;
            previousConversationState = ConversationState;
        }          
    }

        #endregion                       

        #region Animator Functions

        private void FireAnimatorVariables()
    {
        // An empty AnimatorBool or AnimatorTrigger means the point has none, and that field is
        // skipped.
        if (CurrentWalkCycle != null && CurrentWalkPoint != null)
        {
            AnimController.ResetTrigger("Trigger_Exit");

            if (CurrentWalkPoint.AnimatorBool != "")
            {
                if (ShowDebug)
                {
                    Debug.Log(gameObject.name + ": setting Animator Bool " + CurrentWalkPoint.AnimatorBool + " to True.");
                }

                AnimController.SetBool(CurrentWalkPoint.AnimatorBool, true);
            }


            if (CurrentWalkPoint.AnimatorTrigger != "")
            {
                if (ShowDebug)
                {
                    Debug.Log(gameObject.name + ": firing Animator Trigger " + CurrentWalkPoint.AnimatorTrigger + ".");
                }

                // The trigger is reset before it is set, so only the one just fired stays pending.
                AnimController.ResetTrigger(CurrentWalkPoint.AnimatorTrigger);
                AnimController.SetTrigger(CurrentWalkPoint.AnimatorTrigger);
            }
        }
    }
    /// <summary>
    /// Undoes FireAnimatorVariables: the point's bool is set back to false and its trigger, if
    /// still pending, is dropped.
    /// </summary>
    private void ResetAnimatorVariables()
    {
        if (CurrentWalkCycle != null && CurrentWalkPoint != null)
        {
            AnimController.ResetTrigger("Trigger_Exit");

            if (CurrentWalkPoint.AnimatorBool != "")
            {
                if (ShowDebug)
                {
                    Debug.Log(gameObject.name + ": resetting Animator Bool " + CurrentWalkPoint.AnimatorBool + " to False.");
                }

                AnimController.SetBool(CurrentWalkPoint.AnimatorBool, false);
            }

            if (CurrentWalkPoint.AnimatorTrigger != "")
            {
                if (ShowDebug)
                {
                    Debug.Log(gameObject.name + ": firing Animator Trigger " + CurrentWalkPoint.AnimatorTrigger + ".");
                }

                AnimController.ResetTrigger(CurrentWalkPoint.AnimatorTrigger);
            }
        }
    }

    private void StartWalking()
    {
        // The exit trigger fires only when the walk is not already running, so repeated calls
        // during a walk do not restart the animation.
        if(!AnimController.GetBool("Walking") || Agent.isStopped)
        {
            if (ShowDebug)
            {
                Debug.Log(gameObject.name + ": firing Trigger_Exit and Walking.");
            }
            AnimController.ResetTrigger("Trigger_Exit");
            AnimController.SetTrigger("Trigger_Exit");
            AnimController.SetBool("Walking", true);
        }

        // The look at the target is refreshed on every call, including when the animation was
        // already walking.
        ConversationInfo.LookAtDestination(CurrentWalkPoint.CachedTransform);
    }
    private void StopWalking()
    {
        // isStopped may only be set on an agent placed on a navmesh; the walk animation is turned
        // off in either case.
        if (Agent.isOnNavMesh)
        {
            Agent.isStopped = true;
        }

        AnimController.SetBool("Walking", false);
    }

    #endregion

    #region Get and Set new destinations

    private void SetNextWalkPoint()
    {
        // The departing point's animation is cleared before a new point is chosen.
        ResetAnimatorVariables();
        PreviousWalkPoint = CurrentWalkPoint;
        Timer = 0;


        if (CurrentWalkCycle == null)
        {
            // Without a current cycle the first one is used. If there is none, the NPC is
            // disabled, but only when ConversationInfo.CharacterName equals the object name,
            // because of the name check in DisableNPCBehaviour.
            if(WalkCycles.Length != 0 && WalkCycles[0])
            {
                CurrentWalkCycle = WalkCycles[0];
            }
            else
            {
                Debug.Log(gameObject.name + ": warning, no Walk Cycle available.");
                DisableNPCBehaviour(ConversationInfo.CharacterName);
            }
        }

        if (CurrentWalkCycle != null && CurrentWalkCycle.WalkPoints.Count > 0)
        {
            // The index is moved forward by one, and the result is passed through Wrap with the
            // point count of the cycle.
            CurrentPointIndex = (CurrentPointIndex + 1).Wrap(CurrentWalkCycle.WalkPoints.Count);
        }
        else
        {
            CurrentPointIndex = 0;
        }

        // With a custom destination the index still moves, but CurrentWalkPoint and the state stay
        // as they are.
        if (useCustomDestination == false)
        {
            if (CurrentWalkCycle != null && CurrentWalkCycle.WalkPoints.Count > 0 && CurrentPointIndex < CurrentWalkCycle.WalkPoints.Count)
            {
                CurrentWalkPoint = CurrentWalkCycle.WalkPoints[CurrentPointIndex];
                CurrentDuration = CurrentWalkPoint.Duration;

                // A distant point starts Walking. A point already under the NPC is entered
                // directly as OnWalkPoint, which with zero Duration moves on again.
                if (CurrentWalkPointIsElseWhere())
                {
                    if (ShowDebug)
                    {
                        Debug.Log(gameObject.name + ": " + CurrentWalkPoint.name + " is elsewhere. Proceeding to Walking state.");
                    }

                    SetState(NewNPCState.Walking);
                    return;
                }


                if (AnimController.GetBool("Walking"))
                {
                    StopWalking();
                }

                SetState(NewNPCState.OnWalkPoint);
            }
        }

    }

    private bool CurrentWalkPointIsElseWhere()
    {
        // Only the ground plane counts. The NPC at (1, 0, 1) and a point at (1.1, 2, 1) are 0.1
        // apart, under 0.15, so the point is treated as reached.
        float distance = Vector3.Distance(new Vector3(NPCTransform.position.x, 0, NPCTransform.position.z), new Vector3(CurrentWalkPoint.CachedTransform.position.x, 0, CurrentWalkPoint.CachedTransform.position.z));

        if (distance < 0.15f)
        {
            return false;
        }
        else
        {
            return true;
        }
    }
    #endregion

    #region Set Conversation Properties

    public void SetConversationOverride(bool state)
    {
        OverrideConversationState = state;
    }

    private bool CheckConversation()
    {
        bool result = false;

        //If the player has started a conversation with this NPC
        if (!shouldOverrideConversationState && CustomDialogueManager.IsConversationActive)
        {
            // The && binds tighter than the ||. A true result therefore needs a conversation to be
            // active, with either this handler as the active conversation and a state other than
            // None, or OverrideConversationState set.
            if (Singleton<ConversationManager>.Instance.ActiveConversation == ConversationInfo && ConversationState != ConversationState.None || OverrideConversationState)
            {
                result = true;
            }
        }

        return result;
    }
    #endregion

    private void ResetRotation()
    {
        if (ShowDebug)
        {
            Debug.Log(gameObject.name + ": resetting rotation.");
        }

        // Stops the current look. If the player is not close, the NPC then turns back to its
        // destination.
        ConversationInfo.StopLookingAtDestination();

        if (ShowDebug)
        {
            Debug.Log(gameObject.name + ": PlayerCloseBy == " + PlayerCloseBy + ".");
        }

        if (!PlayerCloseBy)
        {
            if (ShowDebug)
            {
                Debug.Log(gameObject.name + ": LookAtDestination(true).");
            }

            ConversationInfo.LookAtDestination(true);
        }
    }

    private IEnumerator SetAnimator(NPCState previousState, NPCState currentState)
    {
        // A walk waits for the path to be computed before its animator bool is switched; other
        // states switch at once.
        while (currentState == NPCState.Walking && Agent.pathPending)
        {
            yield return null;
        }

        ForcedSetAnimator(previousState, currentState);

        setAnimatorCoroutine = null;
    }

    private void ForcedSetAnimator(NPCState previousState, NPCState currentState)
    {
        // Idle has no animator bool of its own, so switching to or from Idle touches only the
        // other state's bool, named by Description().
        if (previousState != NPCState.Idle)
        {
            AnimController.SetBool(previousState.Description(), false);
        }

        if (currentState != NPCState.Idle)
        {
            AnimController.SetBool(currentState.Description(), true);
        }
    }

    public void NavigateToCustomDestination(GameObject destination)
    {
        useCustomDestination = true;
        // A new temporary WalkPoint object is created to hold the target, so that arrival, the
        // look and the queued action work as they do for cycle points.
        customDestination = new GameObject("Temp Walkpoint");
        CurrentWalkPoint = customDestination.AddComponent<WalkPoint>();
        positionBeforeCustomDestination = NPCTransform.position;
        customDestination.transform.position = destination.transform.position;
        CurrentWalkPoint.CachedTransform.position = destination.transform.position;
        CurrentWalkPoint.Order = 0;

        Agent.isStopped = false;
        // Conversations can no longer take over this NPC until ResetStateQueue clears the flag.
        shouldOverrideConversationState = true;

        // A destination is only set on an active agent on a navmesh, and the state is left
        // unchanged; arrival is detected by Update only while the NPC is in Walking.
        if (Agent.isActiveAndEnabled && Agent.isOnNavMesh)
        {
            Agent.SetDestination(CurrentWalkPoint.CachedTransform.position);
        }

        // Any running turn of the handler is stopped before the look at the new destination
        // begins.
        if (ConversationInfo.RotationRoutine != null)
        {
            ConversationInfo.StopCoroutine(ConversationInfo.RotationRoutine);
            ConversationInfo.RotationRoutine = null;
        }
        ConversationInfo.LookAtDestination(true);
    }

    /// <summary>
    /// Stores the action for the next arrival at a custom destination; OnWalkPoint plays it for
    /// queuedStateDuration seconds.
    /// </summary>
    public void QueueAction(NPCState queuedState, float queuedStateDuration)
    {
        queuedCustomState = queuedState;
        queuedCustomStateDuration = queuedStateDuration;
    }

    /// <summary>
    /// After the wait the action's bool is turned off, the queue is emptied and the reset runs,
    /// just as when a conversation ends.
    /// </summary>
    private IEnumerator EndQueuedState(float time)
    {
        yield return new WaitForSeconds(time);

        ForcedSetAnimator(queuedCustomState, NPCState.Idle);
        queuedCustomState = NPCState.Idle;
        ResetStateQueue();
    }

    private void ResetStateQueue()
    {
        // Only acts while CheckConversation is true; otherwise the queue and the override flag
        // stay as they are.
        if (CheckConversation())
        {
            if (ShowDebug)
            {
                Debug.Log(gameObject.name + ": exiting conversation.");
            }

            if (isWalkingActive)
            {
                useCustomDestination = false;
                // Sets the Timer past the wait, for example 11 when CurrentDuration is 10, so an
                // NPC in OnWalkPoint moves to its next point on the next frame.
                Timer = CurrentDuration + 1;
            }

            if (endQueuedStateRoutine != null)
            {
                StopCoroutine(endQueuedStateRoutine);
                endQueuedStateRoutine = null;
            }

            queuedCustomState = NPCState.Idle;
            queuedCustomStateDuration = 0;
            shouldOverrideConversationState = false;
        }
    }

    public void TeleportToCustomDestination(GameObject destination)
    {
        useCustomDestination = true;

        // The agent is given its own position as destination and stopped, so it does not keep
        // walking after the transform is moved.
        if (Agent.isActiveAndEnabled)
        {
            Agent.SetDestination(NPCTransform.position);
            Agent.isStopped = true;

        }
        positionBeforeCustomDestination = NPCTransform.position;
        NPCTransform.position = destination.transform.position;
        // The transform is set directly rather than warped, and also takes the destination's
        // rotation.
        NPCTransform.rotation = destination.transform.rotation;

        // Puts the character model back on the root of the NPC after the jump.
        if (AnimController.transform.localPosition != Vector3.zero)
        {
            AnimController.transform.localPosition = Vector3.zero;
        }
    }
    public void ForceSetWalkCycle(int index)
    {
        // index must be within WalkCycles, and the chosen cycle must have at least one point.
        CurrentWalkCycle = WalkCycles[index];

        CurrentPointIndex = 0;
        CurrentWalkPoint = CurrentWalkCycle.WalkPoints[CurrentPointIndex];
        Timer = 0;

        CurrentDuration = CurrentWalkPoint.Duration;

        if (CurrentWalkPoint != null)
        {
            // The agent is warped to the first point of the cycle, and the NPC remains in its
            // current state.
            if (Agent.Warp(CurrentWalkPoint.CachedTransform.position) == false)
            {
                Debug.Log("Not able to warp NPC " + gameObject + " to walk point " + CurrentWalkPoint.gameObject.name + ".");
            }
        }
    }

    private Transform NPCTransform
    {
        get
        {
            if(_npcTransform == null)
            {
                _npcTransform = transform;
            }

            return _npcTransform;
        }
    }

    private bool ArrivedAtDestination()
    {
        if(CurrentWalkPoint == null)
        {
            // If no point is set, the point at CurrentPointIndex of the current cycle is taken
            // before the distance is measured.
            CurrentWalkPoint = CurrentWalkCycle.WalkPoints[CurrentPointIndex];
        }

        Vector2 agentPosition = new Vector2(NPCTransform.position.x, NPCTransform.position.z);
        Vector2 targetPosition = new Vector2(CurrentWalkPoint.CachedTransform.position.x, CurrentWalkPoint.CachedTransform.position.z);

        // Compares only x and z, with a tighter default (0.1) than the 0.15 used by
        // CurrentWalkPointIsElseWhere.
        if (Vector2.Distance(agentPosition, targetPosition) <= ArrivalDistance) {
            return true;
        }

        return false;
    }
    
    
    
    private void RaycastToGround()
    {
        int hitIndexWithGreatestY = 0;
        
        const float RAY_DISTANCE = 0.75f;
        
        // The ray starts 0.5 above the agent and reaches 0.75, so it finds ground up to 0.25
        // below. Only the listed ground layers are hit.
        raycastHitCount = Physics.RaycastNonAlloc(Agent.transform.position + RaycastOffset,
            Vector3.down, raycastHits, RAY_DISTANCE, GroundRaycastLayerMask.value);
        if (raycastHitCount > 0)
        {
            // Of the up to three hits, the highest one wins. For hits at y 0.1, 0.3 and 0.2, index
            // 1 is chosen and the NPC is set to y 0.3.
            float greatestY = raycastHits[0].point.y;

            if (raycastHitCount > 1)
            {
                for (int i = 1; i < raycastHitCount; i++)
                {
                    if (raycastHits[i].point.y > greatestY)
                    {
                        hitIndexWithGreatestY = i;
                        greatestY = raycastHits[i].point.y;
                    }
                }
            }
            // With no hit inside the ray's reach the position is left unchanged.
            if (raycastHits[hitIndexWithGreatestY].collider != null)
            {
                Agent.transform.position = raycastHits[hitIndexWithGreatestY].point;
            }
        }
    }

    /// <summary>
    /// Filled in InitAgent from the ground layer names and used by RaycastToGround.
    /// </summary>
    private LayerMask GroundRaycastLayerMask;
    private float originalOffset;
    int raycastHitCount;
}
