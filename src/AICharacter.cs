using Lanmevia;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using Random = UnityEngine.Random;
using ObjectPooling;

/// <summary>
/// Ambient character driven by AICharacterManager through ManualUpdate rather than Update. It walks
/// a queue of destinations, and each entry pairs a point with the behaviour to play on arrival.
/// When the queue is empty it releases itself to the pool.
/// </summary>
[RequireComponent(typeof(NavMeshAgent))]
public class AICharacter : MonoBehaviour
{
    [SerializeField] private bool debugging = false;

    [Tooltip("The remaining distance according to the NavMeshAgent")]
    private float agentRemainingDistance = 0;

    [Tooltip("The aactual remaining distance to the target position")]
    private float actualRemainingDistance = 0;

    [Tooltip("The aactual remaining distance to the target position")]
    private bool pathPending = false;

    [Tooltip("The path status according to the NavMeshAgent")]
    private NavMeshPathStatus pathStatus = 0;

    [Tooltip("The path status according to the NavMeshAgent")]
    private float velocity = 0;

    // Destinations
    private Transform currentDestination;
    private Transform previousDestination;
    public NavMeshAgent Agent;
    private NavMeshObstacle navMeshObstacle;

    /// <summary>
    /// Character state
    /// </summary>
    public AmbientCharacterState CharacterState = AmbientCharacterState.Move;

    /// <summary>
    /// The car animation key in Editor
    /// </summary>
    [SerializeField] private string CarSitAnimationKey = "SitCarDrive";
    private bool showCarAnimationKeyInspector => CharacterState == AmbientCharacterState.Driving;

    /// <summary>
    /// Distance to destination to allow change of state 
    /// </summary>
    [SerializeField]
    [Tooltip("Margin for detecting if destination is reached")]
    private float ArrivalDistance = 1f;

    // Character Elements.
    [HideInInspector] private Animator _animController;

    public Animator AnimController
    {
        get
        {
            if (_animController == null)
            {
                _animController = CharacterModel.GetComponent<Animator>();
            }

            return _animController;
        }
    }

    [HideInInspector] private CharacterAudioControllerFMOD _characterAudioControllerFmod;
    [HideInInspector] private CharacterAudioCollisionHandler _characterAudioCollisionHandler;
    [HideInInspector] private AICharacterGenerator _characterGenerator;
    [HideInInspector] private Character _character;

    public CharacterAudioControllerFMOD CharacterAudioControllerFmod
    {
        get
        {
            if (_characterAudioControllerFmod == null)
            {
                _characterAudioControllerFmod = CharacterModel.GetComponent<CharacterAudioControllerFMOD>();
            }

            return _characterAudioControllerFmod;
        }
    }

    public CharacterAudioCollisionHandler CharacterAudioCollisionHandler
    {
        get
        {
            if (_characterAudioCollisionHandler == null)
            {
                _characterAudioCollisionHandler = GetComponent<CharacterAudioCollisionHandler>();
            }

            return _characterAudioCollisionHandler;
        }
    }

    public AICharacterGenerator CharacterGenerator
    {
        get
        {
            if (_characterGenerator == null)
            {
                _characterGenerator = CharacterModel.GetComponent<AICharacterGenerator>();
            }

            return _characterGenerator;
        }
    }

    public Character Character
    {
        get
        {
            if (_character == null)
            {
                _character = GetComponent<Character>();
            }

            return _character;
        }
    }

    private int GetBehaviourAnimatorHash(NPCState behaviour)
    {
        return behaviourAnimationIDs[(int)behaviour];
    }

    /// <summary>
    /// Indexed by the int value of NPCState, so the order here must match the enum's declaration
    /// order. A state added to the enum without an entry here throws IndexOutOfRange in
    /// GetBehaviourAnimatorHash.
    /// </summary>
    private static readonly int[] behaviourAnimationIDs = new int[]
    {
        Animator.StringToHash(NPCState.Idle.Description()),
        Animator.StringToHash(NPCState.Walking.Description()),
        Animator.StringToHash(NPCState.Conversation_Listen.Description()),
        Animator.StringToHash(NPCState.Conversation_Talking.Description()),
        Animator.StringToHash(NPCState.Running.Description()),
        Animator.StringToHash(NPCState.Chopping.Description()),
        Animator.StringToHash(NPCState.Driving.Description()),
        Animator.StringToHash(NPCState.Cleaning.Description()),
        Animator.StringToHash(NPCState.Checking.Description()),
        Animator.StringToHash(NPCState.LookOutLeaning.Description()),
        Animator.StringToHash(NPCState.LookOutWide.Description()),
        Animator.StringToHash(NPCState.CarTooling.Description()),
    };

    private void Awake()
    {
        Agent = GetComponent<NavMeshAgent>();
        // Raycasts use the inverse of this mask, so characters and vehicles are never taken as
        // ground.
        LayerMask = LayerMask.GetMask("Character", "Vehicle");
    }

