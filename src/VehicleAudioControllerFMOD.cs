/*
 * Simulates and voices the player's vehicle in FMOD. On enable it creates engine, surface and horn
 * instances attached to the vehicle. Each frame it restarts stopped loops, handles the horn button
 * and can fire suspension bumps. It then derives a virtual gear and engine RPM from the driven
 * wheels and writes the RPM, clutch, filter, load and surface parameters. Coroutines ease load and
 * clutch, writing the same public fields the per-frame code sets, and impacts arrive through the
 * vehicle's onImpact event.
 */
using Cinemachine;
using EVP;
using FMOD.Studio;
using FMODUnity;
using Lanmevia;
using InControl;
using UnityEngine;
using static FMODExtensions;
using PixelCrushers.DialogueSystem;
using static PixelCrushers.DialogueSystem.Lua;
using System.Collections;
using System.Collections.Generic;

public class VehicleAudioControllerFMOD : MonoBehaviour
{
    public bool MuteSuspension = true;

    public EventReference VehicleAudioEventReference;
    private EventInstance engineInstance;

    public CampaignDependentReference<EventReference> VehicleSurfaceEventReference;
    private EventInstance surfaceInstance;

    public EventReference EngineStartEventReference;
    public EventReference EngineStopEventReference;

    public EventReference OldHornEventReference;
    public EventReference HornEventReference;
    private EventInstance hornInstance;

    public EventReference ImpactEventReference;
    public EventReference SuspensionEventReference;

    private VehicleController mVehicle;
    /// <summary>
    /// Fetched from the GameManager on first access and cached in mVehicle afterwards.
    /// </summary>
    public VehicleController Vehicle { get { if (mVehicle == null) { mVehicle = Singleton<GameManager>.Instance.VehicleController; } return mVehicle; } }
    public VehicleInputHandler Input;

    [Tooltip("Value used for debugging.")]
    public float rpm;
    [Tooltip("Value used for debugging.")]
    public float load;
    [Tooltip("Value used for debugging.")]
    public float clutch;
    [Tooltip("Value used for debugging.")]
    public float filter;

    private Coroutine LoadRoutine;
    private Coroutine ClutchRoutine;

    [Tooltip("Time it takes for load to move from value A to B.")]
    public float LoadFadeTime;
    [Space(5f)]
    [Tooltip("Curve the load parameter will follow when moving down.")]
    public AnimationCurve LoadCurveDown;
    [Tooltip("Curve the load parameter will follow when moving up.")]
    public AnimationCurve LoadCurveUp;
    [Space(5f)]
    [Tooltip("Curve the clutch parameter will follow.")]
    public AnimationCurve ShiftClutchCurve;

    [Tooltip("Time it will take for clutch to move from value A to B.")]
    public float ClutchShiftTime = 1f;

    [Tooltip("Deadzone for surface angle checks.")]
    public float SurfaceAngleThreshold = 0.1f;

    public LayerMask SurfaceIgnoreLayers;

    private bool usingOldCarHorn;
    private float timeLastEngineStart;
    private float timeLastEngineStop;
    /// <summary>
    /// Seconds added to Time.time in the engine start and stop one-shot checks.
    /// </summary>
    private float repeatDelay = 0.5f;

    #region Suspension Thresholds

    /// <summary>
    /// The minimum rise in a wheel's downforce between two suspension checks that plays a bump; the
    /// lower offroad value applies when surfaceType is Dirt.
    /// </summary>
    public float SuspensionThresholdDefault = 15000;
    public float SuspensionThresholdOffroad = 10000;

    #endregion

    public float MinImpactSpeed;

    /// <summary>
    /// Divisor that turns the surface gradient into load, so a gradient of 45 with the default 90
    /// gives a load of 0.5.
    /// </summary>
    public float MaxAngleForLoad = 90;

    /// <summary>
    /// Floor for the RPM parameter while the rigidbody still moves at least
    /// MinVelocityMagnitudeMovement, so a rolling car reports no less than this.
    /// </summary>
    public float MinDrivingRPM = 5f;
    public float MinVelocityMagnitudeMovement = 0.05f;

    private WheelAudioData[] m_audioData;

    #region Debug

    public bool debugging = false;
    public PLAYBACK_STATE state;
    #endregion

