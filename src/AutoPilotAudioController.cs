/*
 * Plays the truck's engine, surface and horn sounds through FMOD while it is under autopilot,
 * driving them from the autopilot's follow speed and pitch instead of wheel physics. Once the game
 * has started, each Update restarts the engine and surface events if neither is playing, handles
 * the horn, works out a simulated gear and engine RPM from speed, and picks the surface under the
 * truck. It then sends RPM, clutch, filter, load and surface values to FMOD and refreshes the 3D
 * positions. The clutch and load fields are also written by coroutines that ease them along
 * animation curves after a shift or a throttle change.
 */
using UnityEngine;
using FMOD.Studio;
using FMODUnity;
using System.Collections;
using Lanmevia;
using Atmos;

/// <summary>
/// Class that represents an audio controller attached to <see cref="VehicleController"/>.
/// This class controls engine audio (FMOD Studio - Vehicle Engine.bank) as well as any
/// audio created through this components children.
/// </summary>
public class AutoPilotAudioController : MonoBehaviour
{
    /// <summary>
    /// Gear count, RPM thresholds and damping rates that DoEngineAudio uses to simulate a gearbox.
    /// </summary>
    public VehicleAudioControllerFMOD.EngineAudioSettings engine;

    #region FMOD
    public EventReference VehicleAudioEventReference;
    private EventInstance engineInstance;

    public EventReference VehicleSurfaceEventReference;
    private EventInstance surfaceInstance;

    public EventReference HornEventReference;
    private EventInstance hornInstance;
    #endregion

    public EVP.VehicleController Vehicle;
    public VehicleInputHandler Input;

    [Tooltip("Value used for debugging.")]
    public float rpm;
    [Tooltip("Value used for debugging.")]
    public float load;
    [Tooltip("Value used for debugging.")]
    public float clutch;
    [Tooltip("Value used for debugging.")]
    public float filter;
    /// <summary>
    /// Handles to the running ramps, kept so that a new ramp can stop the previous one and only one
    /// coroutine writes each value.
    /// </summary>
    private Coroutine LoadRoutine, ClutchRoutine;
    [Tooltip("Time it takes for load to move from value A to B.")]
    public float LoadFadeTime;

    [Space(5)]
    [Tooltip("Curve the load parameter will follow when moving down.")]
    public AnimationCurve LoadCurveDown;

    [Tooltip("Curve the load parameter will follow when moving up.")]
    public AnimationCurve LoadCurveUp;

    [Space(5)]
    [Tooltip("Curve the clutch parameter will follow.")]
    public AnimationCurve ShiftClutchCurve;

    [Tooltip("Time it will take for clutch to move from value A to B.")]
    public float ClutchShiftTime = 1f;

    [Tooltip("Deadzone for surface angle checks.")]
    public float SurfaceAngleThreshold = 0.1f;

    //Required engine parameters.
    private float m_engineRpm;
    /// <summary>
    /// Lerp rate toward the target RPM, switched between gearUpRpmRate and gearDownRpmRate on each
    /// simulated gear change.
    /// </summary>
    private float m_engineRpmDamp;
    /// <summary>
    /// Smoothed wheel revolutions per minute, moved toward the speed-derived value by at most
    /// wheelsRpmChangeRateLimit per second.
    /// </summary>
    private float m_wheelsRpm;
    private int m_gear;
    /// <summary>
    /// Gear from the previous frame, compared with m_gear to detect a shift.
    /// </summary>
    private int m_lastGear;
    public float wheelsRpmChangeRateLimit = 400f;
    public float MaxAngleForLoad = 45f;

    /// <summary>
    /// Lowest RPM parameter, on the 0 to 100 scale sent to FMOD, while FollowSpeed is still at
    /// least MinVelocityMagnitudeMovement.
    /// </summary>
    public float MinDrivingRPM = 5f;
    public float MinVelocityMagnitudeMovement = 0.05f;
    public Camera Camera;

    private PlayerAutoPilot AutoPilot;

    private float WheelCircumference, WheelRadius;

    public EVP.SurfaceType surface;