    private void Start()
    {
        path = new NavMeshPath();
    }

    /// <summary>
    /// Clearing both flags makes the next ManualUpdate after re-enable run InitAgent or
    /// InitAgentAnimate again.
    /// </summary>
    private void OnDisable()
    {
        InitializedForWalking = false;
        InitializedForSitting = false;
        // release character objectholders for now until character objects are pooled.
        // problem with original unselecting in character select not having return functionality.
        foreach (CharacterObjectHolder holder in Character.bones)
        {
            holder.Object = null;
        }
    }

    /// <summary>
    /// Runs once per activation in Move state. It fetches a fresh route and appends the spawn
    /// position as the final stop, so the character walks back to where it appeared before it is
    /// pooled.
    /// </summary>
    private void InitAgent()
    {
        LayerMask = LayerMask.GetMask("Character", "Vehicle");

        PreviousBehaviour = NPCState.Walking;
        CurrentBehaviour = NPCState.Walking;
        NextBehaviour = NPCState.Walking;

        SetAnimator();

        Agent.enabled = true;
        // A random priority below 99 keeps agents from deadlocking on equal priorities. Unity
        // treats a lower value as more important.
        Agent.avoidancePriority = Random.Range(0, 98);
        CharacterAudioCollisionHandler.enabled = true;

        // its easier to set out destinations as points which all have a transform so we just create an empty one here
        Destinations = AICharacterManager.Instance.GetDestinations(out destinationRegionIndex);
        // The route is a queue of transforms, so the spawn position gets a temporary GameObject.
        // It is destroyed in SafeDisableObject.
        SpawnPoint = new GameObject("Ambient Character Spawn Point").transform;
        SpawnPoint.position = transform.position;
        Destinations.Enqueue(new KeyValuePair<Transform, NPCState>(SpawnPoint, NPCState.Walking));

        AnimController.transform.localRotation = Quaternion.identity;
        // Layer 2 stays at full weight while walking or driving and is switched off for other
        // stationary animations.
        AnimController.SetLayerWeight(2, 1f);

        // Stored so ManualUpdate starts no second SetDestination until this one clears the field
        // at its end.
        getDestinationCoroutine = StartCoroutine(SetDestination(true));
        InitializedForWalking = true;
        InitializedForSitting = false;
    }

    /// <summary>
    /// Sets up a stationary character. The agent and collision audio are turned off so the
    /// character stays where it was placed.
    /// </summary>
    private void InitAgentAnimate()
    {
        SetAnimator();

        PreviousBehaviour = CurrentBehaviour;

        Agent.enabled = false;
        AnimController.transform.localRotation = Quaternion.identity;
        CharacterAudioCollisionHandler.enabled = false;

        // Vehicle specific layer adjustments

        if (CharacterState != AmbientCharacterState.Driving)
        {
            AnimController.SetLayerWeight(2, 0);
        }

        InitializedForSitting = true;
        InitializedForWalking = false;
    }

    /// <summary>
    /// Called from AICharacterManager to manually update this script without requiring unity Update calls throughout scene
    /// </summary>
    public void ManualUpdate()
    {
        // Both init calls wait for GameManager.IsGameStarted, so nothing happens before the game
        // starts.
        switch (CharacterState)
        {
            case AmbientCharacterState.Move:
            {
                if (!InitializedForWalking && !InitializedForSitting)
                {
                    //Elevator specific async fix
                    if (GameManager.IsGameStarted)
                    {
                        InitAgent();
                    }
                }

                if (!InitializedForWalking)
                {
                    return;
                }

                RaycastToGround();

                // set the proper animations, this will transition to the next animation while walking
                if (Agent.velocity.magnitude < 0.3f)
                {
                    if (AnimController.GetBool(GetBehaviourAnimatorHash(CurrentBehaviour)))
                    {
                        AnimController.SetBool(GetBehaviourAnimatorHash(CurrentBehaviour), false);
                    }

                    // in some cases the charater might be stuck, this unstucks the character.
                    if (Agent.pathStatus == NavMeshPathStatus.PathPartial)
                    {
                        StartCoroutine(ResetAgent());
                    }
                }
                else
                {
                    if (!AnimController.GetBool(GetBehaviourAnimatorHash(CurrentBehaviour)))
                    {
                        AnimController.SetBool(GetBehaviourAnimatorHash(CurrentBehaviour), true);
                    }
                }

                // check if current Waypoint has been reached
                if (getDestinationCoroutine == null && DistanceTarget())
                {
                    CharacterState = AmbientCharacterState.Animate;
                    getDestinationCoroutine = StartCoroutine(SetDestination(false));
                }
            }
                break;
            case AmbientCharacterState.Animate:
            {
                if (!InitializedForWalking)
                {
                    if (!InitializedForSitting)
                    {
                        //Elevator Specific Async Fix
                        if (GameManager.IsGameStarted)
                        {
                            InitAgentAnimate();
                        }
                    }
                }
            }
                break;
            case AmbientCharacterState.Driving:
            {
                if (!InitializedForWalking)
                {
                    if (!InitializedForSitting)
                    {
                        //Elevator Specific Async Fix
                        if (GameManager.IsGameStarted)
                        {
                            InitAgentAnimate();
                            if (!string.IsNullOrEmpty(CarSitAnimationKey))
                            {
                                AnimController.SetTrigger(CarSitAnimationKey);
                            }
                        }
                    }
                }
            }
                break;
        }
    }

