/*
 * Drives one AI car along its node path: ManualUpdate and ManualFixedUpdate are called by other
 * code, not by Unity, and together they set FollowSpeed, handle overtaking, fit the car to the
 * road and run its FMOD engine and horn. Trigger callbacks sort nearby colliders by tag into four
 * sets. ManualFixedUpdate turns those sets into brake steps, the PlayerInFront flag and overtake
 * attempts. CheckForAccelerationInput combines those flags with forward raycasts and junction
 * rules, writes BrakeState for the frame and resets it to NONE at the end. Engine audio is created
 * on enable and started during the workday state. A simulated gearbox drives its RPM parameter,
 * and the audio is released on disable, on destroy or when the path is lost.
 */
using Lanmevia;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using FMOD;
using FMODUnity;
using ObjectPooling;
using Debug = UnityEngine.Debug;


/// <summary>
/// PlayerRangeChecker is required because the road raycasts and the engine audio are gated by its
/// InRange checks; DistanceChecker fetches it lazily.
/// </summary>
[RequireComponent(typeof(PlayerRangeChecker))]
public class CarScript : NodeFollowObject
{
    /// <summary>
    /// Shared by every car and holds a single hit. The buffer is only read straight after the call
    /// that fills it.
    /// </summary>
    public static readonly RaycastHit[] hitBuffer = new RaycastHit[1];
    /// <summary>
    /// Resolved in Start. Only its position is used, to turn braking for a player closer than
    /// DistanceUntillHardBrake into hard braking.
    /// </summary>
    private PlayerMovementController Player;
    /// <summary>
    /// Base length of the forward obstacle ray, which grows by three units per unit of FollowSpeed.
    /// It also caps the sideways distance at which a stopped player can start an overtake, and half
    /// of it is the base length of the detector box.
    /// </summary>
    private float DefaultDistanceRayCast = 15;
    [SerializeField]
    private float MinDistanceOvertake = 8;
    [SerializeField]
    private float roadRaycastUpdateRange = 125f;

    /// <summary>
    /// Smoothed velocity measured from frame-to-frame position changes by UpdateKinematicVelocity.
    /// </summary>
    private Vector3 kinematicVelocity = Vector3.zero;

    /// <summary>
    /// While UseAudioRangeCheck is on, engine audio is updated only inside this range; outside it
    /// the engine fades out and the horn is released.
    /// </summary>
    [SerializeField]
    private float audioUpdateRange = 50f;
    private const float AUDIO_UPDATE_RANGE = 50f;

    /// <summary>
    /// Speed steps per call, each multiplied by AutoPilotManager.CurrentSpeedIncrease. They are not
    /// scaled by frame time, so the effective rate follows how often Brake and Accelerate run.
    /// </summary>
    private float BrakeSpeed = 0.5f;
    private float BrakeHardSpeed = 1;
    private float AccelerationSpeed = 0.1f;

    private float DistanceRaycastOtherObjects = 0f;
    /// <summary>
    /// Hard-brake distance for the player. For a car ahead it is scaled by MaxSpeed / 10, so at
    /// MaxSpeed 20 a car within 10 units triggers hard braking.
    /// </summary>
    private float DistanceUntillHardBrake = 5f;

    /// <summary>
    /// Junction checks start within 15 units of the junction node. Outside 4 units a slow car keeps
    /// creeping forward even when the junction is busy.
    /// </summary>
    private float DistanceToCheckJunction = 15f;
    private float DistanceStopJunction = 4f;

    /// <summary>
    /// Applied to SpeedDifference (front car's speed minus this car's): 1 or more accelerates, -0.5
    /// or less brakes, and values in between trigger neither from that check.
    /// </summary>
    private float SpeedDifferenceUntillAccellerate = 1f;
    private float SpeedDifferenceUntillBrake = -.5f;

    private float SpeedDifference;
    private float DirectionDistances;
    private float DistanceToJunctionNode;

    /// <summary>
    /// Rewritten every frame from CheckForObjectInFront; null when no moving AI car is found ahead.
    /// </summary>
    public NodeFollowObject FollowCarInFront = null;
    /// <summary>
    /// Set by trigger handling for an active player collider and cleared on trigger exit. It makes
    /// the car brake, honk and possibly overtake.
    /// </summary>
    public bool PlayerInFront = false;

    public bool debugBumperDirections = false;
    public bool debugWheelRaycasts = false;

    public CarAppearance appearance;

    public AIVehicleModel model;

    /// <summary>
    /// Trigger box that CheckForObjectInFront resizes every frame so that its length grows with
    /// speed.
    /// </summary>
    public BoxCollider PlayerDetector;

    /// <summary>
    /// Wheel reference points. RaycastToRoad casts down from each one, and OnValidate measures
    /// wheelbase and track from them.
    /// </summary>
    public Transform FrontLeftUnderSide;
    public Transform FrontRightUnderSide;
    public Transform BackLeftUnderSide;
    public Transform BackRightUnderSide;

    /// <summary>
    /// The distance between front and back wheels
    /// </summary>
    [SerializeField]
    private float FrontToBackDistance = 0f;

    /// <summary>
    /// The distance between left and right wheels
    /// </summary>
    [SerializeField]
    private float LeftToRightDistance = 0f;

    /// <summary>
    /// Vars go good rotate the wheel
    /// </summary>
    public Transform WheelFrontLeft;
    public Transform WheelFrontRight;

    private AIVehicleBrakingState oldBrakeState;
    /// <summary>
    /// Per-frame braking decision. CheckForAccelerationInput clears it when done, but
    /// HandleAICarTriggers can set HARD_BRAKING on a physics step, and that value is still in place
    /// when the next CheckForAccelerationInput starts.
    /// </summary>
    private AIVehicleBrakingState BrakeState;

    private bool isAccelerating;
    private bool oldIsAccelerating;

    [Tooltip("Position of the bumper in local-space")]
    public Vector3 bumperCenterPosition;
    /// <summary>
    /// Three directions fanned over 100 degrees in the XZ plane, built by CreateBumperDirections
    /// and used as short linecasts from the bumper to catch cars that the straight ray misses.
    /// </summary>
    private const int bumperDirectionCount = 3;
    private const int bumperFanAngle = 100;
    [SerializeField, HideInInspector]
    private Vector3[] bumperDirections;

    /// <summary>
    /// Distance from this bumper to FollowCarInFront's origin. It is only updated while a car is
    /// ahead, so otherwise it keeps its last value.
    /// </summary>
    private float DistanceOtherCar = 0;

    /// <summary>
    /// x and y bound the random delay before the horn sounds at a blocking player; honkDuration
    /// bounds how long it sounds in the same way.
    /// </summary>
    [SerializeField]
    private Vector2 honkWaitTime = new Vector2(10f, 25f);
    [SerializeField]
    private Vector2 honkDuration = new Vector2(1f, 1.5f);

    private Vector3 positionLastFrame;

    public EventReference HornEventReference;
    /// <summary>
    /// Created lazily by Honk. It is released after each honk, when the player leaves audio range,
    /// or in ReleaseAudioInstances.
    /// </summary>
    private FMOD.Studio.EventInstance hornInstance;
    /// <summary>
    /// True from the start of a Honk coroutine until it finishes or is stopped, so at most one honk
    /// coroutine runs per car.
    /// </summary>
    private bool isHonking = false;
    private Coroutine honkCoroutine = null;
    public EventReference EngineEventReference;
    private FMOD.Studio.EventInstance engineInstance;
    /* Engine */
    public VehicleAudioControllerFMOD.EngineAudioSettings engine = new VehicleAudioControllerFMOD.EngineAudioSettings();
    /// <summary>
    /// Smoothed engine speed that DoEngineAudio lerps toward the gearbox target; m_engineRpmDamp is
    /// the lerp rate chosen at the last gear change.
    /// </summary>
    float m_engineRpm = 0.0f;
    float m_engineRpmDamp = 0.0f;
    [SerializeField, Tooltip("Value used for debugging.")]
    public float rpm = 0.0f;
    /// <summary>
    /// Floor for the RPM parameter while moving at MinVelocityMagnitudeMovement or faster; below
    /// that speed the parameter decays toward zero.
    /// </summary>
    public float MinDrivingRPM = 5;
    public float MinVelocityMagnitudeMovement = 0.05f;
    /// <summary>
    /// Last value sent as the RPM parameter; the decay toward zero starts from it.
    /// </summary>
    float previousRPM = 0;

    /// <summary>
    /// Gear picked by DoEngineAudio: -1 for reverse, 0 near standstill, 1 and up for forward.
    /// m_lastGear is copied from it in UpdateParameters, so gear changes are only seen when
    /// UpdateParameters follows each DoEngineAudio.
    /// </summary>
    int m_gear = 0;
    int m_lastGear = 0;
    public float PitchAngle = 0f;
    public float RollAngle = 0f;