    public LayerMask roadLayer;
    public LayerMask woodLayer;

    public FMOD.Studio.PLAYBACK_STATE state;

    #region Functions

    void OnEnable()
    {
        // Falls back to the game manager's vehicle when none is assigned in the inspector.
        if (Vehicle == null)
            Vehicle = Lanmevia.Singleton<GameManager>.Instance.VehicleController;

        // The gear maths uses gears - 2 as the number of gears above second, so a count below two
        // would make it negative.
        if (engine.gears < 2)
            engine.gears = 2;

        m_engineRpmDamp = engine.gearUpRpmRate;
        m_wheelsRpm = 0;

        load = 0;

        #region FMOD
        // Engine and surface are created stopped; HandleEngineAudioInput starts them on the first
        // Update after the game starts.
        engineInstance = RuntimeManager.CreateInstance(VehicleAudioEventReference);
        engineInstance.stop(STOP_MODE.IMMEDIATE);

        surfaceInstance = RuntimeManager.CreateInstance(VehicleSurfaceEventReference);
        surfaceInstance.stop(STOP_MODE.IMMEDIATE);

        // The horn starts at once with carhorn at 0 and is released for FMOD to free once it
        // stops; HandleHorn raises carhorn to 1 while the button is held.
        hornInstance = RuntimeManager.CreateInstance(HornEventReference);
        hornInstance.setParameterByName("carhorn", 0);
        hornInstance.start();
        hornInstance.release();

        // Ties each instance's 3D position to this object's transform and rigidbody.
        RuntimeManager.AttachInstanceToGameObject(hornInstance, GetComponent<Transform>(), GetComponent<Rigidbody>());
        RuntimeManager.AttachInstanceToGameObject(engineInstance, GetComponent<Transform>(), GetComponent<Rigidbody>());
        RuntimeManager.AttachInstanceToGameObject(surfaceInstance, GetComponent<Transform>(), GetComponent<Rigidbody>());

        #endregion
    }

    void OnDisable()
    {
        ReleaseAudioInstances();
    }

    void OnDestroy()
    {
        ReleaseAudioInstances();
    }

    /// <summary>
    /// Called from both OnDisable and OnDestroy, with fade-out allowed.
    /// </summary>
    private void ReleaseAudioInstances()
    {
        engineInstance.ReleaseAudio(STOP_MODE.ALLOWFADEOUT);
        surfaceInstance.ReleaseAudio(STOP_MODE.ALLOWFADEOUT);
        hornInstance.ReleaseAudio(STOP_MODE.ALLOWFADEOUT);
    }

    private void Start()
    {
        // Takes the first wheel collider's radius for the whole truck; the circumference, 2πr (r
        // 0.4 gives about 2.51), turns follow speed into wheel revolutions.
        WheelRadius = Vehicle.wheelData[0].collider.radius;
        WheelCircumference = (2 * Mathf.PI) * WheelRadius;

        // Supplies FollowSpeed and PitchAngle to DoEngineAudio and UpdateParameters.
        AutoPilot = this.GetComponent<PlayerAutoPilot>();
    }


    private void Update()
    {
        if (!GameManager.IsGameStarted)
            return;

        // Order matters: gear and rpm are computed before UpdateParameters reads them, and
        // m_lastGear is copied afterward so the next frame can spot a shift.
        HandleEngineAudioInput();
        HandleHorn();
        DoEngineAudio();
        GetSurface();
        UpdateParameters();

        m_lastGear = m_gear;

        // Refreshed every frame from the vehicle's cached rigidbody so the sounds follow the
        // truck's position and velocity.
        if (hornInstance.isValid())
            hornInstance.set3DAttributes(RuntimeUtils.To3DAttributes(transform, Vehicle.cachedRigidbody));

        if (engineInstance.isValid())
            engineInstance.set3DAttributes(RuntimeUtils.To3DAttributes(transform, Vehicle.cachedRigidbody));

        if (surfaceInstance.isValid())
            surfaceInstance.set3DAttributes(RuntimeUtils.To3DAttributes(transform, Vehicle.cachedRigidbody));
        
    }