    #region Engine Audio Settings
    [System.Serializable]
    public class EngineAudioSettings
    {
        [Space(5f)]
        public float idleRpm;
        public float maxRpm = 1000;
        public float throttleRpmBoost = 100;
        public float wheelsToEngineRatio = 16;
        public int gears = 5;
        public float gearDownRpm = 100;
        public float gearUpRpm = 900;
        public float gearUpRpmRate = 100;
        public float gearDownRpmRate = 100;
    }

    public EngineAudioSettings engine = new EngineAudioSettings();

    /// <summary>
    /// Neither value is serialized; wheelsRpmChangeRateLimit caps how fast the smoothed wheel RPM
    /// may change, 400 RPM per second by default.
    /// </summary>
    [System.NonSerialized] public float turboRatioChangeRate = 8;
    [System.NonSerialized] public float wheelsRpmChangeRateLimit = 400;
    #endregion

    /// <summary>
    /// The campaign day that must be exceeded before the Seasons Greetings campaign uses the new
    /// horn, so the day test passes from day 24 on.
    /// </summary>
    const int NEW_HORN_DAY_SEGR = 23;
    private void OnEnable()
    {
        // Deactivates itself unless the game has started or the player is in the vehicle.
        if (!GameManager.IsGameStarted && !Singleton<PlayerManager>.Instance.IsInVehicle)
        {
            gameObject.SetActive(false);
            return;
        }

        Vehicle.processContacts = true;
        Vehicle.computeExtendedTireData = true;
        Vehicle.onImpact += HandleImpactAudio;

        // initialize variables
        if (engine.gears < 2) { engine.gears = 2; }
        // The damping starts at the gear-up rate, and wheel RPM and load are zeroed so the
        // simulation restarts from rest.
        m_engineRpmDamp = engine.gearUpRpmRate;
        m_wheelsRpm = 0f;
        load = 0f;

        // Any instance left from a previous enable is released before a new one is created. Each
        // new loop is stopped at once, so it stays silent until HandleEngineAudioInput starts it.
        if (engineInstance.isValid())
        {
            engineInstance.release();
        }
        engineInstance.clearHandle();
        engineInstance = RuntimeManager.CreateInstance(VehicleAudioEventReference);
        engineInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);