    /// <summary>
    /// Set once an engine instance is created and cleared when it is released, so that
    /// InitEngineAudio creates a new one.
    /// </summary>
    public bool InitAudio;
    /// <summary>
    /// Limits the invalid-engine log in ManualUpdate to once per enable; OnDisable resets it.
    /// </summary>
    private bool didThrowEngineError;
    public bool UseAudioRangeCheck;

    private const string PLAYER_TAG = "Player";
    private const string STATIC_PLAYER_TAG = "StaticPlayer";
    private const string NPC_TAG = "InteractableCharacter";
    private const string AICAR_TAG = "AICar";

    /// <summary>
    /// Tells HandlePlayerAndNPCTriggers which set a collider came from. Only Static, or Normal
    /// while the player's vehicle is stopped, can start an overtake; None is passed for NPCs.
    /// </summary>
    private enum PlayerType
    {
        None = 0,
        Normal = 1,
        Static = 2,
    }

    AIDriverSelector driverSelector;
    /// <summary>
    /// Found once among the children and cached. Unity's overloaded null check makes it search
    /// again if the cached component was destroyed.
    /// </summary>
    private AIDriverSelector DriverSelector
    {
        get
        {
            if (driverSelector == null)
            {
                driverSelector = GetComponentInChildren<AIDriverSelector>();
            }
            return driverSelector;
        }
    }
    /// <summary>
    /// Measures velocity as the position change since the last call divided by deltaTime, then
    /// eases the stored value toward it by deltaTime * 15. At 60 frames per second that closes
    /// about a quarter of the gap, so a jump from 0 to 30 units per second reads about 7.5 after
    /// one frame.
    /// </summary>
    private void UpdateKinematicVelocity()
    {
        Vector3 v;
        v.x = kinematicVelocity.x;
        v.y = kinematicVelocity.y;
        v.z = kinematicVelocity.z;

        var dt = Time.deltaTime;
        // Floored at 0.0001 so a zero-length frame cannot divide by zero.
        if (dt < 0.0001f)
        {
            dt = 0.0001f;
        }
        v = Vector3.Lerp(v, (transform.position - positionLastFrame) / dt, Time.deltaTime * 15f);
        kinematicVelocity.x = v.x;
        kinematicVelocity.y = v.y;
        kinematicVelocity.z = v.z;
        
        // Stored after the measurement, so the next call measures movement over exactly one frame.
        positionLastFrame = transform.position;
    }

    /// <summary>
    /// Places the engine event at the visual model, or at the car root when there is no model; it
    /// does nothing while the handle is invalid.
    /// </summary>
    private void UpdateEngine3DAttributes()
    {
        if (!engineInstance.isValid())
        {
            return;
        }

        if (model != null)
        {
            engineInstance.set3DAttributes(RuntimeUtils.To3DAttributes(model.transform.position));
        }
        else
        {
            engineInstance.set3DAttributes(RuntimeUtils.To3DAttributes(transform.position));
        }
    }

    /// <summary>
    /// True while the car ahead is at least half the current forward ray length away, for example
    /// 22.5 or more when the ray is 45.
    /// </summary>
    private bool CarHalfwayDistanceToOther
    {
        get
        {
            return DistanceOtherCar >= DistanceRaycastOtherObjects / 2;
        }
    }

    /// <summary>
    /// Runs in the editor. It fills empty references, builds the bumper directions once and
    /// measures wheel spans from the underside points' world positions, so the spans reflect the
    /// object's scale at that moment.
    /// </summary>
    private void OnValidate()
    {
        if (!appearance)
        {
            appearance = GetComponent<CarAppearance>();
        }

        if (!model)
        {
            model = GetComponentInChildren<AIVehicleModel>();
        }

        if(bumperDirections == null || bumperDirections.Length == 0)
        {
            CreateBumperDirections();
        }

        // Front-left to back-left gives the wheelbase used for pitch, and front-left to
        // front-right gives the track used for roll. RaycastToRoad is skipped while either span is
        // zero.
        if (FrontLeftUnderSide != null && BackLeftUnderSide != null)
        {
            this.FrontToBackDistance = Vector3.Distance(this.FrontLeftUnderSide.position, this.BackLeftUnderSide.position);
        }

        if (FrontLeftUnderSide != null && FrontRightUnderSide != null)
        {
            this.LeftToRightDistance = Vector3.Distance(this.FrontLeftUnderSide.position, this.FrontRightUnderSide.position);
        }
    }
    
    /// <summary>
    /// OnEnable has already run InitAudioInstances, so for every car except the autopilot car this
    /// call usually just reattaches and stops the existing engine instance rather than creating
    /// one.
    /// </summary>
    protected virtual void Start()
    {
        if (PlayerManager.Instance != null)
        {
            Player = PlayerManager.Instance.PlayerController;
        }

        if (PlayerDetector != null)
        {
            // Made a trigger so that it raises OnTriggerEnter and OnTriggerExit, which fill the
            // collider sets.
            PlayerDetector.isTrigger = true;
        }

        if (this != AutoPilotManager.Instance.AutoPilotScript)
        {
            InitAudioInstances();
        }
    }

    /// <summary>
    /// Creates a new engine instance when none is marked as created or the current handle is
    /// invalid, clearing a dead handle first; otherwise the instance is left as it is.
    /// </summary>
    private void InitEngineAudio()
    {
        if(!InitAudio || !engineInstance.isValid())
        {
            if (!engineInstance.isValid())
            {
                engineInstance.clearHandle();
            }
            engineInstance = RuntimeManager.CreateInstance(EngineEventReference);
            InitAudio = true;
        }        
    }

    /// <summary>
    /// Attaches the engine to the model (or the root) along with its Rigidbody so that FMOD follows
    /// its position and velocity. It then stops the engine at once; HandleEngineAudioInput starts
    /// it during the workday.
    /// </summary>
    private void InitAudioInstances()
    {        
        InitEngineAudio();        
        
        if (model != null)
        {
            RuntimeManager.AttachInstanceToGameObject(engineInstance, model.transform, model.GetComponent<Rigidbody>());
        }
        else
        {
            RuntimeManager.AttachInstanceToGameObject(engineInstance, transform, transform.GetComponent<Rigidbody>());
        }

        UpdateEngine3DAttributes();

        var webRetval = engineInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        if (webRetval != RESULT.OK)
        {
            Debug.LogError("Failed to stop FMOD Event Instance (" + EngineEventReference + "), result: " + webRetval, gameObject);
        }
    }

    /// <summary>
    /// The horn starts playing but silent, with carhorn at 0; Honk raises the parameter to make it
    /// sound.
    /// </summary>
    private void CreateHornInstance()
    {
        hornInstance = RuntimeManager.CreateInstance(HornEventReference);
        RuntimeManager.AttachInstanceToGameObject(hornInstance, transform, model.GetComponent<Rigidbody>());
        hornInstance.setParameterByName("carhorn", 0f);
        hornInstance.start();

    }

