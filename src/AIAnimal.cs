/*
 * Drives one spawned animal over a NavMesh. On enable it takes a destination from its parent
 * WildlifeEvent and walks there at base speed. It switches to a faster fleeing state when the
 * player comes within a range that depends on whether the player is in a vehicle, or when it
 * reaches its destination. While fleeing it keeps heading to points ahead of itself until it
 * arrives somewhere off screen, then destroys itself. Update feeds the agent's desired velocity to
 * the AnimalAnimationController, and LateUpdate fits the agent's height and the model's tilt to
 * the ground below.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.AI;

public class AIAnimal : MonoBehaviour
{
    [SerializeField] private float fleePlayerDistanceInCar = 35f;
    [SerializeField] private float fleePlayerDistanceOnFoot = 5f;

    [Header("Movement")]
    [SerializeField] private float baseSpeed = 2f;
    [SerializeField] private float fleeSpeed = 3.5f;
    [SerializeField, Tooltip("The distance the animal wil run in parallel with the player's direction (to increase visibility)")] 
    private float parallelRunningDistance = 25f;
    /// <summary>
    /// Read on every access, so the radius follows the player getting into or out of a vehicle: by
    /// default 5 units on foot and 35 in a vehicle.
    /// </summary>
    private float fleePlayerDistance
    {
        get
        {
            if (!PlayerManager.Instance.IsInVehicle)
            {
                return this.fleePlayerDistanceOnFoot;
            }

            return this.fleePlayerDistanceInCar;
        }
    }

    /// <summary>
    /// The ground ray starts one unit above the pivot, so it still hits ground lying slightly above
    /// the animal's origin.
    /// </summary>
    private readonly Vector3 RaycastOffset = new Vector3(0, 1, 0);

    private WildlifeEvent _event;
    /// <summary>
    /// Resolved lazily and cached, because WildlifeEvent instantiates the animal as its own child.
    /// </summary>
    public WildlifeEvent Event
    {
        get
        {
            if (this._event == null)
            {
                this._event = GetComponentInParent<WildlifeEvent>();
            }

            return this._event;
        }
    }
    public Transform Player => PlayerManager.Instance.ActivePlayer.transform;

    private NavMeshAgent agent;
    public GameObject model;
    private AnimalAnimationController animalAnimationController;

    private SkinnedMeshRenderer renderer;

    private Transform nextDestination;
    /// <summary>
    /// Non-null while SetDestination waits for a path, and Update reads null as meaning the path is
    /// ready.
    /// </summary>
    private Coroutine destinationCoroutine;

    [Header("States")]
    [SerializeField] private AIAnimalState state;

    private bool Initialized;
    private const float FORCED_DESPAWN_TIMER = 320f;

    private LayerMask LayerMask;

    private void Awake()
    {
        this.GetComponents();
        // Started only in Awake, so disabling and re-enabling the object does not restart the
        // despawn timer.
        StartCoroutine(ForcedDespawn());
    }

    private void GetComponents()
    {
        this.model = transform.GetChild(0).gameObject;
        this.agent = GetComponent<NavMeshAgent>();
        // The agent does not turn the object, since the model's rotation comes from the animator
        // and from ground alignment.
        this.agent.updateRotation = false;
        this.animalAnimationController = this.model.GetComponent<AnimalAnimationController>();
        this.renderer = GetComponentInChildren<SkinnedMeshRenderer>();
    }

    /// <summary>
    /// Waits 320 seconds, then keeps waiting until no camera renders the skinned mesh, so a visible
    /// animal is never removed by this timer.
    /// </summary>
    private IEnumerator ForcedDespawn()
    {
        yield return new WaitForSeconds(FORCED_DESPAWN_TIMER);

        yield return new WaitUntil(() => !this.renderer.isVisible);

        DisableObject();
    }

    private void OnEnable()
    {
        InitAgent();
    }

    private void OnDisable()
    {
        this.Initialized = false;
    }

    private void InitAgent()
    {
        // The Character layer is excluded from the ground ray through the inverted mask in
        // RaycastToGround.
        this.LayerMask = LayerMask.GetMask("Character");

        if (this.agent == null || this.renderer == null || this.animalAnimationController == null)
        {
            this.GetComponents();
        }

        this.state = AIAnimalState.Undetected;
        this.agent.speed = this.baseSpeed;

        // The event returns the destination point whose index matches the spawn point it chose, so
        // each spawn point leads to its paired destination.
        this.nextDestination = Event.GetDestination();

        this.model.transform.localRotation = Quaternion.identity;
        // Until this coroutine clears destinationCoroutine, Update plays the animal standing
        // still.
        this.destinationCoroutine = StartCoroutine(SetDestination(true));

        if (this.animalAnimationController == null)
        {
            this.animalAnimationController = GetComponentInChildren<AnimalAnimationController>();

            if (this.animalAnimationController == null)
            {
                Debug.LogError("Unable to find AnimalAnimationController.", this.model.gameObject);
            }
        }

        Initialized = true;
    }

    private enum AIAnimalState
    {
        Undetected,
        Fleeing,
    }

    /// <summary>
    /// From Undetected it raises the speed and enters Fleeing, and the agent keeps its current
    /// path. From Fleeing it sets a new target half of parallelRunningDistance ahead along its
    /// facing, 12.5 units with the default 25.
    /// </summary>
    private void ChangeState()
    {
        this.destinationCoroutine = null;

        switch (this.state)
        {
            case AIAnimalState.Undetected:
                this.agent.speed = this.fleeSpeed;
                this.nextDestination = null;
                this.state = AIAnimalState.Fleeing;

                break;
            case AIAnimalState.Fleeing:
                this.agent.destination = transform.position + this.transform.forward * (this.parallelRunningDistance / 2f);
                this.state = AIAnimalState.Fleeing;

                break;
        }
    }

    private void Update()
    {
        // Skips frames until InitAgent has run after the latest enable.
        if (!this.Initialized) return;

        switch (this.state)
        {
            case AIAnimalState.Undetected:
                if (Vector3.Distance(transform.position, Player.position) < this.fleePlayerDistance)
                {
                    this.ChangeState();
                }
                else
                {
                    // Reaching the walking destination once the path is ready also starts the flee
                    // state, so the animal runs on past it.
                    if (this.DistanceTarget())
                    {
                        if (this.destinationCoroutine == null)
                        {
                            this.ChangeState();
                        }
                    }

                    if (this.destinationCoroutine == null)
                    {
                        this.animalAnimationController.Move(this.agent.desiredVelocity, false);
                    }
                    else
                    {
                        // While the path is still being computed, the animation is driven with
                        // zero velocity.
                        this.animalAnimationController.Move(Vector3.zero, false);
                    }
                }
                break;
            case AIAnimalState.Fleeing:
                this.animalAnimationController.Move(this.agent.desiredVelocity, false);
                if (this.DistanceTarget())
                {
                    // A target reached while on screen starts another run ahead, and a target
                    // reached off screen removes the animal.
                    if (this.renderer.isVisible)
                    {
                        this.ChangeState();
                    }
                    else
                    {
                        this.DisableObject();
                    }
                }
                break;
        }

        // Velocity is cleared every frame, so movement comes from the root motion that
        // AnimalAnimationController applies to this object, not from the agent's accumulated
        // velocity.
        agent.velocity = Vector3.zero;
    }

    private void LateUpdate()
    {
        this.RaycastToGround();
    }

    /// <summary>
    /// With no pending destination the animal is destroyed. Otherwise destinationCoroutine is
    /// cleared once the agent has finished computing the path.
    /// </summary>
    private IEnumerator SetDestination(bool overrideWait = false)
    {
        if (this.nextDestination != null)
        {
            this.agent.SetDestination(nextDestination.position);
            this.nextDestination = null;
        }
        else
        {
            this.DisableObject();
        }

        yield return new WaitUntil(() => !this.agent.pathPending);

        this.destinationCoroutine = null;
    }

    /// <summary>
    /// Returns false while the agent is disabled, while its path is pending, or when its path is
    /// partial or invalid. It returns true within 1 unit of the target or when the remaining
    /// distance is infinite.
    /// </summary>
    private bool DistanceTarget()
    {
        if (!this.agent.enabled || this.agent.pathPending || this.agent.pathStatus != NavMeshPathStatus.PathComplete) return false;

        if (float.IsPositiveInfinity(this.agent.remainingDistance) || (this.agent.pathStatus == NavMeshPathStatus.PathComplete && this.agent.remainingDistance < 1f))
        {
            return true;
        }

        return false;
    }

    private void RaycastToGround()
    {
        Physics.Raycast(transform.position + RaycastOffset, Vector3.down, out RaycastHit raycastInfo, 20f, ~LayerMask.value);

        if (raycastInfo.collider != null)
        {
            // With transform y 10, baseOffset 0 and a hit at 9.6, the difference is 0.4 and
            // baseOffset becomes -0.4, which lowers the body onto the ground.
            float difference = agent.transform.position.y - agent.baseOffset - raycastInfo.point.y;

            agent.baseOffset = -difference;

            // Tilts the model so its up axis matches the ground normal while keeping its current
            // heading.
            Quaternion rot = Quaternion.FromToRotation(this.model.transform.up, raycastInfo.normal) * this.model.transform.rotation;
            this.model.transform.rotation = rot;
        }
    }

    /// <summary>
    /// Virtual, so subclasses can replace destruction with their own removal.
    /// </summary>
    public virtual void DisableObject()
    {
        Destroy(this.gameObject);
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.DrawWireSphere(transform.position, this.fleePlayerDistance);
    }
}