    /* Handle horn audio. */
    void HandleHorn()
    {
        // The state is kept in the public field, so it can be seen in the inspector.
        hornInstance.getPlaybackState(out state);

        if (Lanmevia.Singleton<InputManager>.Instance.PlayerInput.VehiclePlayerActions.HonkHorn.IsPressed)
        {
            hornInstance.setParameterByName("carhorn", 1);
            // Restarts the horn only when it is neither playing nor starting, so holding the
            // button does not retrigger it.
            if (state != PLAYBACK_STATE.PLAYING && state != PLAYBACK_STATE.STARTING)
            {
                hornInstance.start();
                hornInstance.release();
            }
        }
        else if (Lanmevia.Singleton<InputManager>.Instance.PlayerInput.VehiclePlayerActions.HonkHorn.WasReleased)
        {
            // Releasing the button only resets the parameter; the event is not stopped here.
            hornInstance.setParameterByName("carhorn", 0);
        }
    }

    /* Handle audio of the engine. */
    void DoEngineAudio()
    {
        float wheelsSpeed = AutoPilot.FollowSpeed;
        // Speed divided by circumference gives revolutions per unit of time; the * 60 below turns
        // per-second into per-minute.
        float wheelsRpm = wheelsSpeed / WheelCircumference;

        // Example: a follow speed of 10 over a circumference of 2.5 gives 4 rev/s, a target of 240
        // RPM, which a limit of 400 reaches in 0.6 s.
        m_wheelsRpm = Mathf.MoveTowards(m_wheelsRpm, wheelsRpm * 60, wheelsRpmChangeRateLimit * Time.deltaTime);
        float engineRpmTarget = m_wheelsRpm * engine.wheelsToEngineRatio;

        float engineRpm;

        // Below one wheel RPM the truck counts as stopped: gear 0, with RPM at idle plus the small
        // remaining target.
        if (Mathf.Abs(m_wheelsRpm) < 1)
        {
            // If the wheels are not rotating, gear should be zero.
            m_gear = 0;
            engineRpm = engine.idleRpm + Mathf.Abs(engineRpmTarget);
        }
        else if (engineRpmTarget >= 0)
        {
            // RPM span that first gear covers before the first upshift; for example, gearUpRpm
            // 4000 and idleRpm 1000 give 3000.
            float speedForCurrentGear = engine.gearUpRpm - engine.idleRpm;

            // When the car is moving forwards.
            if (engineRpmTarget < speedForCurrentGear)
            {
                m_gear = 1;
                engineRpm = engineRpmTarget + engine.idleRpm;
            }
            else
            {
                float speedPerGear = (engine.gearUpRpm - engine.gearDownRpm);
                float speedForPreviousGears = (speedPerGear * (engine.gears - 2));
                // Example with gearDownRpm 2500: speedPerGear is 1500, so a target of 5000 gives
                // gear 2 + (2000 / 1500) = 3.
                m_gear = 2 + (int) ((engineRpmTarget - speedForCurrentGear) / speedPerGear);

                // Past the last gear, RPM keeps rising in a straight line; with 4 gears a target
                // of 8000 gives 8000 - 3000 - 3000 + 2500 = 4500, clamped later to maxRpm.
                if (m_gear > engine.gears)
                {
                    m_gear = engine.gears;
                    engineRpm = engineRpmTarget - speedForCurrentGear - speedForPreviousGears + engine.gearDownRpm;
                }
                else
                {
                    // Repeat makes RPM a sawtooth from gearDownRpm to gearUpRpm within each gear;
                    // the target of 5000 gives 500 + 2500 = 3000.
                    engineRpm = Mathf.Repeat(engineRpmTarget - speedForCurrentGear, speedPerGear) + engine.gearDownRpm;
                }
            }
        }
        else
        {
            // Car is reversing.
            m_gear = -1;
            // In reverse, RPM rises from idle with the size of the target.
            engineRpm = Mathf.Abs(engineRpmTarget) + engine.idleRpm;
        }

        engineRpm = Mathf.Clamp(engineRpm, 0, engine.maxRpm);

        // An upshift or downshift picks the damping, and the clutch jumps to 100 and then follows
        // ShiftClutchCurve over ClutchShiftTime.
        if (m_gear != m_lastGear)
        {
            m_engineRpmDamp = (m_gear > m_lastGear) ? engine.gearUpRpmRate : engine.gearDownRpmRate;

            // Handle gear shifts.
            if (m_gear != m_lastGear)
            {
                m_engineRpmDamp = (m_gear > m_lastGear) ? engine.gearUpRpmRate : engine.gearDownRpmRate;

                clutch = 100;

                if (ClutchRoutine != null)
                    StopCoroutine(ClutchRoutine);

                ClutchRoutine = StartCoroutine(RampClutchOverTime(ShiftClutchCurve, ClutchShiftTime));
            }
        }

        // Make gear changes less abrupt.
        m_engineRpm = Mathf.Lerp(m_engineRpm, engineRpm, m_engineRpmDamp * Time.deltaTime);

        float oldRpm =  rpm;
        rpm = m_engineRpm;

        // If smoothing produced NaN, the previous frame's rpm is kept so FMOD is not sent NaN.
        if (float.IsNaN(rpm))
            rpm = oldRpm;

        // Angle between the truck's forward and the camera's forward, scaled so 0 means the same
        // way and 1 means opposite (180°).
        filter = Mathf.Clamp01(Vector3.Angle(transform.forward, Camera.transform.forward) / 180);
    }