    PlayerRangeChecker _distanceChecker;
    public PlayerRangeChecker DistanceChecker
    {
        get
        {
            if (_distanceChecker == null)
            {
                _distanceChecker = GetComponent<PlayerRangeChecker>();
            }
            return _distanceChecker;
        }
    }
    /// <summary>
    /// CheckForAccelerationInput sets FollowSpeed and may rewrite the path before base.ManualUpdate
    /// runs. CheckForOvertakingCars runs afterwards and may lower MaxSpeed. Road fitting, audio and
    /// volume follow.
    /// </summary>
    public override void ManualUpdate()
    {
        UpdateEngine3DAttributes();

        // A car with no path is released and disabled here, before any later step reads
        // CurrentNode.
        if (DisableOnSpawn == null && (StartNode == null || CurrentNode == null))
        {
            ReleaseAudioInstances();
            DisableObject();
            return;
        }

        CheckForAccelerationInput();

        base.ManualUpdate(); //Also calls SetNextNode();

        CheckForOvertakingCars();

        // && binds tighter than ||, so the rays run when the model is visible and the player is
        // within roadRaycastUpdateRange, or always for PlayerAutoPilot. Both wheel spans must also
        // be nonzero.
        if (model != null && model.ModelVisible && DistanceChecker != null && DistanceChecker.InRange(roadRaycastUpdateRange) || this is PlayerAutoPilot)
        {
            if (FrontToBackDistance != 0 && LeftToRightDistance != 0)
            {
                RaycastToRoad();
            }
        }
        
        SetLightState();

        UpdateKinematicVelocity();
        UpdateEngine3DAttributes();

        // track distance needed for cars with variable render distance
        if (UseAudioRangeCheck)
        {
            // Out of range, a playing engine fades out but keeps its instance. The horn is stopped
            // and released, and the next Honk creates a new one.
            if (DistanceChecker != null && DistanceChecker.InRange(audioUpdateRange))
            {
                HandleEngineAudioInput();
                DoEngineAudio();
                UpdateParameters();
            }
            else
            {
                if (engineInstance.isValid())
                {
                    FMOD.Studio.PLAYBACK_STATE musicState;
                    engineInstance.getPlaybackState(out musicState);
                    if (musicState == FMOD.Studio.PLAYBACK_STATE.PLAYING || musicState == FMOD.Studio.PLAYBACK_STATE.STARTING || musicState == FMOD.Studio.PLAYBACK_STATE.SUSTAINING)
                    {
                        var webRetval = engineInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                        if (webRetval != RESULT.OK)
                        {
                            Debug.LogError($"CarScript EngineInstance failed stop with result: {webRetval}", gameObject);
                        }
                    }
                }

                if (hornInstance.isValid())
                {
                    var webRetval = hornInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                    if (webRetval != RESULT.OK)
                    {
                        Debug.LogError($"ManualUpdate- CarScript hornInstance failed stop with result: {webRetval}", gameObject);
                    }
                    webRetval = hornInstance.release();
                    if (webRetval != RESULT.OK)
                    {
                        Debug.LogError($"ManualUpdate - CarScript hornInstance failed release with result: {webRetval}", gameObject);
                    }
                }
            }
        }
        else
        {
            HandleEngineAudioInput();
            DoEngineAudio();
            UpdateParameters();
        }

        // Volume follows the flow state: full during the workday once audio is set up, and muted
        // otherwise. Recovery is skipped for the car that GameManager holds as its
        // VehicleController.
        if (Singleton<GameManager>.HasInstance && GameManager.Instance.FlowHandler != null && gameObject.activeInHierarchy)
        {
            if (GameManager.Instance.FlowHandler.CurrentState == FlowHandler.State.Workday && InitAudio)
            {
                if (engineInstance.isValid())
                {
                    engineInstance.setVolume(1f);
                }
                else if (GameManager.Instance.VehicleController == null || GameManager.Instance.VehicleController.gameObject != gameObject)
                {
                    // Logs once, then tries to create a fresh engine instance. didThrowEngineError
                    // keeps this from repeating every frame until the next disable.
                    if (!engineInstance.isValid() && !didThrowEngineError)
                    {
                        Debug.LogError("Unable to set volume for object: " + gameObject.name + ". EngineInstance not valid", gameObject);
                        didThrowEngineError = true;
                        engineInstance.clearHandle();
                        InitEngineAudio();
                    }
                }

                if (hornInstance.isValid())
                {
                    hornInstance.setVolume(1f);
                }
            }
            else
            {
                if (engineInstance.isValid())
                {
                    engineInstance.setVolume(0f);
                }

                if (hornInstance.isValid())
                {
                    hornInstance.setVolume(0f);
                }
            }
        }

        oldIsAccelerating = isAccelerating;
        oldBrakeState = BrakeState;

        if (IsOvertaking)
        {
            // Each frame of an overtake doubles the speed up to RoadMaxSpeed. With RoadMaxSpeed
            // 20, a speed of 6 becomes 12, and on the next frame min(12, 10) * 2 gives 20.
            FollowSpeed = Mathf.Min(FollowSpeed, RoadMaxSpeed / 2) * 2f; // doubles speed a lot quicker when overtaking instead of when "seeing" the overtake.
        }
    }

    /// <summary>
    /// Each set is copied with ToArray first because the handlers can call OnTriggerExit, which
    /// removes entries from the set being walked. AI cars are handled before players and NPCs.
    /// </summary>
    public void ManualFixedUpdate()
    {
        foreach (var col in inAICarTrigger.ToArray())
        {
            HandleAICarTriggers(col);
        }

        foreach (var col in inPlayerTrigger.ToArray())
        {
            HandlePlayerAndNPCTriggers(col, PlayerType.Normal);
        }

        foreach (var col in inStaticPlayerTrigger.ToArray())
        {
            HandlePlayerAndNPCTriggers(col, PlayerType.Static);
        }

        foreach (var col in inNPCTrigger.ToArray())
        {
            HandlePlayerAndNPCTriggers(col, PlayerType.None);
        }
    }

    /// <summary>
    /// While overtaking, the overtake flag moves from the node being left to the new current node
    /// and the count runs down. The advance that brings the count to zero ends the overtake without
    /// setting the flag; with a count of 3, two advances set the flag and the third clears the
    /// overtake.
    /// </summary>
    protected override void SetNextNode()
    {

        if (IsOvertaking)
        {
            CurrentNode.IsBeingUsedForOvertake = false;
        }

        base.SetNextNode();

        if (IsOvertaking)
        {
            OvertakeNodeCount--;
            if (OvertakeNodeCount <= 0)
            {
                IsOvertaking = false;
            }
            else
            {
                CurrentNode.IsBeingUsedForOvertake = true;
            }
        }
    }