    /// <summary>
    /// resets the agent to avoid char getting stuck.
    /// </summary>
    private IEnumerator ResetAgent()
    {
        // Toggling the agent off for one frame and back on drops its partial path. The next
        // SetDestination then recalculates it.
        Agent.enabled = false;
        yield return null;
        Agent.enabled = true;
    }

    /// <summary>
    /// Moves to the next queued destination. When the behaviour changes, it first stops, turns, and
    /// plays the transition animation. The Peek and Dequeue calls must stay in this order: Peek
    /// reads the target now, and the queue only advances at the very end.
    /// </summary>
    private IEnumerator SetDestination(bool overrideWait = false)
    {
        // if we still have destinations left, go and set them
        if (Destinations.Count > 0)
        {
            PreviousBehaviour = CurrentBehaviour;
            CurrentBehaviour = NextBehaviour;

            if (!Agent.isActiveAndEnabled)
            {
                yield return new WaitUntil(() => Agent.isActiveAndEnabled);
            }

            if (path == null)
            {
                path = new NavMeshPath();
            }

            // Tries an explicit path first. SetDestination below runs unconditionally anyway, so
            // the agent gets a destination even when CalculatePath fails.
            if (NavMesh.CalculatePath(Agent.transform.position, Destinations.Peek().Key.position,
                    Agent.areaMask,
                    path))
            {
                if (!Agent.isOnNavMesh)
                {
                    Debug.LogError(
                        "SetPath() can only be called on an active agent that has been placed on a NavMesh.",
                        gameObject);
                }

                if (!Agent.SetPath(path))
                {
                    Agent.SetDestination(Destinations.Peek().Key.position);
                }
            }

            Agent.SetDestination(Destinations.Peek().Key.position);

            // we arrived at our point
            previousDestination = currentDestination;
            currentDestination = Destinations.Peek().Key;

            // check if the behaviour is still the same/
            // if its different there should be a wait from animation
            if (PreviousBehaviour != CurrentBehaviour && !float.IsPositiveInfinity(Agent.remainingDistance))
            {
                CharacterState = AmbientCharacterState.Animate;

                float agentSpeed = Agent.speed;
                // Speed is zeroed instead of stopping the agent, which keeps the path. The old
                // speed is restored after the animation.
                Agent.speed = 0;

                CurrentBehaviour = NPCState.Idle;
                SetAnimator();

                // wait until player is leaving the state
                yield return new WaitUntil(() => AnimController.IsInTransition(0));
                // wait until the state transition has ended
                yield return new WaitUntil(() => !AnimController.IsInTransition(0));

                // take the destination we will rotate towards
                Quaternion targetRotation = previousDestination.rotation;

                // Slowly rotate towards the destination
                float i = 0.0f;
                float rate = 1 / rotationTime;
                // i accumulates to 1 over about rotationTime seconds. With rotationTime = 1 at 60
                // fps that is about 60 frames. Slerp from the current rotation each frame eases in
                // faster than linear.
                while (i < 1f)
                {
                    i += Time.deltaTime * rate;
                    transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, i);
                    yield return null;
                }

                CurrentBehaviour = NextBehaviour;
                SetAnimator();

                PreviousBehaviour = CurrentBehaviour;

                // if we change towards idle it should not wait until a state transition happens.
                if (CurrentBehaviour != NPCState.Idle)
                {
                    // wait until player is leaving the state
                    yield return new WaitUntil(() => AnimController.IsInTransition(0));
                    // wait until the state transition has ended
                    yield return new WaitUntil(() => !AnimController.IsInTransition(0));
                }

                // last check if the current animation has ended from looping to its end
                yield return new WaitUntil(() => AnimController.GetCurrentAnimatorStateInfo(0).normalizedTime >= 0.9f);

                Agent.speed = agentSpeed;
            }
            else
            {
                // disable walkingDestination
                AnimController.SetBool(GetBehaviourAnimatorHash(NPCState.Walking), false);
            }

            // we should wait until agent pathing is calculated
            yield return new WaitUntil(() => !Agent.pathPending);

            // calculcate new path
            CharacterState = AmbientCharacterState.Move;
            PreviousBehaviour = CurrentBehaviour;
            CurrentBehaviour = NPCState.Walking;

            // The dequeued point's behaviour becomes the behaviour for the next arrival, not for
            // the walk toward it.
            NextBehaviour = Destinations.Dequeue().Value;
            SetAnimator();
            getDestinationCoroutine = null;
        }
        else
        {
            // disable object when no next spots are available
            DisableObject();
        }
    }

    /// <summary>
    /// Checks whether the agent has reached its current destination.
    /// </summary>
    private bool DistanceTarget()
    {
        if (!Agent.enabled)
        {
            return false;
        }

        // Both the agent's own check and a straight-line distance check must pass.
        // remainingDistance can report zero while a path is still resolving.
        if (!float.IsPositiveInfinity(Agent.remainingDistance) &&
            Agent.pathStatus == NavMeshPathStatus.PathComplete &&
            Agent.remainingDistance <= Agent.stoppingDistance)
        {
            if ((transform.position - Agent.destination).sqrMagnitude <= ArrivalDistance * ArrivalDistance)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Turns off the previous behaviour animation and turns on the current one.
    /// </summary>
    private void SetAnimator()
    {
        // Idle has no bool of its own, because the animator falls back to idle when every other
        // bool is false.
        if (PreviousBehaviour != NPCState.Idle)
        {
            AnimController.SetBool(GetBehaviourAnimatorHash(PreviousBehaviour), false);
        }

        if (CurrentBehaviour != NPCState.Idle)
        {
            AnimController.SetBool(GetBehaviourAnimatorHash(CurrentBehaviour), true);
        }
    }

    private readonly Vector3 RaycastOffset = new Vector3(0, 1, 0);
    public System.Collections.Generic.Queue<KeyValuePair<Transform, NPCState>> Destinations;

    private int destinationRegionIndex;

    public Transform
        CharacterModel; //The CharacterModel is the Male_AI object that has the Animator component on it for despawning

    public Transform SpawnPoint;

    /// <summary>
    /// the time it takes for a char to rotate before an animation change happens
    /// </summary>
    [SerializeField]
    private float rotationTime = 1f;

    public NPCState CurrentBehaviour;
    private NPCState PreviousBehaviour;
    private NPCState NextBehaviour;

    private List<NavMeshPath> paths = new List<NavMeshPath>();

    private bool InitializedForWalking = false;
    private bool InitializedForSitting = false;
    private bool GameWasStartedOnEnable = false;
    private Coroutine getDestinationCoroutine;
    private NavMeshPath path;

    public LayerMask LayerMask;

    private void RaycastToGround()
    {
        RaycastHit hit;

        // Starts one unit above the pivot so ground slightly above the feet is still hit, and
        // searches 20 units down.
        Physics.Raycast(transform.position + RaycastOffset, Vector3.down, out hit, 20f, ~LayerMask.value);

        if (hit.collider != null)
        {
            // Shifts baseOffset so the model's feet sit on the hit ground instead of on the
            // navmesh height. For example, agent y 5, offset 0, ground 4.8 gives a distance of 0.2
            // and an offset of -0.2.
            float distanceFromFeetToGround =
                Agent.transform.position.y - Agent.baseOffset - hit.point.y;

            Agent.baseOffset = -distanceFromFeetToGround;
        }
    }

    /// <summary>
    /// Disables this object and releases it back into the object pool.
    /// </summary>
    public virtual void DisableObject()
    {
        if (AICharacterManager.HasInstance)
        {
            AICharacterManager.Instance.Characters.Remove(this);
        }

        SafeDisableObject();
    }

    /// <summary>
    /// Disables the object but doesn't release it into the object pool or attempt to remove character from Manager.
    /// </summary>
    public virtual void SafeDisableObject()
    {
        // reset to standard walking
        PreviousBehaviour = NPCState.Walking;
        CurrentBehaviour = NPCState.Walking;
        NextBehaviour = NPCState.Walking;

        Agent.enabled = false;
        AnimController.SetTrigger("Trigger_Exit");
        // Frees this character's slot on its destination region so the manager can assign the
        // region again.
        AICharacterManager.Instance.DecreaseCharactersBoundToDestination(destinationRegionIndex);
        destinationRegionIndex = 0;
        // reset character state
        CharacterState = AmbientCharacterState.Move;
        // reset characters initialized state
        InitializedForWalking = false;
        InitializedForSitting = false;

        // clear the parent, else theres an issue.
        transform.SetParent(ObjectPoolManager.Instance.root);

        gameObject.SetActive(false);

        if (SpawnPoint != null && SpawnPoint.gameObject != null)
        {
            Destroy(SpawnPoint.gameObject);
        }

        ObjectPoolManager.StaticReleaseObject(gameObject);
    }
}
