/*
 * Moves the player character in two modes. Under direct input, a non-kinematic Rigidbody is driven
 * in FixedUpdate by camera-relative acceleration, friction and hand-applied gravity. During
 * navigation to an interactable, a NavMeshAgent steers while the Rigidbody is kinematic. Each
 * frame, Update reads input, then checks whether the agent has arrived, then turns the model and
 * sets Animator parameters. Navigation starts through the StartNavigation methods and ends through
 * AbortNavigation, which swaps the agent back for the NavMeshObstacle. On arrival the model
 * rotates toward LookAt and then OnArrival is invoked; pathActive, LookAt, CurrentInteractable and
 * RotationRoutine carry this state between the calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using Lanmevia;
using InControl;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;

[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(Collider))]
[RequireComponent(typeof(NavMeshAgent))]
public class PlayerMovementController : MonoBehaviour {

	/// <summary>
	/// Per-second gain added along the input direction; together with Friction it sets the steady
	/// horizontal speed (see MaxSpeed).
	/// </summary>
	public float Acceleration = 40;
	/// <summary>
	/// Fraction of velocity removed per second. With a 0.02 s fixed step the default 40 removes 80%
	/// of the velocity each step.
	/// </summary>
	public float Friction = 40;

	private Vector2 input = Vector2.zero;

	// cached input converted to local space
	private Vector3 currentInput = Vector3.zero;

	// cached velocity
	private Vector3 velocity = Vector3.zero;

	// cached offset
	private readonly Vector3 RaycastOffset = new Vector3(0f, 1f, 0f);

	[Tooltip("How 'smooth' should the player rotate when turning (visual only)")]
	public float TurnSmoothing = 5f;

	public float MaxSpeed {
		get {
			if (Friction == 0) {
				return 0;
			}
			else {
				// Steady state of UpdateRigidbody, where the added Acceleration*input equals the
				// Friction*velocity removed. With the defaults 40/40 and full input that gives 1
				// unit per second; sprinting scales the input term, giving 1.4.
				return Acceleration / Friction;
			}
		}
	}

	public float SpeedAsPercentage {
		get {
			// Can exceed 100 while sprinting: at the default values, sprint speed 1.4 / MaxSpeed 1
			// * 100 gives 140, which the Animator receives as the integer "Speed".
			return Rigidbody.velocity.magnitude / MaxSpeed * 100f;
		}
	}

	private Quaternion targetRotation = Quaternion.identity;
	public bool IsStopped = true;

	private bool IsConversationActive {
		get {
			// True only for a real dialogue. A musing, or the intro day, does not freeze movement
			// or turn the model toward LookAt.
			return DialogueManager.IsConversationActive && !CustomDialogueManager.IsPlayingMusing && !TimeManager.Instance.IsIntroDay;
		}
	}

	public bool AutoPlayDialogueSwitch = true;

	[HideInInspector]
	public UnityEvent OnArrival = new UnityEvent();

	public float StoppingDistance = 0.1f;
	public float LookAtDistance = 0.5f;

	/// <summary>
	/// Duration in seconds that LookAtDestination passes to RotateTransform.
	/// </summary>
	private float RotationTime = .5f;

	private bool IsMoving {
		get {
			// get horizontal movement speed, y does not matter, since it's
			// jumping and falling
			if (Rigidbody != null) {
				// When Rigidbody is null, the last cached value is returned.
				m_IsMoving = Rigidbody.velocity.magnitude > MOVEMENT_THRESHOLD;
			}

			return m_IsMoving;
		}
	}

	public bool HasMoved {
		get {
			return _moved;
		}
	}

	#region Collision checks

	// cache gravity calculations for flying objects
	private Vector3 groundNormal = Vector3.zero;

	// points of collision
	private List<ContactPoint> contactPoints = new List<ContactPoint>(10);

	// cached gravity
	private Vector3 gravity = Physics.gravity;

	#endregion

	/// <summary>
	/// Speed, including vertical, above which IsMoving reports true.
	/// </summary>
	public const float MOVEMENT_THRESHOLD = 0.1f;

	private Camera _camera;

	public Camera Camera {
		get {
			if (_camera == null) {
				// Looked up lazily and cached. Camera.main is queried again only while the cached
				// value is null.
				_camera = Camera.main;
			}

			return _camera;
		}
	}

	[Tooltip("A bone or transform that would be used as a look at (instead of players' feet).")]
	public Transform PlayerLookAtBone;
	public Transform ParcelParent;

	#region Sprinting

	public float SprintSpeedModifier = 1.4f;
	/// <summary>
	/// Written each physics step as 1 or SprintSpeedModifier, and sent to the Animator as
	/// "SpeedModifier".
	/// </summary>
	float SprintAnimationMultiplier = 1f;

	#endregion

	public float RotationSpeed = 5;

	private bool m_IsMoving;

	private bool _moved;

	private Collider mCollider;

	private Vector3 normalizedInput;

	/// <summary>
	/// Set in Awake to the "Vehicle" layer; RaycastToGround casts against every layer except this
	/// one.
	/// </summary>
	private LayerMask raycastLayerMask;

	public bool RotateToFaceDirection;

	[Tooltip("This is the model of the player. Assign an object here that will be used to represent player movement (rotation etc)")]
	public Transform PlayerModel;

	[Tooltip("Animator that controls animating the player model")]
	public Animator PlayerAnimator;

	public Collider Collider {
		get {
			if (mCollider == null) {
				mCollider = GetComponent<Collider>();
			}

			return mCollider;
		}
	}

	public bool AutoSkipDialogue;
	public bool AutoSelectResponseDialogue;
	public bool IsAutoStarting;

	public Transform LookAt;

	[Tooltip("Layer indicating which layers can be clicked on and navigated to (in combination with nav mesh)")]
	public LayerMask ClickToMoveLayer;

	/// <summary>
	/// -1 is neither blend target (0 or 1), so the first UpdateBlendValues call always starts a
	/// blend.
	/// </summary>
	private float previousBlendTargetTalking = -1;
	private float previousBlendTargetConversation = -1;

	/// <summary>
	/// Arrival radius used instead of StoppingDistance when following a moving target
	/// (TrackDynamicAgent).
	/// </summary>
	public float MinDistanceConversation = 2f;

	#region NavMeshAgent

	private bool pathActive;

	private NavMeshAgent mAgent;

	public NavMeshAgent Agent {
		get {
			if (mAgent == null) {
				mAgent = GetComponent<NavMeshAgent>();
			}

			return mAgent;
		}
	}

	private NavMeshObstacle mObstacle;

	public NavMeshObstacle Obstacle {
		get {
			if (mObstacle == null) {
				mObstacle = GetComponent<NavMeshObstacle>();
			}

			return mObstacle;
		}
	}

	public LayerMask PlayerIgnoreLayers;

	#endregion

	private Vector3 StartEulerAngles;

	private PlayerCameraController cameraController;

	/// <summary>
	/// Non-null while RotateTransform runs. MonitorAgentArrival and UpdateVisuals wait for it to
	/// clear before turning the model themselves.
	/// </summary>
	private Coroutine RotationRoutine;

	public PlayerInteractable CurrentInteractable;

	private Rigidbody m_Rigidbody;

	public Rigidbody Rigidbody {
		get {
			if (m_Rigidbody == null) {
				m_Rigidbody = GetComponent<Rigidbody>();
			}

			return m_Rigidbody;
		}
	}

	public GameObject catBox;

	private float lastUpdatedRotation;

	private Coroutine coroutineBlendTalking;
	private Coroutine coroutineBlendConversation;

	public CinemachineVirtualCamera[] ConversationCameras;

	public AmbienceRegion lastAmbienceRegion;
	public bool isHoldingCat;

	/// <summary>
	/// Static, so these flags are shared across instances and outlive this object; OnDestroy resets
	/// both.
	/// </summary>
	public static bool AllowInput = true;
	public static bool isDoingAction = false;

	private void Awake() {
		// in case 'deployment' has messed up the transforms
		StartEulerAngles = transform.localEulerAngles;
		// Keeps the root unrotated and hands its starting rotation to PlayerModel, so movement and
		// visuals use separate transforms.
		transform.localEulerAngles = Vector3.zero;
		PlayerModel.transform.localEulerAngles = StartEulerAngles;
		raycastLayerMask = LayerMask.GetMask("Vehicle");
	}

	private int contactCount;

	private void OnEnable() {
		// Gravity is added by hand in UpdateRigidbody through GetGravity, which pulls into the
		// ground normal while grounded.
		Rigidbody.useGravity = false;
		TrackDynamicAgent = false;
		// Aligns the root's yaw with the main camera, so the first input frame is already
		// camera-relative.
		transform.eulerAngles = new Vector3(0, UnityEngine.Camera.main.transform.eulerAngles.y, 0);
		PlayerManager.Instance.PlayerController = this;

		if (cameraController == null) {
			cameraController = FindObjectOfType<PlayerCameraController>();
		}

		CameraManager.Instance.OnCameraObscured += ResetCameras;
		DialogueManager.Instance.conversationEnded += OnEndConversation;
		PlayerAnimator.keepAnimatorStateOnDisable = true;
		PlayerManager.Instance.PlayerController = this;
		PlayerManager.Instance.PlayerAnimationController = GetComponentInChildren<PlayerAnimationController>();
		PlayerManager.Instance.PlayerAudioController = GetComponentInChildren<CharacterAudioControllerFMOD>();
		PlayerManager.Instance.UpdatePackageVisuals();
		if (GameManager.CurrentCampaign == Campaign.SeasonsGreetings) {
			AudioControllerFMOD.OnIsInsideChanged += UpdateAnimatorInsideParameter;
		}

		RaycastToGround();
	}

	private void OnDestroy() {
		OnArrival.RemoveAllListeners();
		AllowInput = true;
		isDoingAction = false;
	}

	private void OnDisable() {
		// Unsubscribes only while the managers still exist and the game is neither quitting nor
		// returning to the menu.
		if (!Singleton<GameManager>.applicationIsQuitting && Singleton<CameraManager>.HasInstance && !GameManager.IsQuittingToMenu) {
			if (Singleton<CameraManager>.HasInstance) {
				Singleton<CameraManager>.Instance.OnCameraObscured -= ResetCameras;
			}

			if (DialogueManager.hasInstance) {
				DialogueManager.Instance.conversationEnded -= OnEndConversation;
			}
		}

		if (GameManager.CurrentCampaign == Campaign.SeasonsGreetings) {
			AudioControllerFMOD.OnIsInsideChanged -= UpdateAnimatorInsideParameter;
		}
	}

	private void UpdateAnimatorInsideParameter() {
		if (GameManager.CurrentCampaign == Campaign.SeasonsGreetings) {
			PlayerAnimator.SetBool("IsInside", AudioControllerFMOD.IsInside);
		}
	}

	private void OnEndConversation(Transform t) {
		// Reacts only when the ended conversation belongs to the transform the player is facing;
		// other conversations leave LookAt untouched.
		if (LookAt == t) {
			LookAt = null;

			if (PlayerModel != null) {
				PlayerModel.localRotation = Quaternion.Euler(Vector3.zero);
			}

			IgnoreLookAt = false;
			Debug.Log(t.name + ", isDoingAction: " + isDoingAction + ", IsInteracting: " + PlayerManager.IsInteracting, t.gameObject);
		}
	}

	private void OnBecameVisible() {
		PlayerManager.Instance.UpdatePackageVisuals();
		UpdateAnimatorInsideParameter();
	}

	private void ResetCameras() {
		if (PlayerManager.Instance.PlayerController != null) {
			// Acts on the controller registered with PlayerManager, which OnEnable sets to this
			// instance.
			foreach (CinemachineVirtualCamera c in PlayerManager.Instance.PlayerController.ConversationCameras) {
				c.Priority = 0;
			}
		}
	}

	private void CacheInput() {
		// get input
		input = Vector2.zero;

		// Movement is read only during the Workday state, or during the Intro state in the
		// SeasonsGreetings campaign.
		if (GameManager.Instance.FlowHandler.CurrentState != FlowHandler.State.Workday && !(GameManager.CurrentCampaign == Campaign.SeasonsGreetings && GameManager.Instance.FlowHandler.CurrentState == FlowHandler.State.Intro)) {
			return;
		}

		if (CargoDoorHandler.InventoryOpen) {
			return;
		}

		if (GameManager.IsGameLoading || UILoadingStreamer.Instance.Showing || CameraManager.Instance.IsFadeActive || isDoingAction || PlayerAgenda.Instance.IsOpen || ArcadeInteractable.IsPlayerPlaying || !VehicleInputHandler.AllowInput) {
			return;
		}

		input += InputManager.Instance.PlayerInput.Walk.Value;

		if (input.magnitude > 1) {
			// Caps analog and diagonal input. For example, (1,1) has magnitude 1.414 and becomes
			// (0.707, 0.707).
			input.Normalize();
		}

		if (!AllowInput) {
			// With input disallowed, the body is made kinematic so that physics no longer moves
			// it.
			Rigidbody.isKinematic = true;
			Rigidbody.interpolation = RigidbodyInterpolation.None;
		}

		// Any button or stick input cancels running navigation and returns the body to physics.
		// This is blocked during camera transitions, conversations and auto-start.
		if ((AnyKeyPressed || input != Vector2.zero) && !Singleton<CameraManager>.Instance.IsInTransition && !IsConversationActive && AllowInput && !IsAutoStarting) {
			if (Agent.isActiveAndEnabled && !Agent.isStopped) {
				AbortNavigation();
			}

			Rigidbody.isKinematic = false;
			Rigidbody.interpolation = RigidbodyInterpolation.Interpolate;
		}

		_moved = AnyKeyPressed || input != Vector2.zero;
	}

	private bool AnyKeyPressed {
		get {
			// && binds tighter than ||, so this reads: the active InControl device has a button
			// held, or the player's device had a button pressed this frame.
			return InControl.InputManager.ActiveDevice != null && InControl.InputManager.ActiveDevice.AnyButtonIsPressed || InputManager.Instance.PlayerInput.Device != null && InputManager.Instance.PlayerInput.Device.AnyButtonWasPressed;
		}
	}

	public void UpdateAgentVelocity() {
		// Copies velocity on the controller registered in PlayerManager, not necessarily on this
		// instance.
		PlayerManager.Instance.PlayerController.Agent.velocity = PlayerManager.Instance.PlayerController.Rigidbody.velocity;
	}

	private void UpdateRigidbody() {
		// update rigidbody
		if (!IsConversationActive) {
			// The vertical velocity is saved so that friction below damps only horizontal motion;
			// it is written back after friction is applied.
			float yVelocity = Rigidbody.velocity.y;
			velocity = Rigidbody.velocity;

			currentInput = new Vector3(input.x, 0f, input.y);
			lastUpdatedRotation = Camera.transform.rotation.eulerAngles.y;
			// Rotates input into camera yaw space. For example, with the camera yawed 90°,
			// stick-up (0,0,1) becomes world +X.
			currentInput = Quaternion.AngleAxis(lastUpdatedRotation, Vector3.up) * currentInput;
			currentInput.y = 0f;

			if (currentInput.magnitude > 1) {
				currentInput.Normalize();
			}

			float actualSprintSpeedPotential =
				InputManager.Instance.PlayerInput.SprintModifier.IsPressed ? SprintSpeedModifier : 1f;
			SprintAnimationMultiplier = actualSprintSpeedPotential;

			velocity += Acceleration * actualSprintSpeedPotential * currentInput * Time.fixedDeltaTime;
			// Explicit Euler damping. At steady state the gain equals the loss, so speed settles
			// at Acceleration*sprint/Friction.
			velocity -= Friction * velocity * Time.fixedDeltaTime;

			velocity.y = yVelocity;
		}
		else {
			// A conversation zeroes horizontal motion, but gravity is still applied below so the
			// player keeps contact with the ground.
			velocity = Vector3.zero;
		}

		// apply gravity, so you don't jump into the sky
		velocity += GetGravity() / Rigidbody.mass * Time.fixedDeltaTime;

		// Kinematic bodies are moved by the NavMeshAgent, so the computed velocity is not applied
		// to them.
		if (!Rigidbody.isKinematic) {
			Rigidbody.velocity = velocity;
			Rigidbody.angularVelocity = Vector3.zero;
		}

		// The root turns toward camera yaw only while there is input, and only when Walk is held
		// or the camera is not in MouseOrbit mode.
		if (!IsConversationActive && !isDoingAction && !GameManager.IsGameLoading && GameManager.IsGameStarted && (InputManager.Instance.PlayerInput.Walk.IsPressed || Singleton<GameManager>.Instance.PlayerCameraController.mode != PlayerCameraController.Mode.MouseOrbit)) {
			if (currentInput != Vector3.zero) {
				Rigidbody.MoveRotation(Quaternion.Slerp(transform.rotation, Quaternion.Euler(0, Camera.transform.rotation.eulerAngles.y, 0), Time.deltaTime * RotationSpeed));
			}
		}
	}

	/// <summary>
	/// Drives the "Conversation" animator flag. Unlike IsConversationActive it ignores the
	/// intro-day check, and it stays false while a path is being walked.
	/// </summary>
	private bool AllowConversation => DialogueManager.IsConversationActive && !CustomDialogueManager.IsPlayingMusing && !GameManager.IsIntroActive && !pathActive;
	private bool AllowWalk {
		get {
			if (IsConversationActive && !pathActive) {
				return false;
			}

			// normalizedInput comes from the stick when stopped and from agent velocity while
			// navigating, so both modes animate walking.
			return normalizedInput.magnitude >= 0.01f;
		}
	}

	private bool AllowTalking => IsSpeaker && !CustomDialogueManager.IsPlayingMusing && !GameManager.IsIntroActive && !pathActive;

	private bool IsSpeaker => DialogueManager.IsConversationActive && ConversationManager.Instance.Speaker == this.gameObject;
	private bool IsListener => DialogueManager.IsConversationActive && ConversationManager.Instance.Listener == this.gameObject;

	private void UpdateVisuals() {
		if (PlayerModel == null || Agent == null) {
			return;
		}

		if (!Agent.isActiveAndEnabled) {
			IsStopped = true;
		}
		else if (Agent.isActiveAndEnabled && Agent.isOnNavMesh) {
			IsStopped = Agent.isStopped;
		}

		// Only the horizontal components of the agent velocity are kept. Its y becomes the 2D
		// vector's second component, matching the input layout.
		normalizedInput = IsStopped ? input.normalized : new Vector2(Agent.velocity.normalized.x, Agent.velocity.normalized.z);

		if (Agent.enabled && Agent.isOnNavMesh) {
			// Steering by path is chosen only while the agent is on the NavMesh and an active path
			// is running; otherwise the model faces the input direction.
			RotateToFaceDirection = (Agent.isStopped && !pathActive);
		}
		else {
			RotateToFaceDirection = true;
		}

		if (!IsConversationActive && !isDoingAction && !GameManager.IsGameLoading && GameManager.IsGameStarted) {
			if (!RotateToFaceDirection && RotationRoutine == null) {
				Obstacle.enabled = false;
				Agent.enabled = true;

				Vector3 dir = Agent.steeringTarget - transform.position;
				// When the steering target sits on the player (closer than EPSILON), the model
				// keeps its current yaw instead of looking toward a zero vector.
				if (Vector3.Distance(dir, Vector3.zero) < EPSILON) {
					dir = PlayerModel.transform.rotation.eulerAngles;
					targetRotation = PlayerModel.transform.rotation;
					targetRotation = Quaternion.Euler(0, targetRotation.eulerAngles.y, 0);
				}
				else {
					targetRotation = Quaternion.LookRotation(dir, Vector3.up);
					targetRotation = Quaternion.Euler(0, targetRotation.eulerAngles.y, 0);
				}

				// Frame-rate-scaled easing. With TurnSmoothing 5 at 60 fps, each frame moves about
				// 8% of the remaining angle.
				Vector3 targetAngle = new Vector3(0f, Quaternion.Slerp(PlayerModel.transform.rotation, targetRotation, TurnSmoothing * Time.deltaTime).eulerAngles.y, 0f);
				PlayerModel.transform.eulerAngles = targetAngle;
			}
			else if (RotateToFaceDirection && RotationRoutine == null) {
				if (input.normalized.magnitude >= 0.01f) {
					Quaternion targetRotation = PlayerModel.rotation;
					Vector3 dir = this.transform.forward;

					// The input is interpreted in the root's own frame. Because the root tracks
					// camera yaw, stick directions are camera-relative.
					targetRotation = Quaternion.LookRotation(this.transform.right * input.normalized.x +
															this.transform.forward * input.normalized.y, this.transform.up);

					PlayerModel.transform.rotation =
							Quaternion.Slerp(PlayerModel.transform.rotation, targetRotation, TurnSmoothing * Time.deltaTime);
				}
			}
		}
		else if (IsConversationActive) {
			// During dialogue the model keeps turning toward LookAt, even though the branches
			// above are skipped.
			UpdateLookAtRotation();
		}

		if (PlayerAnimator != null) {
			PlayerAnimator.SetBool("Walking", AllowWalk);
			PlayerAnimator.SetInteger("Speed", (int)SpeedAsPercentage);
			PlayerAnimator.SetFloat("SpeedModifier", (float)SprintAnimationMultiplier);

			UpdateConversationVisuals();
			UpdateAnimatorInsideParameter();
		}
	}

	private void UpdateConversationVisuals() {
		PlayerAnimator.SetBool("Conversation", AllowConversation);
		UpdateConversationBlendValues();

		PlayerAnimator.SetBool("Talking", AllowTalking);
		UpdateTalkingBlendValues();

		UpdateAnimatorInsideParameter();
	}

	/// <summary>
	/// Returns the new blend target (1 or 0). A fade is started only when the target changes, so
	/// repeated calls in the same state leave a running blend alone.
	/// </summary>
	private float UpdateBlendValues(Coroutine routine, string name, bool allowed, float previousValue) {
		float currentBlendValue = allowed ? 1 : 0;

		if (previousValue != currentBlendValue) {
			previousValue = currentBlendValue;
			if (routine != null) {
				StopCoroutine(routine);
				routine = null;
			}

			// MAX_SAMPLE_DISTANCE is passed as the last argument of the blend helper.
			routine = StartCoroutine(Extensions.SetFloatBlend(PlayerAnimator, name, currentBlendValue, MAX_SAMPLE_DISTANCE));
		}

		return previousValue;
	}

	private void UpdateTalkingBlendValues() {
		previousBlendTargetTalking = UpdateBlendValues(coroutineBlendTalking, "TalkingBlendValue", AllowTalking, previousBlendTargetTalking);
	}

	private void UpdateConversationBlendValues() {
		previousBlendTargetConversation = UpdateBlendValues(coroutineBlendConversation, "ConversationBlendValue", AllowConversation, previousBlendTargetConversation);
	}

	private void Update() {
		// Input is read before arrival is checked. Input that aborts navigation disables the
		// agent, so MonitorAgentArrival returns early in the same frame.
		CacheInput();
		MonitorAgentArrival();
		if (AllowInput) {
			UpdateVisuals();
		}

		if (IsConversationActive && PlayerAnimator != null) {
			// Runs even when AllowInput is false and UpdateVisuals is skipped. In the same-state
			// case the blend helpers start nothing new.
			UpdateConversationVisuals();
		}
	}

	private void FixedUpdate() {
		UpdateRigidbody();
	}

	//Check if the player is on the ground
	private bool isGrounded;
	/// <summary>
	/// Contacts whose normal is within this many degrees of straight up count as ground.
	/// </summary>
	private const float MAX_GROUND_ANGLE = 50f;
	public bool TrackDynamicAgent;
	public Transform DynamicAgentFollowTarget;
	private const float EPSILON = 0.001f;
	/// <summary>
	/// Used both as the NavMesh sampling radius in StartNavigationToTarget and as the blend
	/// argument in UpdateBlendValues.
	/// </summary>
	private const float MAX_SAMPLE_DISTANCE = 0.25f;
	private bool shouldReset;

	private void OnCollisionStay(Collision collision) {
		isGrounded = CheckGrounded(collision);
	}

	private void OnCollisionExit(Collision ourCollision) {
		// Leaving any collider clears the grounded state, so GetGravity falls back to world
		// gravity until the next OnCollisionStay.
		isGrounded = false;
		groundNormal = Vector3.zero;
	}

	//Check if the collision was FROM the ground
	private bool CheckGrounded(Collision collision) {
		// Fills the preallocated list instead of allocating a new array; contactCount is how many
		// entries are valid.
		contactCount = collision.GetContacts(contactPoints);
		for (int i = 0; i < contactCount; i++) {
			// make sure the collision was from the ground (not something flying into us), by checking the angle relative to the ground
			if (MAX_GROUND_ANGLE > Vector3.Angle(contactPoints[i].normal, -Physics.gravity.normalized)) {
				groundNormal = contactPoints[i].normal; //Cache the normal of the ground
				return true; //We are grounded
			}
		}

		return false;
	}

	private Vector3 GetGravity() {
		if (Rigidbody.isKinematic) {
			// Kinematic bodies receive no gravity, so UpdateRigidbody adds nothing to their
			// velocity.
			return Vector3.zero;
		}
		if (!isGrounded) {
			gravity = Physics.gravity;
		}
		else if (isGrounded) {
			// While grounded, gravity points into the surface with world-gravity magnitude. On a
			// slope it presses along the normal rather than straight down.
			gravity = -groundNormal * Physics.gravity.magnitude;
		}

		return gravity;
	}

	public void StartNavigationToNPC(Transform target, PlayerInteractable interactable) {
		if (RotationRoutine != null) {
			Singleton<GameManager>.Instance.StopCoroutine(RotationRoutine);
			RotationRoutine = null;
		}

		CurrentInteractable = interactable;

		NavMeshQueryFilter filter;
		filter = new NavMeshQueryFilter();
		filter.agentTypeID = Agent.agentTypeID;
		filter.areaMask = -1;

		// Parsed as (agent enabled but off the NavMesh) or (no NavMesh within StoppingDistance).
		// Either way arrival fires immediately and no path is started.
		if (!Agent.isOnNavMesh && Agent.enabled || !NavMesh.SamplePosition(transform.position, out NavMeshHit navMeshHit, StoppingDistance, filter)) {
			Debug.Log("Invoke arrival");
			OnArrival?.Invoke();
			return;
		}

		LookAt = target;
		Obstacle.enabled = false;
		// The obstacle is disabled before the agent is enabled, so only one of the two is active
		// at a time.
		Agent.enabled = true;

		NavMeshPath path = new NavMeshPath();
		var dir = (transform.position - target.position).normalized;
		Agent.CalculatePath(target.position - (interactable.PlayerTarget.localPosition.magnitude * dir), path);
		// Navigation owns the position from here; CacheInput or ResetRoutines makes the body
		// non-kinematic again.
		Rigidbody.isKinematic = true;
		Rigidbody.interpolation = RigidbodyInterpolation.None;
		Agent.SetPath(path);
		Agent.SetDestination(target.position);
		Agent.isStopped = false;
		Agent.updateRotation = true;
		Agent.updatePosition = true;
		Agent.updateUpAxis = true;
		pathActive = true;
		// Marks the target as possibly moving. MonitorAgentArrival re-targets it each frame and
		// treats MinDistanceConversation as arrival.
		TrackDynamicAgent = true;
		DynamicAgentFollowTarget = target;
	}

	public void StartNavigationToTarget(Vector3 target, PlayerInteractable interactable) {
		if (RotationRoutine != null) {
			Singleton<GameManager>.Instance.StopCoroutine(RotationRoutine);
			RotationRoutine = null;
		}

		CurrentInteractable = interactable;

		NavMeshQueryFilter filter;
		filter = new NavMeshQueryFilter();
		filter.agentTypeID = Agent.agentTypeID;
		filter.areaMask = -1;

		// Same early arrival as the NPC case, but the sampling radius is MAX_SAMPLE_DISTANCE
		// (0.25) rather than StoppingDistance.
		if (!Agent.isOnNavMesh && Agent.enabled || !NavMesh.SamplePosition(transform.position, out NavMeshHit navMeshHit, MAX_SAMPLE_DISTANCE, filter)) {
			OnArrival?.Invoke();
			return;
		}
		Obstacle.enabled = false;
		Agent.enabled = true;

		NavMeshPath path = new NavMeshPath();

		Agent.CalculatePath(target, path);
		Rigidbody.isKinematic = true;
		Rigidbody.interpolation = RigidbodyInterpolation.None;
		Agent.SetPath(path);
		Agent.updateRotation = true;
		Agent.updatePosition = true;
		Agent.updateUpAxis = true;
		Agent.isStopped = false;
		pathActive = true;
		// Fixed destination: arrival is measured against StoppingDistance and the destination is
		// not refreshed.
		TrackDynamicAgent = false;
		DynamicAgentFollowTarget = null;
	}

	public void StartNavigationToTarget(Transform target, PlayerInteractable interactable) {
		StartNavigationToTarget(target.position, interactable);
	}

	public void TeleportToCustomDestination(Transform target) {
		// Navigation is stopped first so that the agent does not pull the transform back toward
		// its old path.
		AbortNavigation();
		this.transform.position = target.position;
		this.transform.rotation = target.rotation;
	}

	public void TeleportToCustomDestination(Vector3 targetPosition, Quaternion targetRotation) {
		AbortNavigation();
		this.transform.position = targetPosition;
		this.transform.rotation = targetRotation;
	}

	public bool IgnoreLookAt;

	public void Reset() {
		// Does nothing during a camera transition, which leaves the static
		// PlayerInteractable.ActionOnArrival intact.
		if (!Singleton<CameraManager>.Instance.IsInTransition) {
			ResetRoutines();
			PlayerInteractable.ActionOnArrival = null;
		}
	}

	public void ResetRoutines() {
		AbortNavigation();

		Rigidbody.isKinematic = false;
		Rigidbody.interpolation = RigidbodyInterpolation.Interpolate;
		CurrentInteractable = null;

		if (RotationRoutine != null) {
			Singleton<GameManager>.Instance.StopCoroutine(RotationRoutine);
			RotationRoutine = null;
		}
	}

	public void AbortNavigation() {
		// Settles the body onto the ground before the agent is switched off, since the agent no
		// longer holds it on the NavMesh after that.
		RaycastToGround();
		Agent.updateRotation = true;
		Agent.updatePosition = true;
		Agent.updateUpAxis = true;
		if (Agent.isActiveAndEnabled) {
			// isStopped is set only while the agent is active and enabled; the agent is then
			// disabled in any case.
			Agent.isStopped = true;
		}
		pathActive = false;
		Agent.enabled = false;
		Obstacle.enabled = true;
	}

	public void UpdateLookAtRotation() {
		if (LookAt == null) {
			return;
		}

		if (IgnoreLookAt) {
			// Sets the world rotation to identity rather than turning toward the target.
			PlayerModel.transform.rotation = Quaternion.Euler(0, 0, 0);
		}
		else {
			// Stops the agent's own rotation so that it does not override the Slerp below each
			// frame.
			if (Agent.updateRotation) {
				Agent.updateRotation = false;
				Agent.updateUpAxis = false;
			}

			PlayerModel.transform.rotation = Quaternion.Slerp(PlayerModel.transform.rotation, GetTargetAngle(LookAt.position), Time.deltaTime * RotationSpeed);
		}
	}

	public void LookAtDestination(Action callback = null) {
		if (LookAt == null) {
			return;
		}

		Agent.updateRotation = false;
		Agent.updateUpAxis = false;

		if (RotationRoutine != null) {
			StopCoroutine(RotationRoutine);
			RotationRoutine = null;
		}

		// Any previous rotation is stopped just above, so a new RotateTransform always starts
		// unless IgnoreLookAt is set.
		if (RotationRoutine == null && !IgnoreLookAt) {
			RotationRoutine = Singleton<GameManager>.Instance.StartCoroutine(RotateTransform(LookAt.position, RotationTime, callback));
		}
	}

	public IEnumerator RotateTransform(Vector3 lookAtPoint, float time, Action callback = null) {
		Agent.updateRotation = false;
		var targetRotation = GetTargetAngle(lookAtPoint);
		float i = 0f;
		// Progress rate. With time 0.5, i grows by 2*deltaTime, about 30 frames at 60 fps.
		float rate = 1f / time;

		while (i < 1f) {
			i += Time.deltaTime * rate;
			// Slerps from the current rotation by a growing factor, so the turn accelerates. The
			// target is recomputed each frame to follow a moving point.
			PlayerModel.transform.rotation = Quaternion.Slerp(PlayerModel.transform.rotation, targetRotation, i);
			targetRotation = GetTargetAngle(lookAtPoint);
			yield return null;
		}

		// Snaps to the final angle, since i may stop short of, or past, exactly 1.
		PlayerModel.transform.rotation = targetRotation;
		if (callback != null) {
			callback.Invoke();
		}

		// Cleared last, after the callback, which is what lets MonitorAgentArrival act again.
		RotationRoutine = null;
	}

	private void MonitorAgentArrival() {
		if (!Agent.isActiveAndEnabled) {
			return;
		}

		// Begins turning early, within StoppingDistance+LookAtDistance (0.1+0.5 = 0.6 with
		// defaults), so the model already faces the target when the agent stops.
		if (pathActive && Agent.remainingDistance <= (StoppingDistance + LookAtDistance) && !Agent.isStopped && OnArrival != null && CurrentInteractable != null && RotationRoutine == null) {
			// For doorbells the model faces the interactable's PlayerTarget transform instead of
			// the interactable itself.
			if (CurrentInteractable.GetComponent<InteractableDoorbell>()) {
				LookAt = CurrentInteractable.PlayerTarget;
			}
			else {
				LookAt = CurrentInteractable.transform;
			}
			Agent.updateRotation = false; //enable controlling the rotation ourselves by disabling the built-in support for it.
			Agent.updateUpAxis = false;
			if (!IgnoreLookAt) {
				targetRotation = GetTargetAngle(LookAt.transform.position);
				PlayerModel.transform.rotation = Quaternion.Slerp(PlayerModel.transform.rotation, targetRotation, Time.deltaTime * RotationSpeed);
			}
			else {
				PlayerModel.transform.rotation = Quaternion.Euler(0, 0, 0);
			}

			if (CurrentInteractable.GetComponent<ConversationHandler>()) {
				CurrentInteractable.GetComponent<ConversationHandler>().LookAtDestination(false);
			}
		}

		if (Agent != null && Agent.path != null && Agent.path.status != NavMeshPathStatus.PathInvalid && Agent.isActiveAndEnabled) {
			// Arrival is remainingDistance ≤ StoppingDistance for fixed targets, or ≤
			// MinDistanceConversation (default 2) for tracked ones.
			if (pathActive && ((Agent.remainingDistance <= StoppingDistance && !TrackDynamicAgent) || (TrackDynamicAgent && Agent.remainingDistance <= MinDistanceConversation))) {
				if (!Agent.isStopped) {
					if (OnArrival != null && CurrentInteractable != null && RotationRoutine == null) {
						if (LookAt != null && !IgnoreLookAt) {
							targetRotation = GetTargetAngle(LookAt.transform.position);
							PlayerModel.transform.rotation = targetRotation;
						}

						// A tracked target stops the agent before turning. A fixed target turns
						// first and aborts inside the callback, after OnArrival runs.
						if (TrackDynamicAgent) {
							AbortNavigation();
							LookAtDestination(() => {
								OnArrival.Invoke();
								CurrentInteractable = null;
								LookAt = null;
								if (TrackDynamicAgent) {
									DynamicAgentFollowTarget = null;
									TrackDynamicAgent = false;
								}
							});
						}
						else {
							LookAtDestination(() => {
								OnArrival.Invoke();
								AbortNavigation();
								CurrentInteractable = null;
								LookAt = null;
							});
						}

						// Skips the destination update and the ground snap below, because
						// LookAtDestination now owns the model rotation.
						return;
					}
					else {
						RaycastToGround();
						return;
					}
				}
			}

			if (TrackDynamicAgent && DynamicAgentFollowTarget != null) {
				// Keeps chasing a moving target each frame until it comes within
				// MinDistanceConversation.
				Agent.destination = DynamicAgentFollowTarget.position;
			}
		}

		RaycastToGround();
	}

	private Quaternion GetTargetAngle(Vector3 target) {
		// Flattening the target to the model's height makes the rotation yaw only.
		target.y = PlayerModel.transform.position.y; //Ignore Y axis
		direction = target - PlayerModel.transform.position;
		targetToAngle = Quaternion.LookRotation(direction, Vector3.up);
		targetToAngle = Quaternion.Euler(new Vector3(0, targetToAngle.eulerAngles.y, 0));

		return targetToAngle;
	}

	private void RaycastToGround() {
		transform.position += RaycastOffset;
		Physics.Raycast(transform.position, -transform.up, out RaycastHit hit, 10f, ~(int)raycastLayerMask);
		// The body is raised 1 unit, a ray is cast down 10 units, and the body is lowered by the
		// hit distance. For example, standing 0.3 above the floor, the body is lifted to 1.3, hits
		// at distance 1.3, and ends on the floor. With no hit the distance is 0 and only the lift
		// is undone.
		transform.position -= (hit.distance == 0f ? RaycastOffset : new Vector3(0f, hit.distance, 0f));
	}

	private Collider[] m_colliders = new Collider[0];
	private int[] m_colLayers = new int[0];

	private void FindColliders() {
		Collider[] cols = GetComponentsInChildren<Collider>(true);
		List<Collider> tmp = new List<Collider>();
		for (var i = 0; i < cols.Length; i++) {
			// Triggers and WheelColliders are left out, so they keep their layer during the
			// raycast helpers. Inactive children are included.
			if (!cols[i].isTrigger && !(cols[i] is WheelCollider)) {
				tmp.Add(cols[i]);
			}
		}
		m_colliders = tmp.ToArray();
		// Sized to match m_colliders, so the layers saved by DisableCollidersRaycast line up by
		// index. Until this method runs, both arrays are empty and the helpers hide nothing.
		m_colLayers = new int[m_colliders.Length];
	}

	private void DisableCollidersRaycast() {
		for (int i = 0, imax = m_colliders.Length; i < imax; i++) {
			GameObject go = m_colliders[i].gameObject;
			m_colLayers[i] = go.layer;
			// Layer 2 is Unity's built-in Ignore Raycast layer. The helpers' default mask ~(1 <<
			// 2) also excludes it, so the player's own colliders are skipped.
			go.layer = 2;
		}
	}

	private void EnableCollidersRaycast() {
		for (int i = 0, imax = m_colliders.Length; i < imax; i++) {
			// Must follow DisableCollidersRaycast, because it restores the layers that method
			// saved.
			m_colliders[i].gameObject.layer = m_colLayers[i];
		}
	}

	private Vector3 direction;
	private Quaternion targetToAngle;

	private RaycastHit tmpHit;

	private Vector3 raycastOthersPath;

	public Vector3 RaycastOthers(Vector3 from, Vector3 to, int layerMask = ~(1 << 2)) {
		raycastOthersPath = to - from;
		DisableCollidersRaycast();
		bool hitSomething = Physics.Raycast(from, raycastOthersPath, out tmpHit, raycastOthersPath.magnitude, layerMask);
		EnableCollidersRaycast();

		// Returns the first blocking point, or the destination if the segment is clear.
		return hitSomething ? tmpHit.point : to;
	}

	public float SphereRaycastOthers(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask = ~(1 << 2)) {
		DisableCollidersRaycast();
		bool hitSomething = Physics.SphereCast(origin, radius, direction, out tmpHit, maxDistance, layerMask);
		EnableCollidersRaycast();

		// Returns the distance to the first hit, or maxDistance when the sweep is clear.
		return hitSomething ? tmpHit.distance : maxDistance;
	}

}