    /// <summary>
    /// The light is on exactly when the car is not parked.
    /// </summary>
    private void SetLightState()
    {
        if (appearance != null && appearance.light)
        {
            appearance.light.enabled = !isParked;
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        
        // This is a global physics setting. Transform changes no longer reach colliders until the
        // next simulation step or Physics.SyncTransforms, so later raycasts in the same frame see
        // colliders where they were last synced.
        Physics.autoSyncTransforms = false;

        UseAudioRangeCheck = true;

        if(Singleton<AICarManager>.HasInstance && !GameManager.applicationIsQuitting)
        {
            AICarManager.Instance.AICars.Add(this);
        }

        InitAudioInstances();
    }

    /// <summary>
    /// Mirrors OnEnable: it releases audio, resets the once-only error flag and unregisters from
    /// AICarManager.
    /// </summary>
    public override void OnDisable()
    {
        base.OnDisable();


        ReleaseAudioInstances();
        if (didThrowEngineError)
        {
            didThrowEngineError = false;
        }

        if (Singleton<AICarManager>.HasInstance && !GameManager.applicationIsQuitting)
        {
            AICarManager.Instance.AICars.Remove(this);
        }
    }

    private void OnDestroy()
    {
        ReleaseAudioInstances();
    }

    /// <summary>
    /// Stops both events with a fade-out and releases them, logging any FMOD error, then clears
    /// handles that are no longer valid. InitAudio is cleared first so that the next
    /// InitEngineAudio creates a new engine instance.
    /// </summary>
    public void ReleaseAudioInstances()
    {
        InitAudio = false;
        if (engineInstance.isValid())
        {
            var webRetval = engineInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            if (webRetval != RESULT.OK)
            {
                Debug.LogError($"ReleaseAudioInstances - CarScript EngineInstance failed stop with result: {webRetval}", gameObject);
            }
            webRetval = engineInstance.release();
            if (webRetval != RESULT.OK)
            {
                Debug.LogError($"ReleaseAudioInstances - CarScript EngineInstance failed release with result: {webRetval}", gameObject);
            }
            engineInstance.release();
        }
        if (!engineInstance.isValid())
        {
            engineInstance.clearHandle();
        }

        if (hornInstance.isValid())
        {
            var webRetval = hornInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            if (webRetval != RESULT.OK)
            {
                Debug.LogError($"ReleaseAudioInstances - CarScript hornInstance failed stop with result: {webRetval}", gameObject);
            }
            webRetval = hornInstance.release();
            if (webRetval != RESULT.OK)
            {
                Debug.LogError($"ReleaseAudioInstances - CarScript hornInstance failed release with result: {webRetval}", gameObject);
            }
            hornInstance.release();
        }
        if (!hornInstance.isValid())
        {
            hornInstance.clearHandle();
        }
    }

    /// <summary>
    /// Decides this frame's speed change in priority order: player ahead, car ahead, junction,
    /// easing toward MaxSpeed, and finally one brake step for any braking state except
    /// BRAKING_TO_SPEED. BrakeState is not cleared on entry, so a state set by HandleAICarTriggers
    /// on a physics step still counts.
    /// </summary>
    private void CheckForAccelerationInput()
    {
        isAccelerating = false;

        if (PlayerInFront)
        {
            if (AttemptingOvertake && CurrentNode != null)
            {
                // Stack is the number of upcoming path nodes to swap for the neighbouring lane;
                // CanOvertake on the current node can cancel the attempt before anything is
                // popped.
                int Stack = CurrentNode.NodesForOvertaking;

                AttemptingOvertake = CurrentNode.CanOvertake();

                if (AttemptingOvertake)
                {
                    // Nodes are popped from the top of the path and stored back to front, so
                    // StackNodes[0] is the farthest and StackNodes[Stack - 1] the nearest.
                    AINode[] StackNodes = new AINode[Stack];

                    //Pop Stack:
                    for (int i = 0; i < Stack; i++)
                    {
                        AINode node = Path.Path.Pop();

                        if (node.NeighborNode == null || node.NeighborNode.NextNode == null)
                        {
                            // Nodes already popped are pushed back in their original order, so a
                            // failed attempt leaves the path as it was.
                            Path.Path.Push(node);
                            for (int j = i - 1; j >= 0; j--)
                            {
                                Path.Path.Push(StackNodes[(Stack - 1) - j]);
                            }
                            AttemptingOvertake = false;
                            break;
                        }

                        StackNodes[(Stack - 1) - i] = node;
                    }

                    //Add nodes to stack:
                    if (AttemptingOvertake)
                    {
                        // Pushing from index 0 upward leaves the nearest replacement on top. With
                        // Stack 2 and a path A, B, C, the array is [B, A] and the path becomes A',
                        // B', C, where X' is X.NeighborNode.NextNode.
                        foreach (var item in StackNodes)
                        {
                            Path.Path.Push(item.NeighborNode.NextNode);
                        }

                        // IsOvertaking is still false here, so this advance does not count down;
                        // counting starts with the next advance.
                        SetNextNode();

                        OvertakeNodeCount = Stack + 1;
                        IsOvertaking = true;
                        AttemptingOvertake = false;

                        if (CurrentNode != null)
                        {
                            CurrentNode.IsBeingUsedForOvertake = true;
                        }
                    }
                }
            }

            // Starts at most one delayed honk. Honk clears isHonking when it finishes, so a player
            // who stays in front is honked at again after a new random delay.
            if (!isHonking)
            {
                isHonking = true;
                honkCoroutine = StartCoroutine(Honk(UnityEngine.Random.Range(honkWaitTime.x, honkWaitTime.y), UnityEngine.Random.Range(honkDuration.x, honkDuration.y)));
            }

            // BRAKING_FOR_PLAYER blocks every Accelerate call this frame; it turns into hard
            // braking when the player is within DistanceUntillHardBrake.
            BrakeState = AIVehicleBrakingState.BRAKING_FOR_PLAYER;

            if (Player != null && Vector3.Distance(Player.transform.position, transform.position) < DistanceUntillHardBrake)
            {
                BrakeState = AIVehicleBrakingState.HARD_BRAKING;
            }
        }
        else if (isHonking)
        {
            // With the player gone, a pending or sounding honk is cancelled and the horn is muted
            // and faded out, but the instance is kept for the next honk.
            if (honkCoroutine != null)
            {
                StopCoroutine(honkCoroutine);
                honkCoroutine = null;
            }
            if (hornInstance.isValid())
            {
                hornInstance.setParameterByName("carhorn", 0f);
                hornInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            }
            isHonking = false;
        }

        FollowCarInFront = CheckForObjectInFront();

        if (FollowCarInFront != null)
        {
            DistanceOtherCar = Vector3.Distance(FollowCarInFront.transform.position, m_bumperPositionWS);
            SpeedDifference = FollowCarInFront.FollowSpeed - FollowSpeed;
            DirectionDistances = Vector3.Distance(FollowCarInFront.transform.forward, transform.forward);

            // For unit forward vectors the distance is 2·sin(θ/2), so this test passes only when
            // the two headings are less than 60 degrees apart. Oncoming and crossing cars are not
            // followed.
            if (DirectionDistances < 1)
            {
                if (SpeedDifference >= SpeedDifferenceUntillAccellerate)
                {
                    Accelerate();
                }
                else if (SpeedDifference <= SpeedDifferenceUntillBrake)
                {
                    // The target is the lower of half MaxSpeed and the front car's speed. A
                    // stationary car ahead makes this one step a hard step. BRAKING_TO_SPEED then
                    // stops the final Brake call from stepping again unless the distance test
                    // below raises hard braking.
                    if (FollowCarInFront.FollowSpeed == 0)
                    {
                        BrakeState = AIVehicleBrakingState.HARD_BRAKING; //Add hard brakes if car in front is stationary.
                    }

                    Brake(Mathf.Min(MaxSpeed / 2, FollowCarInFront.FollowSpeed));
                    BrakeState = AIVehicleBrakingState.BRAKING_TO_SPEED; //Stop checking other if I was brake to anoter value
                }

                // Independent of the speed tests above; for example, MaxSpeed 30 gives a
                // hard-brake distance of 15 units.
                if (DistanceOtherCar <= DistanceUntillHardBrake * (MaxSpeed / 10) || FollowCarInFront.FollowSpeed == 0)
                {//Braking Distance = speed / 10 
                    BrakeState = AIVehicleBrakingState.HARD_BRAKING;
                }
            }
        }

        // Junction rules apply only while nothing else has asked for braking.
        if (CurrentNode is JunctionNode && BrakeState == AIVehicleBrakingState.NONE)
        {
            DistanceToJunctionNode = Vector3.Distance(CurrentNode.transform.position, transform.position);
            if (DistanceToJunctionNode < DistanceToCheckJunction)
            {
                JunctionNode CurrentJunctionNode = CurrentNode as JunctionNode;

                // A conflict means normal braking. Outside 4 units, however, a car at or below
                // half MaxSpeed drops the brake and accelerates, returning early. With MaxSpeed 20
                // and the car 10 units out, a speed of 8 keeps creeping while 12 brakes.
                if (CheckJunctionForCars(CurrentJunctionNode))
                {
                    BrakeState = AIVehicleBrakingState.NORMAL_BRAKING;
                }

                //Slow down and move for more cars:
                //When a car does stop and enters the junction node, this code will move the car again
                if (DistanceToJunctionNode > DistanceStopJunction && FollowSpeed <= MaxSpeed / 2)
                {
                    BrakeState = AIVehicleBrakingState.NONE;
                    Accelerate();
                    return;
                }
            }
        }

        // Without a braking state, speed eases toward MaxSpeed from either side; nothing changes
        // within 0.1 of it.
        if (Mathf.Abs(FollowSpeed - MaxSpeed) > 0.1f) //Float comparison - use epsilon to check
        {
            if (BrakeState == AIVehicleBrakingState.NONE)
            {
                if (FollowSpeed < MaxSpeed)
                {
                    Accelerate();
                }
                else
                {
                    Brake(MaxSpeed);
                }
            }
        }

        // One brake step for player, hard or normal braking; the step is larger only for
        // HARD_BRAKING.
        if (BrakeState != AIVehicleBrakingState.NONE && BrakeState != AIVehicleBrakingState.BRAKING_TO_SPEED)
        {
            Brake();
        }

        // Cleared for the next frame; the early junction return also leaves it at NONE.
        BrakeState = AIVehicleBrakingState.NONE;
    }

    /// <summary>
    /// When not overtaking itself, the car checks the current node and the next NodesForOvertaking
    /// + 1 nodes (four nodes when NodesForOvertaking is 2). If any of them is flagged for an
    /// overtake, MaxSpeed drops to half the road speed times FollowSpeedMultiplier. MaxSpeed is not
    /// raised back here.
    /// </summary>
    private void CheckForOvertakingCars()
    {
        if (!IsOvertaking && CurrentNode != null)
        {
            AINode CheckThisNode = CurrentNode;

            for (int i = 0; i < CurrentNode.NodesForOvertaking + 2; i++)
            {
                if (CheckThisNode == null)
                {
                    break;
                }

                if (CheckThisNode.IsBeingUsedForOvertake)
                {
                    MaxSpeed = RoadMaxSpeed / 2 * FollowSpeedMultiplier;
                    return;
                }

                CheckThisNode = CheckThisNode.NextNode;
            }
        }
    }

    /// <summary>
    /// Waits waitTime, makes sure a horn instance exists, and sounds it by setting carhorn to 1 for
    /// honkTime. It then sets carhorn to 0, waits a frame, stops and releases the instance, and
    /// waits one more frame before allowing the next honk. CheckForAccelerationInput may stop it at
    /// any wait.
    /// </summary>
    IEnumerator Honk(float waitTime, float honkTime)
    {
        yield return new WaitForSeconds(waitTime);

        if (!hornInstance.isValid())
        {
            hornInstance.clearHandle();
            CreateHornInstance();
        }

        hornInstance.start();
        hornInstance.setParameterByName("carhorn", 1f);

        yield return new WaitForSeconds(honkTime);

        hornInstance.setParameterByName("carhorn", 0f);
        yield return null;
        if (hornInstance.isValid())
        {
            var webRetval = hornInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            if (webRetval != RESULT.OK)
            {
                Debug.LogError($"Honk - CarScript hornInstance failed stop with result: {webRetval}", gameObject);
            }
            webRetval = hornInstance.release();
            if (webRetval != RESULT.OK)
            {
                Debug.LogError($"Honk - CarScript hornInstance failed release with result: {webRetval}", gameObject);
            }
        }
        else
        {
            hornInstance.clearHandle();
        }
        yield return null;

        isHonking = false;
    }

    /// <summary>
    /// Takes one step down, 1 or 0.5 times CurrentSpeedIncrease depending on HARD_BRAKING, clamped
    /// at zero; at a factor of 1, a hard step from 0.6 lands on 0.
    /// </summary>
    private void Brake()
    {
        if (BrakeState == AIVehicleBrakingState.HARD_BRAKING)
        {
            FollowSpeed -= BrakeHardSpeed * AutoPilotManager.CurrentSpeedIncrease;
        }
        else
        {
            FollowSpeed -= BrakeSpeed * AutoPilotManager.CurrentSpeedIncrease;
        }

        if (FollowSpeed < 0)
        {
            FollowSpeed = 0;
        }
    }

    /// <summary>
    /// Steps only while above the target, and a single step can go below it: 5.2 with a 0.5 step
    /// toward 5 ends at 4.7.
    /// </summary>
    private void Brake(float ToSpeed)
    {
        if (FollowSpeed > ToSpeed)
        {
            Brake();
        }
    }

    /// <summary>
    /// Adds 0.1 times CurrentSpeedIncrease while below MaxSpeed and not braking for the player. One
    /// step can overshoot MaxSpeed slightly; the ease toward MaxSpeed then brakes back.
    /// </summary>
    private void Accelerate()
    {
        if (BrakeState != AIVehicleBrakingState.BRAKING_FOR_PLAYER &&
            FollowSpeed < MaxSpeed)
        {
            isAccelerating = true;
            FollowSpeed += AccelerationSpeed * AutoPilotManager.CurrentSpeedIncrease;
        }
    }

    [SerializeField] private LayerMask carRaycheckMask;
    private Vector3 m_bumperPositionWS;
    private AIVehicleModel carInFrontVehicleModel;

    private RaycastHit CheckFrontRayCastInfo;
    /// <summary>
    /// The ray grows by FollowSpeedModifier units per unit of speed, and the detector box by
    /// MaxSpeedMultiplier units.
    /// </summary>
    private const int FollowSpeedModifier = 3;
    private const int MaxSpeedMultiplier = 2;

    /// <summary>
    /// Returns the first AI car ahead that is not parked, or null. It resizes the player detector
    /// for the current speed, casts one long ray along the car's forward axis, then checks the
    /// short bumper fan. A trailer hit resolves to the car that owns it, and this car's own model
    /// is skipped.
    /// </summary>
    private NodeFollowObject CheckForObjectInFront()
    {
        // At FollowSpeed 10 the ray is 10 * 3 + 15 = 45 units long.
        DistanceRaycastOtherObjects = (FollowSpeed * FollowSpeedModifier) + DefaultDistanceRayCast;

        if (PlayerDetector != null)
        {
            // The box length is speed * 2 + 7.5, which is 27.5 at speed 10, halved while
            // overtaking. Centring the box at half its length makes it reach forward from the
            // collider's origin.
            playerDetectorSize.z = (FollowSpeed * MaxSpeedMultiplier) + (DefaultDistanceRayCast / 2);

            if (IsOvertaking)
            {
                playerDetectorSize.z /= 2;
            }

            PlayerDetector.size = playerDetectorSize;

            playerDetectorCenter.z = PlayerDetector.size.z / 2;

            PlayerDetector.center = playerDetectorCenter;
        }

        m_bumperPositionWS = transform.position + (transform.rotation * bumperCenterPosition);

        // The ray starts half its length behind the bumper, covering from 22.5 units behind to
        // 22.5 ahead at speed 10. RaycastAll returns hits in no set order, hence the sort by
        // distance.
        RaycastHit[] forwardHits = Physics.RaycastAll(m_bumperPositionWS - transform.forward * DistanceRaycastOtherObjects / 2f, transform.forward, DistanceRaycastOtherObjects, carRaycheckMask);
        if (forwardHits.Length > 0)
        {
            Array.Sort(forwardHits, (a, b) => a.distance.CompareTo(b.distance));
            carInFrontVehicleModel = null;
            for (int i = 0; i < forwardHits.Length; i++)
            {
                if (forwardHits[i].collider != null)
                {
                    carInFrontVehicleModel = forwardHits[i].collider.GetComponent<AIVehicleModel>();
                    if (carInFrontVehicleModel == null)
                    {
                        var attachedTrailer = forwardHits[i].collider.GetComponent<AITrailerScript>();
                        if (attachedTrailer != null)
                        {
                            carInFrontVehicleModel = attachedTrailer.carScript.model;
                        }
                    }
                    // A parked car is skipped and the search moves on to the next hit, so a moving
                    // car beyond it can still be returned.
                    if (carInFrontVehicleModel != null && carInFrontVehicleModel != model)
                    {
                        if (!carInFrontVehicleModel.VehicleScript.isParked)
                        {
                            return carInFrontVehicleModel.VehicleScript;
                        }
                    }
                }
            }
        }

        // Each linecast is one unit long in the car's rotation, and only the nearest hit per
        // direction counts. For a trailer the car is found up the hierarchy rather than through
        // AITrailerScript.carScript.
        foreach (var bumperDirection in bumperDirections)
        {
            if (Physics.Linecast(m_bumperPositionWS, m_bumperPositionWS + transform.rotation * bumperDirection, out CheckFrontRayCastInfo, carRaycheckMask))
            {
                carInFrontVehicleModel = null;
                carInFrontVehicleModel = CheckFrontRayCastInfo.collider.GetComponent<AIVehicleModel>();
                if (carInFrontVehicleModel == null)
                {
                    var trailer = CheckFrontRayCastInfo.collider.GetComponent<AITrailerScript>();
                    if (trailer != null)
                    {
                        carInFrontVehicleModel = CheckFrontRayCastInfo.collider.GetComponentInParent<AIVehicleModel>();
                    }
                }

                if (carInFrontVehicleModel != null && carInFrontVehicleModel != model)
                {
                    if (!carInFrontVehicleModel.VehicleScript.isParked)
                    {
                        return carInFrontVehicleModel.VehicleScript;
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Finds this car's turn by locating the next path node in RoadConnections, whose index matches
    /// DirectionJuntionNodes. It then checks every connection, both a car waiting at its
    /// neighbouring junction and cars bound to it as an exit, and returns true on the first
    /// conflict. A next node that is not among the connections means no braking.
    /// </summary>
    private bool CheckJunctionForCars(JunctionNode CurrentJunctionNode)
    {
        bool Brakes = false;

        int CarCounter = 0;
        AINode CheckIfThisNodeIsNext = Path.Path.Peek();

        int IndexNodeInJunctionRoadConnections = CurrentJunctionNode.RoadConnections.IndexOf(CheckIfThisNodeIsNext);
        if (IndexNodeInJunctionRoadConnections == -1)
        {
            return false;
        }
        JunctionDirection GOJunctionDirection = CurrentJunctionNode.DirectionJuntionNodes[IndexNodeInJunctionRoadConnections];


        foreach (AINode EndNode in CurrentJunctionNode.RoadConnections)
        {
            var EndNodeJunction = CurrentJunctionNode.DirectionJuntionNodes[CarCounter];
            //Junction Node:
            if (EndNode.JunctionNodeNeighbor != null)
            {
                JunctionNode EndJunctionNode = EndNode.JunctionNodeNeighbor;

                // Only the first queued direction counts, and cars waiting on the U-turn
                // connection are ignored. The junction's right-of-way flag is passed on for these
                // waiting cars only.
                if (EndJunctionNode.CurrentJunctionDirection.Count != 0 && EndNodeJunction != JunctionDirection.U_TURN)
                {
                    Brakes = CheckForEachScenario(EndNodeJunction, EndJunctionNode.CurrentJunctionDirection[0], GOJunctionDirection, Brakes, false, CurrentJunctionNode.JunctionRightOfWay);
                }

                if (Brakes)
                {
                    return Brakes;
                }
            }

            //Exit Node:
            if (EndNode.CurrentJunctionDirection.Count != 0)
            {
                JunctionDirection EndNodeCurrentJunctionDirection = EndNode.CurrentJunctionDirection[0];

                // An exit node counts while cars are bound to it and its first queued direction is
                // not NONE; such cars are treated as already on the junction.
                if (EndNode.AmountOfCarsBoundToThisNode != 0 && EndNodeCurrentJunctionDirection != JunctionDirection.NONE)
                {
                    Brakes = CheckForEachScenario(EndNodeJunction, EndNodeCurrentJunctionDirection, GOJunctionDirection, Brakes, true, false);
                }

                if (Brakes)
                {
                    return Brakes;
                }
            }

            CarCounter++;
            
        }
        return Brakes;
    }

    /// <summary>
    /// Decides from three directions: where the other connection lies relative to this car, where
    /// the car there is heading, and where this car is heading. CarOnJunction selects rules for
    /// crossing cars or for waiting cars. CarRightOfWay skips the waiting rules for RIGHT and LEFT,
    /// but not for STRAIGHT_ON. Brakes arrives false and is returned unchanged when no rule
    /// matches.
    /// </summary>
    private bool CheckForEachScenario(JunctionDirection EndNodeDirectionFromThisJuntionNode, JunctionDirection DirectionOnThatNode, JunctionDirection ThisCarDirection, bool Brakes, bool CarOnJunction, bool CarRightOfWay = false)
    {
        switch (EndNodeDirectionFromThisJuntionNode)
        {
            case JunctionDirection.U_TURN:
                {
                    if (CarOnJunction)
                    {
                        if (DirectionOnThatNode == JunctionDirection.LEFT)
                        {
                            Brakes = (ThisCarDirection == JunctionDirection.STRAIGHT_ON || ThisCarDirection == JunctionDirection.LEFT) ? true : false;
                        }
                        else if (DirectionOnThatNode == JunctionDirection.STRAIGHT_ON)
                        {
                            Brakes = (ThisCarDirection == JunctionDirection.LEFT) ? true : false;
                        }
                    }
                }
                break;
            case JunctionDirection.STRAIGHT_ON:
                {

                    if (CarOnJunction)
                    {
                        if (DirectionOnThatNode == JunctionDirection.RIGHT || DirectionOnThatNode == JunctionDirection.LEFT)
                        {
                            Brakes = (ThisCarDirection == JunctionDirection.STRAIGHT_ON || ThisCarDirection == JunctionDirection.LEFT) ? true : false;
                        }
                    }
                    else
                    {
                        //Move for the right car.
                        if (ThisCarDirection == JunctionDirection.LEFT)
                        {
                            // A left turn yields to a waiting car on the straight-on connection,
                            // unless that car is also turning left.
                            Brakes = true;
                            if (DirectionOnThatNode == JunctionDirection.LEFT)
                            {
                                Brakes = false;
                            }
                        }
                    }
                }
                break;
            case JunctionDirection.RIGHT:
                {

                    if (CarOnJunction)
                    {
                        if (DirectionOnThatNode == JunctionDirection.LEFT || DirectionOnThatNode == JunctionDirection.STRAIGHT_ON)
                        {
                            Brakes = true;
                        }
                    }
                    else if (!CarRightOfWay)
                    {
                        // For example, a waiting car on the right-hand connection that also turns
                        // right stops this car only when this car goes straight on.
                        if (DirectionOnThatNode == JunctionDirection.RIGHT)
                        {
                            Brakes = (ThisCarDirection == JunctionDirection.STRAIGHT_ON) ? true : false;
                        }
                        else if (DirectionOnThatNode == JunctionDirection.LEFT || DirectionOnThatNode == JunctionDirection.STRAIGHT_ON)
                        {
                            Brakes = (ThisCarDirection == JunctionDirection.STRAIGHT_ON || ThisCarDirection == JunctionDirection.LEFT) ? true : false;
                        }
                    }
                }
                break;
            case JunctionDirection.LEFT:
                {

                    if (CarOnJunction)
                    {
                        if (DirectionOnThatNode == JunctionDirection.RIGHT)
                        {
                            Brakes = (ThisCarDirection == JunctionDirection.LEFT) ? true : false;
                        }
                        else if (DirectionOnThatNode == JunctionDirection.STRAIGHT_ON)
                        {
                            Brakes = (ThisCarDirection == JunctionDirection.LEFT || ThisCarDirection == JunctionDirection.STRAIGHT_ON) ? true : false;
                        }
                    }
                    else if (!CarRightOfWay)
                    {
                        if (DirectionOnThatNode == JunctionDirection.LEFT)
                        {
                            Brakes = (ThisCarDirection == JunctionDirection.STRAIGHT_ON || ThisCarDirection == JunctionDirection.LEFT) ? true : false;
                        }
                        else if (DirectionOnThatNode == JunctionDirection.STRAIGHT_ON)
                        {
                            Brakes = true;
                        }

                    }
                }
                break;
        }

        // A U-turn by this car brakes whenever a check is made, regardless of the other car.
        if (ThisCarDirection == JunctionDirection.U_TURN)
        {
            Brakes = true;
        }

        return Brakes;
    }

    /// <summary>
    /// Colliders currently inside this car's triggers, one set per tag. A collider that enters
    /// twice is still handled once per step.
    /// </summary>
    private HashSet<Collider> inAICarTrigger = new HashSet<Collider>();
    private HashSet<Collider> inPlayerTrigger = new HashSet<Collider>();
    private HashSet<Collider> inStaticPlayerTrigger = new HashSet<Collider>();
    private HashSet<Collider> inNPCTrigger = new HashSet<Collider>();

    /// <summary>
    /// Width and height stay 2.5 and 1.5; only z is rewritten each frame.
    /// </summary>
    private Vector3 playerDetectorSize = new Vector3(2.5f, 1.5f, 0f);
    private Vector3 playerDetectorCenter = new Vector3(0, 0, 0);

    /// <summary>
    /// A car that is overtaking forces a hard brake step, and that state lasts into the next
    /// CheckForAccelerationInput. Otherwise, a car heading within 90 degrees of this one and closer
    /// to the bumper than the ray length causes one step, sized by the current BrakeState.
    /// </summary>
    private void HandleAICarTriggers(Collider other)
    {
        if (ObjectInCar(other.gameObject))
        {
            return;
        }

        // The CarScript is looked up on the collider's parent, so AI car colliders are expected
        // one level below their script.
        if (other.transform.parent.TryGetComponent(out CarScript script))
        {
            if (script.IsOvertaking)
            {
                BrakeState = AIVehicleBrakingState.HARD_BRAKING;                
                Brake();
                return;
            }
        }

        if (Vector3.Dot(other.transform.forward, transform.forward) > 0f && Vector3.Distance(other.transform.position, m_bumperPositionWS) < DistanceRaycastOtherObjects)
        {
            Brake();
        }        
    }

    /// <summary>
    /// Only active colliders tagged as player or static player set PlayerInFront; NPCs never do. A
    /// collider found inactive is passed to OnTriggerExit so that it leaves its set.
    /// </summary>
    private void HandlePlayerAndNPCTriggers(Collider other, PlayerType player)
    {
        if (ObjectInCar(other.gameObject))
        {
            return;
        }

        if (other.gameObject.activeInHierarchy)
        {
            if (other.CompareTag(PLAYER_TAG) || other.CompareTag(STATIC_PLAYER_TAG))
            {
                PlayerInFront = true;
            }
        }
        else
        {
            OnTriggerExit(other);
        }

        // An overtake is attempted only for a static player, or for a player in a vehicle whose
        // speed is within 0.005 of zero. The collider's closest point to a spot one unit to the
        // car's left must also lie between 8 and 15 units from the car's origin.
        if (CanOvertake && !IsOvertaking)
        {
            if (player == PlayerType.Static || (player == PlayerType.Normal && PlayerManager.Instance.IsInVehicle && Mathf.Abs(PlayerManager.Instance.Vehicle.Speed) <= 0.005f))
            {
                Vector3 ClosestPointToLeft = other.ClosestPoint(transform.position + (transform.rotation * Vector3.left));
                float DistanceToClosestPoint = Vector3.Distance(transform.position, ClosestPointToLeft);

                if (DistanceToClosestPoint < DefaultDistanceRayCast && DistanceToClosestPoint > MinDistanceOvertake)
                {
                    AttemptingOvertake = true;
                }
            }
        }
    }

    /// <summary>
    /// Sorts entering colliders into sets by tag, first matching tag first; other tags are ignored.
    /// ManualFixedUpdate acts on the sets.
    /// </summary>
    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag(AICAR_TAG))
        {
            inAICarTrigger.Add(other);
        }
        else if (other.CompareTag(NPC_TAG))
        {
            inNPCTrigger.Add(other);
        }
        else if (other.CompareTag(PLAYER_TAG))
        {
            inPlayerTrigger.Add(other);
        }
        else if(other.CompareTag(STATIC_PLAYER_TAG))
        {
            inStaticPlayerTrigger.Add(other);
        }
    }

    /// <summary>
    /// An NPC leaving clears PlayerInFront even while a player is still inside, but the next
    /// ManualFixedUpdate sets it again from the player set.
    /// </summary>
    void OnTriggerExit(Collider other)
    {
        bool carIsPlayer = other.CompareTag(PLAYER_TAG);
        bool carIsStaticPlayer = other.CompareTag(STATIC_PLAYER_TAG);
        bool carIsNPC = other.CompareTag(NPC_TAG);

        // Observation Section
        if (other.CompareTag(AICAR_TAG))
        {
            inAICarTrigger.Remove(other);
        }
        else if (carIsNPC)
        {
            inNPCTrigger.Remove(other);
        }
        else if (carIsPlayer)
        {
            inPlayerTrigger.Remove(other);
        }
        else if (carIsStaticPlayer)
        {
            inStaticPlayerTrigger.Remove(other);
        }

        if (carIsPlayer || carIsStaticPlayer || carIsNPC)
        {
            if (ObjectInCar(other.gameObject))
            {
                return;
            }

            PlayerInFront = false;
            AttemptingOvertake = false;
        }
    }

    /// <summary>
    /// True for this car's own driver objects (not checked for PlayerAutoPilot) and for anything
    /// under this car's transform, so the car does not react to its own parts.
    /// </summary>
    private bool ObjectInCar(GameObject other)
    {
        if (!(this is PlayerAutoPilot))
        {
            foreach (var driver in DriverSelector.Drivers)
            {
                if (driver == other)
                {
                    return true;
                }
            }
        }

        //returns true if the object is a child of this car
        if (other.transform.IsChildOf(this.transform))
        {
            return true;
        }

        return false;
    }

    public bool UseNonAllocRaycast = false;

    /// <summary>
    /// Casts down from each wheel point, tilts the car to match the ground and then shifts it to
    /// ground height. All four rays use the pose from before the tilt.
    /// </summary>
    void RaycastToRoad()
    {
        // Hits every layer except the car's own.
        int ignoreLayerMask = ~(1 << gameObject.layer);

        RaycastHit frontLeft_hit, frontRight_hit, backLeft_hit, backRight_hit;

        // Rays start 0.5 units above each point so that a point slightly below the surface still
        // hits it; the same 0.5 is subtracted from the averaged distance later.
        float extendTransformUp = 0.5f;
        Vector3 up = transform.up;

        Physics.Raycast(FrontLeftUnderSide.position + (up * extendTransformUp), -up, out frontLeft_hit, 20f, ignoreLayerMask);
        Physics.Raycast(FrontRightUnderSide.position + (up * extendTransformUp), -up, out frontRight_hit, 20f, ignoreLayerMask);
        Physics.Raycast(BackLeftUnderSide.position + (up * extendTransformUp), -up, out backLeft_hit, 20f, ignoreLayerMask);
        Physics.Raycast(BackRightUnderSide.position + (up * extendTransformUp), -up, out backRight_hit, 20f, ignoreLayerMask);


        if (!previousIsParked)
        {
            // Pitch is the mean of the left and right slopes, and roll the mean of the front and
            // back slopes; yaw is kept. The tilt is skipped while previousIsParked is set.
            Vector3 Rotation = (CalculateRotation(transform.rotation.eulerAngles, frontLeft_hit, backLeft_hit, true) + CalculateRotation(transform.rotation.eulerAngles, frontRight_hit, backRight_hit, true)) / 2;
            Rotation = (CalculateRotation(Rotation, frontLeft_hit, frontRight_hit, false) + CalculateRotation(Rotation, backLeft_hit, backRight_hit, false)) / 2;
            transform.rotation = Quaternion.Euler(Rotation);
        }

        // Calculate height positions
        float groundOffset = (frontLeft_hit.distance + frontRight_hit.distance + backLeft_hit.distance + backRight_hit.distance) / 4;
        // Hit distances averaging 0.6 move the car down by 0.1, and an average under 0.5 moves it
        // up. A missed ray adds 0 and pulls the average down; if all four miss, the car does not
        // move.
        if (groundOffset != 0)
        {
            this.groundOffset.y = groundOffset - extendTransformUp;
        }
        else
        {
            this.groundOffset.y = 0;
        }
        transform.position -= this.groundOffset;
    }

    /// <summary>
    /// Only y is ever written: the height correction from the latest RaycastToRoad.
    /// </summary>
    private Vector3 groundOffset = Vector3.zero;

    /// <summary>
    /// Converts the difference between two hit distances into atan(difference / span) in degrees
    /// and writes it to x for pitch or z for roll. Front 0.7, back 0.5 and wheelbase 4 give about
    /// 2.9 degrees, a positive X rotation that tips the nose down. A near-zero span is replaced by
    /// 1 in the stored field.
    /// </summary>
    protected Vector3 CalculateRotation(Vector3 Rotation, RaycastHit RayCastOne, RaycastHit RayCastTwo, bool Pitch)
    {
        Vector3 NewRotation;
        float yHeightDifference = RayCastOne.distance - RayCastTwo.distance;

        if (Pitch)
        {
            if (FrontToBackDistance < 0.0001f && FrontToBackDistance > -0.0001f)
            {
                FrontToBackDistance = 1;
            }
            PitchAngle = Mathf.Atan(yHeightDifference / FrontToBackDistance) * Mathf.Rad2Deg;
            NewRotation = new Vector3(PitchAngle, Rotation.y, Rotation.z);
        }
        else
        {
            if (LeftToRightDistance < 0.0001f && LeftToRightDistance > -0.0001f)
            {
                LeftToRightDistance = 1;
            }
            RollAngle = Mathf.Atan(yHeightDifference / LeftToRightDistance) * Mathf.Rad2Deg;
            NewRotation = new Vector3(Rotation.x, Rotation.y, RollAngle);
        }

        return NewRotation;
    }

    /// <summary>
    /// Adds what an AI car needs: a BoxCollider as PlayerDetector, an AIVehicleModel on the first
    /// child when VehicleModel is null, regenerated AI sensors, ObjectPoolRelease and
    /// CarAppearance. It refuses to run on PlayerAutoPilot and stops when there is no child.
    /// </summary>
    public void InitializeVehicle()
    {
        if (this is PlayerAutoPilot)
        {
            Debug.LogError("Operation now allowed! Mailtruck needs to be setup manually.");
            return;
        }


        PlayerDetector = transform.GetOrAddComponent<BoxCollider>();
        if (VehicleModel == null)
        {
            if (transform.childCount == 0)
            {
                Debug.LogError("Model has not been found");
                return;
            }
            transform.GetChild(0).GetOrAddComponent<AIVehicleModel>();
        }

        VehicleModel.DeleteOldSensors();
        VehicleModel.AutoGenerateAISensors();

        transform.GetOrAddComponent<ObjectPoolRelease>();

        appearance = transform.GetOrAddComponent<CarAppearance>();
        transform.GetOrAddComponent<BoxCollider>();
    }


    /// <summary>
    /// The translucent white colour is set after the bumper lines are drawn, so only the wheel
    /// squares use it.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (debugBumperDirections)
        {
            foreach (var bumperDirection in bumperDirections)
            {
                Gizmos.DrawLine(transform.position + transform.rotation * bumperCenterPosition, transform.position + transform.rotation * bumperCenterPosition + transform.rotation * bumperDirection);
            }
            Gizmos.DrawWireSphere(this.transform.TransformPoint(bumperCenterPosition), 0.1f);
        }

        Gizmos.color = new(1f, 1f, 1f, 0.2f);

        if (debugWheelRaycasts)
        {
            Gizmos.DrawCube(FrontLeftUnderSide.position, new(0.5f, 0f, 0.5f));
            Gizmos.DrawCube(FrontRightUnderSide.position, new(0.5f, 0f, 0.5f));
            Gizmos.DrawCube(BackLeftUnderSide.position, new(0.5f, 0f, 0.5f));
            Gizmos.DrawCube(BackRightUnderSide.position, new(0.5f, 0f, 0.5f));
        }
    }

    /// <summary>
    /// Spreads bumperDirectionCount unit vectors evenly across bumperFanAngle degrees around
    /// forward. With 3 and 100, integer division gives a start of -50 and a step of 50, producing
    /// (-0.77, 0, 0.64), (0, 0, 1) and (0.77, 0, 0.64). The guard keeps a count of one from
    /// dividing by zero.
    /// </summary>
    private void CreateBumperDirections()
    {
        bumperDirections = new Vector3[bumperDirectionCount];

        float angle = -bumperFanAngle / 2;

        float denominator = 0;

        for (int i = 0; i < bumperDirectionCount; ++i)
        {
            bumperDirections[i] = new(Mathf.Sin(Mathf.Deg2Rad * angle), 0f, Mathf.Cos(Mathf.Deg2Rad * angle));
            denominator = bumperDirectionCount - 1;

            if (denominator < .0001f && denominator > -0.0001f)
            {
                denominator = 1;
            }
            angle += bumperFanAngle / denominator;
        }
    }

    /// <summary>
    /// Squared distance, so an offset of (3, 0, 4) reads 25; compare it with a squared range.
    /// </summary>
    public float DistanceToPlayer
    {
        get { return (transform.position - PlayerManager.Instance.ActivePlayer.transform.position).sqrMagnitude; }
    }

    /// <summary>
    /// Runs only while a game is running and not quitting. A parked car has its engine stopped and
    /// released. During the workday, an engine that is neither playing nor starting is started, or
    /// rebuilt through InitAudioInstances when its handle is invalid.
    /// </summary>
    private void HandleEngineAudioInput()
    {
        if (GameManager.IsGameStarted && !GameManager.applicationIsQuitting && !GameManager.IsQuittingToMenu)
        {
            if (isParked)
            {
                if (engineInstance.isValid())
                {
                    var webRetval = engineInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                    if (webRetval != RESULT.OK)
                    {
                        Debug.LogError($"HandleEngineAudioInput - CarScript EngineInstance failed stop with result: {webRetval}", gameObject);
                    }
                    webRetval = engineInstance.release();
                    if (webRetval != RESULT.OK)
                    {
                        Debug.LogError($"HandleEngineAudioInput - CarScript hornInstance failed release with result: {webRetval}", gameObject);
                    }
                }
                return;
            }

            if (Singleton<GameManager>.HasInstance && GameManager.Instance.FlowHandler.CurrentState == FlowHandler.State.Workday)
            {
                FMOD.Studio.PLAYBACK_STATE engineState;
                engineInstance.getPlaybackState(out engineState);

                if (engineState != FMOD.Studio.PLAYBACK_STATE.PLAYING
                    && engineState != FMOD.Studio.PLAYBACK_STATE.STARTING)
                {
                    if (engineInstance.isValid())
                    {
                        engineInstance.start();
                    }
                    else
                    {
                        engineInstance.clearHandle();
                        InitAudioInstances();
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Turns FollowSpeed into an RPM target through a simulated gearbox and eases rpm toward it.
    /// Below speed 1 the gear is 0 and the target is idle plus wheel speed. Gear 1 rises from idle
    /// to gearUpRpm. Higher gears each span gearUpRpm - gearDownRpm with a sawtooth target, and
    /// negative speed selects gear -1.
    /// </summary>
    private void DoEngineAudio()
    {
        if(!gameObject.activeInHierarchy || !isActiveAndEnabled)
        {
            return;
        }

        var dt = Time.deltaTime;

        var wheelSpeed = FollowSpeed * engine.wheelsToEngineRatio;
        
        

        float wheelSpeedInput = 0.0f;
        if (Mathf.Abs(FollowSpeed) < 1f)
        {
            m_gear = 0;
            wheelSpeedInput = engine.idleRpm + Mathf.Abs(wheelSpeed);
        }
        else if (wheelSpeed >= 0.0f)
        {
            var speedRange1 = engine.gearUpRpm - engine.idleRpm;

            if (wheelSpeed < speedRange1)
            {
                m_gear = 1;
                wheelSpeedInput = wheelSpeed + engine.idleRpm;
            }
            else
            {
                var speedRange = engine.gearUpRpm - engine.gearDownRpm;
                if (speedRange > -0.01f && speedRange < 0.01f)
                    speedRange = 1;

                // With idle 800, gear-up 3000, gear-down 2000 and wheel speed 4500, the ranges are
                // 2200 and 1000, the gear is 2 + (int)(2300 / 1000) = 4 and the target is
                // Repeat(2300, 1000) + 2000 = 2300. Past the top gear the target rises until it is
                // clamped at maxRpm.
                m_gear = 2 + (int)((wheelSpeed - speedRange1) / speedRange);

                if (m_gear > engine.gears)
                {
                    m_gear = engine.gears;
                    wheelSpeedInput = (wheelSpeed - speedRange1) - ((engine.gears - 2) * speedRange) + engine.gearDownRpm;
                }
                else
                {
                    wheelSpeedInput = Mathf.Repeat(wheelSpeed - speedRange1, speedRange) + engine.gearDownRpm;
                }
            }
        }
        else
        {
            m_gear = -1;
            wheelSpeedInput = Mathf.Abs(wheelSpeed) + engine.idleRpm;
        }

        wheelSpeedInput = Mathf.Clamp(wheelSpeedInput, 0.0f, engine.maxRpm);

        // The lerp rate changes only on a gear change, to the up or down rate.
        if (m_gear != m_lastGear)
        {
            m_engineRpmDamp = (m_gear > m_lastGear) ? engine.gearUpRpmRate : engine.gearDownRpmRate;

            if (m_gear != m_lastGear)
            {
                m_engineRpmDamp = (m_gear > m_lastGear) ? engine.gearUpRpmRate : engine.gearDownRpmRate;
            }
        }

        m_engineRpm = Mathf.Lerp(m_engineRpm, wheelSpeedInput, m_engineRpmDamp * dt);

        var previousRPM = rpm;
        rpm = m_engineRpm;
        // A NaN result keeps the previous rpm.
        if (float.IsNaN(rpm))
        {
            rpm = previousRPM;
        }
    }
    
    /// <summary>
    /// FollowSpeed as a percentage of 33.333336, so 10 gives 30; values above 100 are possible.
    /// </summary>
    public float SpeedAsPercentage { get { return (FollowSpeed / 33.333336f) * 100; } }

    /// <summary>
    /// Parking stops the engine without releasing it. While previousIsParked is set, an engine that
    /// is neither playing, starting nor stopped is started again. A stopped one is released with
    /// InitAudio cleared, so that HandleEngineAudioInput builds a new instance on a later frame.
    /// </summary>
    private void UpdateParameters()
    {
        if(!gameObject.activeInHierarchy || !isActiveAndEnabled)
        {
            return;
        }
        
        if (isParked)
        {
            if (engineInstance.isValid())
            {
                var webRetval = engineInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                if (webRetval != RESULT.OK)
                {
                    Debug.LogError("Stop engine audio failed: " + webRetval.ToString());
                }
            }
            else
            {
                engineInstance.clearHandle();
            }
        }
        else if (previousIsParked)
        {
            if (engineInstance.isValid())
            {
                FMOD.Studio.PLAYBACK_STATE engineState;
                engineInstance.getPlaybackState(out engineState);

                switch (engineState)
                {
                    case FMOD.Studio.PLAYBACK_STATE.PLAYING:
                    case FMOD.Studio.PLAYBACK_STATE.STARTING:
                        break;
                    default:
                        if (engineState != FMOD.Studio.PLAYBACK_STATE.STOPPED)
                            engineInstance.start();
                        break;
                }

                if (engineState == FMOD.Studio.PLAYBACK_STATE.STOPPED)
                {
                    InitAudio = false;
                    var webRetval = engineInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                    if (webRetval != RESULT.OK)
                    {
                        Debug.LogError($"CarScript EngineInstance failed stop with result: {webRetval}", gameObject);
                    }
                    webRetval = engineInstance.release();
                    if (webRetval != RESULT.OK)
                    {
                        Debug.LogError($"CarScript EngineInstance failed release with result: {webRetval}", gameObject);
                    }
                    engineInstance.clearHandle();
                }
            }
            else
            { 
                engineInstance.clearHandle();
                InitAudio = false;
            }
        }

        m_lastGear = m_gear;

        // The parameter is rpm times the current gear over maxRpm times the gear count, as a
        // percentage: maxRpm 6000, 5 gears and rpm 2300 in gear 4 give 9200 / 30000, about 30.7.
        var revRange = engine.maxRpm * engine.gears;
        if (revRange < 0.01f && revRange > -0.01f)
        {
            revRange = 1;
        }

        var normalizedProgress = (rpm * m_lastGear) / revRange;

        float rpmToPercentage = normalizedProgress * 100;

        // When moving, the value is at least MinDrivingRPM. Below MinVelocityMagnitudeMovement it
        // eases from the last sent value toward 0 by deltaTime each frame, and rpm follows it.
        if(rpmToPercentage < MinDrivingRPM && FollowSpeed >= MinVelocityMagnitudeMovement)
        {
            rpmToPercentage = MinDrivingRPM;
        }
        else if (FollowSpeed < MinVelocityMagnitudeMovement)
        {
            rpmToPercentage = Mathf.Lerp(previousRPM, 0f, Time.deltaTime);
            rpm = rpmToPercentage;
        }

        engineInstance.setParameterByName("RPM", rpmToPercentage);

        UpdateEngine3DAttributes();
        previousRPM = rpmToPercentage;
    }
}