    /* Increases Clutch amount over time. */
    IEnumerator RampClutchOverTime(AnimationCurve curve, float time)
    {
        float i = 0;
        // i goes from 0 to 1 over about time seconds, and each frame the clutch moves toward the
        // curve sample by fraction i, landing on the curve as i nears 1; a time of 0.5 takes about
        // 30 frames at 60 fps.
        float rate = 1 / time;
        while (i < 1)
        {
            i += Time.deltaTime * rate; 
            clutch = Mathf.Lerp(clutch, curve.Evaluate(i), i);

            yield return null;
        }
    }

    /* Increases Load amount over time. */
    IEnumerator RampLoadOverTime(AnimationCurve curve, float time)
    {
        // Same stepping as RampClutchOverTime, but it writes load.
        float i = 0;
        float rate = 1 / time;
        while (i < 1)
        {
            i += Time.deltaTime * rate;
            load = Mathf.Lerp(load, curve.Evaluate(i), i);

            yield return null;
        }
    }

    /* Update engine runtime parameters. */
    void UpdateParameters()
    {
        if (Vehicle == null)
            return;

        // Calculate the load value from the pitch of the vehicle.
        // When the vehicle is on a downwards slope the pitch will be < 0, when it's on an upwards slope
        // the pitch will be > 0;
        float pitch = AutoPilot.PitchAngle;

        // Taken when throttle or brake was released this frame, or when the nose points down past
        // SurfaceAngleThreshold.
        if (Lanmevia.Singleton<InputManager>.Instance.PlayerInput.VehiclePlayerActions.ThrottleAxis.WasReleased || Lanmevia.Singleton<InputManager>.Instance.PlayerInput.VehiclePlayerActions.BrakeAxis.WasReleased || pitch < -SurfaceAngleThreshold)
        {
            // On a plain downhill, load is the pitch as a share of MaxAngleForLoad, kept negative:
            // pitch -9 with 45 gives -0.2.
            if (pitch < -SurfaceAngleThreshold && !Lanmevia.Singleton<InputManager>.Instance.PlayerInput.VehiclePlayerActions.ThrottleAxis.WasPressed && !Lanmevia.Singleton<InputManager>.Instance.PlayerInput.VehiclePlayerActions.ThrottleAxis.WasReleased)
            {
                load = ((pitch /  -MaxAngleForLoad) * -1); 
            }
            else
            {
                // Otherwise load snaps to -1 and a ramp eases it along LoadCurveDown over
                // LoadFadeTime.
                load = -1;

                if (LoadRoutine != null)
                    StopCoroutine(LoadRoutine);

                LoadRoutine = StartCoroutine(RampLoadOverTime(LoadCurveDown, LoadFadeTime));
            }

        }
        else if (Lanmevia.Singleton<InputManager>.Instance.PlayerInput.VehiclePlayerActions.ThrottleAxis.WasPressed || Lanmevia.Singleton<InputManager>.Instance.PlayerInput.VehiclePlayerActions.ThrottleAxis.WasReleased || pitch > 0 + SurfaceAngleThreshold) {
           // && binds tighter than ||, so uphill gives pitch / MaxAngleForLoad (9 / 45 = 0.2);
           // reaching the else on level ground means throttle was just pressed, so load jumps to 1
           // and ramps along LoadCurveUp.
           if (pitch > 0 + SurfaceAngleThreshold || !Lanmevia.Singleton<InputManager>.Instance.PlayerInput.VehiclePlayerActions.ThrottleAxis.WasPressed && !Lanmevia.Singleton<InputManager>.Instance.PlayerInput.VehiclePlayerActions.ThrottleAxis.WasReleased)
           {
                load = (pitch / MaxAngleForLoad);
            }
            else
            {
                load = 1;

                if (LoadRoutine != null)
                    StopCoroutine(LoadRoutine);

                LoadRoutine = StartCoroutine(RampLoadOverTime(LoadCurveUp, LoadFadeTime));
            }
        }

        // When neither branch runs, load keeps its last value or the running ramp's value.
        m_lastGear = m_gear;
        // Scales RPM by gear position: rpm 3000 in gear 3, maxRpm 6000 and 4 gears give 9000 /
        // 24000 * 100 = 37.5; neutral gives 0 and reverse gives a negative value.
        float inRPM = ((rpm * m_lastGear) / (engine.maxRpm * engine.gears)) * 100;

        // This floor also lifts the neutral and reverse values while the truck is still moving.
        if (inRPM < MinDrivingRPM && AutoPilot.FollowSpeed >= MinVelocityMagnitudeMovement)
            inRPM = MinDrivingRPM;

        engineInstance.setParameterByName("RPM", inRPM);
        engineInstance.setParameterByName("Clutch", clutch);
        engineInstance.setParameterByName("Car Filter", filter);
        engineInstance.setParameterByName("Load", load);

        // The surface enum goes to FMOD as its integer value, and surface_speed as the share of
        // the vehicle's top forward speed.
        surfaceInstance.setParameterByName("Surface", (int)surface);
        surfaceInstance.setParameterByName("surface_speed", AutoPilot.FollowSpeed / Vehicle.maxSpeedForward);
    }