        if (surfaceInstance.isValid())
        {
            surfaceInstance.release();
        }
        surfaceInstance.clearHandle();
        // The surface event is the value returned by the campaign-dependent reference, not a
        // single fixed event.
        surfaceInstance = RuntimeManager.CreateInstance(VehicleSurfaceEventReference.GetValue());
        surfaceInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);

        InitHornInstance();

        // attach FMOD to gameobject
        RuntimeManager.AttachInstanceToGameObject(hornInstance, Vehicle.GetComponent<Transform>(), Vehicle.GetComponent<Rigidbody>());
        RuntimeManager.AttachInstanceToGameObject(engineInstance, Vehicle.GetComponent<Transform>(), Vehicle.GetComponent<Rigidbody>());
        RuntimeManager.AttachInstanceToGameObject(surfaceInstance, Vehicle.GetComponent<Transform>(), Vehicle.GetComponent<Rigidbody>());

        // The start sound needs an AutoPilotManager, a started game and autopilot off;
        // timeLastEngineStart is then stamped, and OnDisable sets it back to 0.
        if (Singleton<AutoPilotManager>.HasInstance && GameManager.IsGameStarted && !Singleton<AutoPilotManager>.Instance.AutoPilotActive &&
            timeLastEngineStart <= Time.time + repeatDelay)
        {
            timeLastEngineStart = Time.time;

            if (debugging)
                Debug.Log($"PlayOneShotAttached: {EngineStartEventReference.ToString()}", Vehicle.gameObject);

            RuntimeManager.PlayOneShotAttached(EngineStartEventReference, Vehicle.gameObject);
        }
    }

    /// <summary>
    /// Releases and clears the previous handle first. In the Seasons Greetings campaign the old
    /// horn is chosen until the campaign day passes NEW_HORN_DAY_SEGR or a dialogue Lua variable is
    /// true; other campaigns get the new horn.
    /// </summary>
    private void InitHornInstance()
    {
        if (hornInstance.isValid())
        {
            hornInstance.release();
        }
        hornInstance.clearHandle();

        if (GameManager.CurrentCampaign == Campaign.SeasonsGreetings)
        {
            if ((Singleton<TimeManager>.Instance.Timer.GameTime.Day > NEW_HORN_DAY_SEGR
                || DialogueLua.GetVariable("BenYoung.Meeting1Done").AsBool))
            {
                usingOldCarHorn = false;
                hornInstance = RuntimeManager.CreateInstance(HornEventReference);
            }
            else
            {
                usingOldCarHorn = true;
                hornInstance = RuntimeManager.CreateInstance(OldHornEventReference);
            }
        }
        else
        {
            usingOldCarHorn = false;
            hornInstance = RuntimeManager.CreateInstance(HornEventReference);
        }

        // Only the new horn is driven through the carhorn parameter; getParameterByName returning
        // OK confirms the event has it before it is reset to 0.
        if (hornInstance.isValid() && !usingOldCarHorn && hornInstance.getParameterByName("carhorn", out _) == FMOD.RESULT.OK)
        {
            hornInstance.setParameterByName("carhorn", 0);
        }
    }

    private void HandleImpactAudio()
    {
        // Impacts are filtered by the vehicle's local impact velocity, so impacts at or below
        // MinImpactSpeed make no sound.
        if (Vehicle.localImpactVelocity.magnitude > MinImpactSpeed)
        {
            RuntimeManager.PlayOneShotAttached(ImpactEventReference, Vehicle.gameObject);
        }
    }

    public void HandleSuspensionAudio()
    {
        // Per-wheel audio state is sized from the wheel count on the first call and kept
        // afterwards.
        if (m_audioData == null)
        {
            m_audioData = new WheelAudioData[Vehicle.wheelData.Length];
            for (int i = 0; i < m_audioData.Length; ++i)
                m_audioData[i] = new WheelAudioData();
        }

        for (int i = 0, wc = Vehicle.wheelData.Length; i < wc; ++i)
        {
            WheelData wheelData = Vehicle.wheelData[i];
            WheelAudioData audioData = m_audioData[i];

            // A bump depends on the rise in downforce since the previous call, so a wheel carrying
            // a heavy but steady load never triggers one.
            float dfDif = wheelData.downforce - audioData.lastDownforce;
            audioData.lastDownforce = wheelData.downforce;

            float minimumSusForceThreshold = (surfaceType == SurfaceType.Dirt)
                ? SuspensionThresholdOffroad : SuspensionThresholdDefault;
            // Each wheel may bump at most once per 0.03 s of fixed time. With the default
            // threshold, a downforce jump from 2000 to 18000 plays one bump, and a second jump
            // within 0.03 s is ignored.
            if (dfDif > minimumSusForceThreshold && Time.fixedTime - audioData.lastWheelBumpTime > 0.03f)
            {
                RuntimeManager.PlayOneShotAttached(SuspensionEventReference, wheelData.transform.gameObject);
                audioData.lastWheelBumpTime = Time.fixedTime;
            }

            if (debugging)
                Debug.Log($"Suspension force: {dfDif}/{minimumSusForceThreshold}");
        }
    }

    private void OnDisable()
    {
        // Reads mVehicle directly, so this skips the GameManager lookup the Vehicle property would
        // make.
        if (mVehicle != null)
            mVehicle.onImpact -= HandleImpactAudio;

        // Reset so the start one-shot check in the next OnEnable compares against 0.
        timeLastEngineStart = 0;

        ReleaseAudioInstances();

        // The stop one-shot plays on this GameObject only during normal play. The game must be
        // started and not loading, quitting or returning to the menu, autopilot must be off, and
        // the player must still be in the vehicle.
        if (Singleton<GameManager>.HasInstance && !GameManager.IsGameLoading && !Singleton<GameManager>.applicationIsQuitting
            && !GameManager.IsQuittingToMenu && Singleton<AutoPilotManager>.HasInstance && !Singleton<AutoPilotManager>.Instance.AutoPilotActive && GameManager.IsGameStarted
            && Singleton<PlayerManager>.HasInstance && Singleton<PlayerManager>.Instance.IsInVehicle
            && timeLastEngineStop <= Time.time + repeatDelay)
        {
            timeLastEngineStop = Time.time;

            if (debugging)
                Debug.Log($"PlayOneShotAttached: {EngineStopEventReference.ToString()}", gameObject);

            RuntimeManager.PlayOneShotAttached(EngineStopEventReference, gameObject);
        }
    }

    private void ReleaseAudioInstances()
    {
        engineInstance.ReleaseAudio(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        surfaceInstance.ReleaseAudio(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        hornInstance.ReleaseAudio(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
    }

    private void OnDestroy()
    {
        ReleaseAudioInstances();
    }

    /// <summary>
    /// Nothing runs unless the game has started and is not quitting or returning to the menu.
    /// </summary>
    void Update()
    {
        if (!GameManager.IsGameStarted || Singleton<GameManager>.applicationIsQuitting
            || GameManager.IsQuittingToMenu)
        { return; }

        HandleEngineAudioInput();
        HandleHorn();
        if (!MuteSuspension)
        {
            HandleSuspensionAudio();
        }
        // DoEngineAudio must come before UpdateParameters, because the RPM parameter is built from
        // the rpm and m_gear it just set. m_lastGear then holds this frame's gear, so the next
        // DoEngineAudio detects a shift against it.
        DoEngineAudio();
        UpdateParameters();

        // Store last status.
        m_lastGear = m_gear;
        m_lastThrottleInput = Vehicle.throttleInput;

        // Each instance follows the vehicle's transform and rigidbody every frame, but only while
        // its handle is still valid.
        if (hornInstance.isValid())
            hornInstance.set3DAttributes(Vehicle.transform.To3DAttributes(Vehicle.cachedRigidbody));

        if (engineInstance.isValid())
            engineInstance.set3DAttributes(Vehicle.transform.To3DAttributes(Vehicle.cachedRigidbody));

        if (surfaceInstance.isValid())
            surfaceInstance.set3DAttributes(Vehicle.transform.To3DAttributes(Vehicle.cachedRigidbody));
    }

    /// <summary>
    /// Both loops restart only when neither is playing or starting. Releasing right after start
    /// lets FMOD free each one once it stops, while the handles still take parameter updates.
    /// </summary>
    void HandleEngineAudioInput()
    {
        if (Singleton<InputManager>.Instance.PlayerInput.VehiclePlayerActions.ThrottleAxis.HasChanged || GameManager.IsGameStarted)
        {
            if (!Singleton<GameManager>.applicationIsQuitting && !GameManager.IsQuittingToMenu)
            {
                engineInstance.getPlaybackState(out FMOD.Studio.PLAYBACK_STATE state);
                surfaceInstance.getPlaybackState(out FMOD.Studio.PLAYBACK_STATE surfaceState);

                if (state != FMOD.Studio.PLAYBACK_STATE.PLAYING && state != FMOD.Studio.PLAYBACK_STATE.STARTING
                    && surfaceState != FMOD.Studio.PLAYBACK_STATE.PLAYING && surfaceState != FMOD.Studio.PLAYBACK_STATE.STARTING)
                {
                    engineInstance.start();
                    surfaceInstance.start();

                    engineInstance.release();
                    surfaceInstance.release();
                }

            }
        }
    }

    void HandleHorn()
    {
        // Once a released horn has finished, its handle is no longer valid, so a fresh instance is
        // built here before input is read.
        if (!hornInstance.isValid())
        {
            hornInstance.clearHandle();
            InitHornInstance();
        }

        if (hornInstance.isValid())
        {
            if (GameManager.CurrentCampaign == Campaign.SeasonsGreetings)
            {
                // When the new-horn condition becomes true mid-session, an instance whose event
                // GUID matches the old horn is replaced by a new-horn instance.
                if (Singleton<TimeManager>.Instance.Timer.GameTime.Day > NEW_HORN_DAY_SEGR
                    || DialogueLua.GetVariable("BenYoung.Meeting1Done").AsBool)
                {
                    hornInstance.getDescription(out EventDescription description);
                    description.getID(out FMOD.GUID id);
                    if (id == OldHornEventReference.Guid)
                    {
                        usingOldCarHorn = false;
                        hornInstance = RuntimeManager.CreateInstance(HornEventReference);
                    }
                }
            }

            // The playback state is stored in the public state field for debugging.
            hornInstance.getPlaybackState(out state);
            // Holding the button sets carhorn to 1 on the new horn and starts the event if it is
            // not already playing. Releasing sets carhorn back to 0 and releases the instance, so
            // the check at the top of HandleHorn recreates it once it stops.
            if (Singleton<InputManager>.Instance.PlayerInput.VehiclePlayerActions.HonkHorn.IsPressed)
            {
                if (!usingOldCarHorn)
                {
                    hornInstance.setParameterByName("carhorn", 1f);
                }
                if (state != FMOD.Studio.PLAYBACK_STATE.PLAYING && state != FMOD.Studio.PLAYBACK_STATE.STARTING)
                { hornInstance.start(); }
            }
            else if (Singleton<InputManager>.Instance.PlayerInput.VehiclePlayerActions.HonkHorn.WasReleased)
            {
                if (!usingOldCarHorn)
                {
                    hornInstance.setParameterByName("carhorn", 0f);
                }
                hornInstance.release();
            }
        }
    }

    private float _rainRPM;
    void UpdateParameters()
    {
        if (Vehicle == null) { return; }
        float angle = 0;
        angle = Vehicle.GetSurfaceGradient();

        // With AssumeOutsideIsSnow in the Seasons Greetings campaign, the vehicle's
        // AudioController is set to Snow. Inside or in a tunnel, it keeps its current surface.
        if (GameManager.CurrentCampaign == Campaign.SeasonsGreetings && AssumeOutsideIsSnow)
        {
            Vehicle.AudioController.surfaceType = GetSurfaceTypeSnow();
        }

        // This branch covers a throttle or brake release, or a downhill slope past
        // SurfaceAngleThreshold. A downhill slope with no throttle change sets load from the
        // gradient; otherwise load jumps to -1 and LoadCurveDown eases it.
        if (Singleton<InputManager>.Instance.PlayerInput.VehiclePlayerActions.ThrottleAxis.WasReleased
            || Singleton<InputManager>.Instance.PlayerInput.VehiclePlayerActions.BrakeAxis.WasReleased
            || angle < (0f - SurfaceAngleThreshold))
        {
            if (angle < (0f - SurfaceAngleThreshold) && (!Singleton<InputManager>.Instance.PlayerInput.VehiclePlayerActions.ThrottleAxis.WasPressed
                && !Singleton<InputManager>.Instance.PlayerInput.VehiclePlayerActions.ThrottleAxis.WasReleased))
            {
                // Downhill gives negative load: with MaxAngleForLoad 90, a gradient of -9 gives -9
                // / -90 * -1 = -0.1.
                load = angle / -MaxAngleForLoad * -1f;
            }
            else
            {
                load = -1f;
                if (LoadRoutine != null)
                    StopCoroutine(LoadRoutine);
                LoadRoutine = StartCoroutine(RampLoadOverTime(LoadCurveDown, LoadFadeTime));
            }
        }
        else if (Singleton<InputManager>.Instance.PlayerInput.VehiclePlayerActions.ThrottleAxis.WasReleased
            || Singleton<InputManager>.Instance.PlayerInput.VehiclePlayerActions.ThrottleAxis.WasPressed
            || angle > (0f + SurfaceAngleThreshold))
        {
            // Reached on a throttle press or an uphill slope. Uphill, or with no throttle change,
            // load scales with the gradient (18 / 90 = 0.2); a throttle press on level ground sets
            // 1 and LoadCurveUp eases it. When neither branch applies, load keeps its value, which
            // a running ramp may still be moving.
            if (angle > (0f + SurfaceAngleThreshold) || (!Singleton<InputManager>.Instance.PlayerInput.VehiclePlayerActions.ThrottleAxis.WasPressed
                && !Singleton<InputManager>.Instance.PlayerInput.VehiclePlayerActions.ThrottleAxis.WasReleased))
            {
                load = angle / MaxAngleForLoad;
            }
            else
            {
                load = 1f;
                if (LoadRoutine != null)
                    StopCoroutine(LoadRoutine);
                LoadRoutine = StartCoroutine(RampLoadOverTime(LoadCurveUp, LoadFadeTime));
            }
        }

        m_lastGear = m_gear;
        // The RPM parameter is engine RPM weighted by gear position, as a percentage. For example,
        // rpm 500 in gear 3 of 5 with maxRpm 1000 gives 500 * 3 / (1000 * 5) * 100 = 30. Gear 0
        // gives 0, and reverse gives a negative value.
        float c = (rpm * m_lastGear) / (engine.maxRpm * engine.gears) * 100f;

        // A car that still moves, for example rolling in gear 0, reports MinDrivingRPM instead of
        // anything lower.
        if (c < MinDrivingRPM)
        {
            if (Vehicle.cachedRigidbody.velocity.magnitude >= MinVelocityMagnitudeMovement)
            {
                c = MinDrivingRPM;
            }
        }

        _rainRPM = c;

        engineInstance.setParameterByName("RPM", c);
        engineInstance.setParameterByName("Clutch", clutch);
        engineInstance.setParameterByName("Car Filter", filter);
        engineInstance.setParameterByName("Load", load);

        // The surface enum's numeric value is sent as Surface, and surface_speed is the absolute
        // speed fraction, so -30 percent becomes 0.3.
        surfaceID = (int)surfaceType;

        surfaceInstance.setParameterByName("Surface", surfaceID);
        surfaceInstance.setParameterByName("surface_speed", Mathf.Abs(Vehicle.SpeedAsPercentage / 100f));
    }

    [Tooltip("Assume the surface is snow as long as the player is marked as Outside (not inside an interior/tunnel)")]
    public bool AssumeOutsideIsSnow;
    public float surfaceID;
    public SurfaceType surfaceType;
    [HideInInspector] public SurfaceType previousSurface;
    public LayerMask roadLayer;
    public LayerMask woodLayer;

    private SurfaceType GetSurfaceTypeSnow()
    {
        if (AudioControllerFMOD.IsInTunnel || AudioControllerFMOD.IsInside) { return Vehicle.AudioController.surfaceType; }
        return SurfaceType.Snow;
    }

    /// <summary>
    /// The last RPM parameter value computed by UpdateParameters.
    /// </summary>
    public float RainRPM => _rainRPM;

    /// <summary>
    /// i climbs from 0 to 1 over the given number of seconds. Each frame the value is pulled toward
    /// the curve at i by a factor of i, so the pull is weak at first. On the final frame, with i at
    /// 1 or more, Mathf.Lerp clamps the factor and the value lands exactly on the curve.
    /// </summary>
    IEnumerator RampClutchOverTime(AnimationCurve curve, float time)
    {
        float i = 0f;
        float rate = 1f / time;
        while (i < 1f)
        {
            i += Time.deltaTime * rate;
            clutch = Mathf.Lerp(clutch, curve.Evaluate(i), i);
            yield return null;
        }
    }

    /// <summary>
    /// Same easing as RampClutchOverTime, applied to load after UpdateParameters sets it to -1 or
    /// 1.
    /// </summary>
    IEnumerator RampLoadOverTime(AnimationCurve curve, float time)
    {
        float i = 0f;
        float rate = 1f / time;
        while (i < 1f)
        {
            i += Time.deltaTime * rate;
            load = Mathf.Lerp(load, curve.Evaluate(i), i);
            yield return null;
        }
    }

    private float m_engineRpm;
    private float m_engineThrottleRpm;
    private float m_engineRpmDamp;

    private float m_wheelsRpm;
    private int m_gear;
    private int m_lastGear;
    private float m_lastThrottleInput;

    public int simulatedGear { get { return m_gear; } }
    public float simulatedEngineRpm { get { return m_engineRpm; } }

    public Camera Camera;

    void DoEngineAudio()
    {
        // find the average wheels RPM.
        float wheelsRpm = 0;
        int c = 0;
        // Only driven wheels count toward the average angular velocity.
        foreach (WheelData wheelData in Vehicle.wheelData)
        {
            if (wheelData.wheel.drive)
            {
                ++c;
                wheelsRpm += wheelData.angularVelocity;
            }
        }
        // With no driven wheels the method returns, leaving rpm, gear and filter unchanged.
        if (c == 0) { return; }
        // Radians per second become RPM through Rad2Deg / 6 (degrees per second times 60 / 360),
        // so 10 rad/s gives about 95.5 RPM. The smoothed value then moves toward it by at most
        // wheelsRpmChangeRateLimit per second.
        wheelsRpm /= c;

        // convert to RPM.
        m_wheelsRpm = Mathf.MoveTowards(m_wheelsRpm, wheelsRpm * Mathf.Rad2Deg / 6f, wheelsRpmChangeRateLimit * Time.deltaTime);

        // calculate the estimated "engine" RPM:
        float engineRpm = m_wheelsRpm * engine.wheelsToEngineRatio;
        float simulatedRpm;

        // Below 1 wheel RPM the car counts as stopped, in gear 0; negative engine RPM means
        // reversing, in gear -1. Both cases add idle RPM to the absolute engine RPM.
        if (Mathf.Abs(m_wheelsRpm) < 1)
        {
            m_gear = 0;
            simulatedRpm = engine.idleRpm + Mathf.Abs(engineRpm);
        }
        else if (engineRpm >= 0)
        {
            // With the defaults (idle 0, gear up 900, gear down 100), e is 900 and d is 800.
            // Engine RPM 2000 then gives gear 2 + (int)(1100 / 800) = 3 and simulated RPM 1100 mod
            // 800 + 100 = 400, so RPM saw-tooths between gearDownRpm and gearUpRpm.
            float e = engine.gearUpRpm - engine.idleRpm;
            if (engineRpm < e)
            {
                m_gear = 1;
                simulatedRpm = engineRpm + engine.idleRpm;
            }
            else
            {
                float d = engine.gearUpRpm - engine.gearDownRpm;
                m_gear = 2 + (int)((engineRpm - e) / d);
                // Past the top gear, RPM rises instead of wrapping. Engine RPM 5000 computes gear
                // 7, which is capped to 5, giving 4100 - 3 * 800 + 100 = 1800; the clamp below
                // cuts that to maxRpm 1000.
                if (m_gear > engine.gears)
                {
                    m_gear = engine.gears;
                    simulatedRpm = (engineRpm - e) - ((engine.gears - 2) * d) + engine.gearDownRpm;
                }
                else
                {
                    simulatedRpm = Mathf.Repeat(engineRpm - e, d) + engine.gearDownRpm;
                }
            }
        }
        else
        {
            m_gear = -1;
            simulatedRpm = Mathf.Abs(engineRpm) + engine.idleRpm;
        }
        simulatedRpm = Mathf.Clamp(simulatedRpm, 0, engine.maxRpm);
        // A gear change picks the up or down damping rate, throws the clutch to 100 and restarts
        // the clutch ramp along ShiftClutchCurve.
        if (m_gear != m_lastGear)
        {
            m_engineRpmDamp = m_gear > m_lastGear ? engine.gearUpRpmRate : engine.gearDownRpmRate;
            if (m_gear != m_lastGear)
            {
                m_engineRpmDamp = m_gear > m_lastGear ? engine.gearUpRpmRate : engine.gearDownRpmRate;

                clutch = 100f;

                if (ClutchRoutine != null) StopCoroutine(ClutchRoutine);
                ClutchRoutine = StartCoroutine(RampClutchOverTime(ShiftClutchCurve, ClutchShiftTime));
            }
        }
        // Mathf.Lerp clamps its factor, so with the default rate of 100, any frame longer than
        // 0.01 s makes the engine RPM jump straight to the target.
        m_engineRpm = Mathf.Lerp(m_engineRpm, simulatedRpm, m_engineRpmDamp * Time.deltaTime);
        m_engineThrottleRpm = Mathf.Lerp(m_engineThrottleRpm, Vehicle.throttleInput * engine.throttleRpmBoost, m_engineRpmDamp * Time.deltaTime);


        var lastRPM = rpm;
        rpm = m_engineRpm;

        // A NaN result keeps the previous rpm, so NaN never reaches FMOD.
        if (float.IsNaN(rpm))
        {
            rpm = lastRPM;
        }

        // The filter is the angle between the vehicle's and the camera's forward directions,
        // divided by 180. It is 0 when the camera faces the same way as the car and 1 when it
        // faces the car head-on; Camera must be assigned.
        filter = Mathf.Clamp01(Vector3.Angle(Vehicle.gameObject.transform.forward, Camera.transform.forward) / 180);
    }
}