    void HandleEngineAudioInput()
    {
        engineInstance.getPlaybackState(out PLAYBACK_STATE PS);
        surfaceInstance.getPlaybackState(out PLAYBACK_STATE PS1);

        // Both events are restarted together only when neither one is playing or starting; if just
        // one has stopped, neither is restarted.
        if (PS != PLAYBACK_STATE.PLAYING && PS != PLAYBACK_STATE.STARTING && PS1 != PLAYBACK_STATE.PLAYING && PS1 != PLAYBACK_STATE.STARTING)
        {
            engineInstance.start();
            engineInstance.release();

            surfaceInstance.start();
            surfaceInstance.release();
        }
    }

    public void GetSurface()
    {
        // Seasons Greetings snow test
        if (GameManager.CurrentCampaign == Campaign.SeasonsGreetings && SnowOcclusionSampler.Sample(transform.position) < 1)
        {
            surface = EVP.SurfaceType.Snow;
            return;
        }

        RaycastHit info;

        // Casts 5 units along the truck's local down; road is checked before wood, any other hit
        // counts as dirt, and with no hit the previous surface is kept.
        if (Physics.Raycast(transform.position, -transform.up, out info, 5))
        {
            if (info.collider.gameObject.layer.IsLayerInMask(roadLayer))
            {
                surface = EVP.SurfaceType.Road;
            }


            else if (info.collider.gameObject.layer.IsLayerInMask(woodLayer))
            {
                surface = EVP.SurfaceType.Wood;

            }
            else
            {
                surface = EVP.SurfaceType.Dirt;
            }
        }
    }

    #endregion
}
