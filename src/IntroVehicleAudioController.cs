/*
 * Simulates truck engine and tyre audio for a vehicle moved along a Cinemachine dolly track rather
 * than by physics. After the game starts, each Update derives speed from the cart's position
 * change. It restarts both FMOD instances when neither is playing, then turns wheel speed into a
 * simulated gear and engine RPM. Next it raycasts down to find the ground surface and pushes RPM,
 * clutch, camera-angle filter, surface and speed into the instances. The order matters: m_lastGear
 * must still hold the previous frame's gear when DoEngineAudio compares it, and UpdateParameters
 * reads the gear that DoEngineAudio just set.
 */
using Cinemachine;
using FMOD.Studio;
using FMODUnity;
using Lanmevia;
using System.Collections;
using UnityEngine;
using EVP;

public class IntroVehicleAudioController : MonoBehaviour
{
    public VehicleAudioControllerFMOD.EngineAudioSettings engine;

    public EventReference VehicleAudioEventReference;
    private EventInstance engineInstance;

    public EventReference VehicleSurfaceEventReference;
    private EventInstance surfaceInstance;

    public VehicleController Vehicle;
    private CinemachineDollyCart DollyCart;
    [Tooltip("Time it will take for clutch to move from value A to B.")]
    private float ClutchShiftTime = 1f;
    [Tooltip("Value used for debugging.")]
    public float rpm;
    [Tooltip("Value used for debugging.")]
    public float clutch;
    [Tooltip("Value used for debugging.")]
    public float filter;
    Coroutine ClutchRoutine;
    [Tooltip("Curve the clutch parameter will follow.")]
    public AnimationCurve ShiftClutchCurve;

    float m_engineRpm;
    float m_engineRpmDamp;
    float m_wheelsRpm;
    /// <summary>
    /// Wheel RPM can change by at most 100 per second, which smooths sudden speed jumps.
    /// </summary>
    float wheelsRpmChangeRateLimit = 100f;
    int m_gear;
    int m_lastGear;

    float speed;
    float prevPos;

    public Camera Camera;
    float WheelCircumference;
    float WheelRadius;

    SurfaceType surface;

    public LayerMask roadLayer;
    public LayerMask woodLayer;

    float MinDrivingRPM = 5;
    float MinVelocityMagnitudeMovement = .05f;

    public MeshRenderer WheelMesh;

    public float TruckVolume = .8f;

    private void OnEnable()
    {
        if (Vehicle == null)
        {
            Vehicle = GameManager.Instance.VehicleController;
        }

        DollyCart = GetComponent<CinemachineDollyCart>();
        if(DollyCart == null)
        {
            DollyCart = GetComponentInParent<CinemachineDollyCart>();
        }

        // The gear calculation numbers its first ranged gear 2, so at least two gears are needed
        // for the top-gear branch to make sense.
        if (engine.gears < 2)
        {
            engine.gears = 2;
        }

        m_engineRpmDamp = engine.gearUpRpmRate;
        m_wheelsRpm = 0;

        // Created and immediately stopped so nothing plays until HandleEngineAudioInput starts
        // both instances during play.
        engineInstance = RuntimeManager.CreateInstance(VehicleAudioEventReference);
        engineInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);

        surfaceInstance = RuntimeManager.CreateInstance(VehicleSurfaceEventReference);
        surfaceInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);

        engineInstance.setVolume(TruckVolume);
        surfaceInstance.setVolume(TruckVolume);

        RuntimeManager.AttachInstanceToGameObject(engineInstance, GetComponent<Transform>(), GetComponent<Rigidbody>());
        RuntimeManager.AttachInstanceToGameObject(surfaceInstance, GetComponent<Transform>(), GetComponent<Rigidbody>());
    }

    private void OnDisable()
    {
        ReleaseAudioInstances();
    }

    private void OnDestroy()
    {
        ReleaseAudioInstances();
    }

    private void ReleaseAudioInstances()
    {
        if (engineInstance.isValid())
        {
            engineInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            engineInstance.release();
        }

        if (surfaceInstance.isValid())
        {
            surfaceInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            surfaceInstance.release();
        }

        FMODExtensions.ReleaseAudio(engineInstance);
        FMODExtensions.ReleaseAudio(surfaceInstance);
    }

    void Start()
    {
        // Uses the rendered wheel's height as its diameter, so the circumference follows the mesh
        // scale.
        WheelRadius = WheelMesh.bounds.size.y / 2f;
        WheelCircumference = 2 * Mathf.PI * WheelRadius;
    }

    void Update()
    {
        if (!GameManager.IsGameStarted) return;

        UpdateSpeed();
        HandleEngineAudioInput();
        DoEngineAudio();
        GetSurface();
        UpdateParameters();

        // Leaves m_lastGear equal to this frame's gear, so the next DoEngineAudio detects a shift.
        m_lastGear = m_gear;

        if(engineInstance.isValid())
            engineInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(transform));
        if (surfaceInstance.isValid())
            surfaceInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(transform));
    }

    private void UpdateSpeed()
    {
        // Changes of under 0.01 count as standing still, which removes jitter when the cart is
        // stopped.
        if (DollyCart.m_Position.FastApproximately(prevPos, .01f))
        {
            speed = 0;
        }
        else
        {
            speed = (DollyCart.m_Position - prevPos) / Time.deltaTime;
        }

        prevPos = DollyCart.m_Position;
    }



    void DoEngineAudio()
    {
        // Engine code
        float wheelRpm = speed / WheelCircumference;


        if (0f.FastApproximately(speed, .001f))
        {
            wheelRpm = 0;
        }

        // Multiplying by 60 converts to revolutions per minute before the rate-limited approach.
        m_wheelsRpm = Mathf.MoveTowards(m_wheelsRpm, wheelRpm * 60, wheelsRpmChangeRateLimit * Time.deltaTime);

        float engine_rpm = m_wheelsRpm * engine.wheelsToEngineRatio;
        float targetRpm;

        // Under 1 wheel RPM the truck is treated as in neutral (gear 0), and the engine idles.
        if (Mathf.Abs(m_wheelsRpm) < 1)
        {
            m_gear = 0;
            targetRpm = engine.idleRpm + Mathf.Abs(engine_rpm);
        }
        else if (engine_rpm >= 0)
        {
            // lim is the engine RPM span first gear covers above idle.
            float lim = engine.gearUpRpm - engine.idleRpm;

            if (engine_rpm < lim)
            {
                m_gear = 1;
                targetRpm = engine_rpm + engine.idleRpm;
            }
            else
            {
                float gearRange = (engine.gearUpRpm - engine.gearDownRpm);
                m_gear = 2 + (int)((engine_rpm - lim) / gearRange);

                if (m_gear > engine.gears)
                {
                    m_gear = engine.gears;
                    // Past the top gear, RPM keeps rising from gearDownRpm beyond the last gear's
                    // range instead of wrapping, until the maxRpm clamp.
                    targetRpm = engine_rpm - lim - ((engine.gears - 2) * gearRange) + engine.gearDownRpm;
                }
                else
                {
                    var loopedRPM = engine_rpm - lim;

                    targetRpm = Mathf.Repeat(loopedRPM, gearRange) + engine.gearDownRpm;
                }
            }
        }
        else
        {
            // Negative wheel speed means moving backwards, reported as gear -1.
            m_gear = -1;
            targetRpm = Mathf.Abs(engine_rpm) + engine.idleRpm;
        }

        // check engine limits
        targetRpm = Mathf.Clamp(targetRpm, 0, engine.maxRpm);
        // if there are different gear / clutch

        if (m_gear != m_lastGear)
        {
            // Shifting up uses the up rate and shifting down uses the down rate, which sets how
            // fast m_engineRpm chases the new target.
            m_engineRpmDamp = (m_lastGear < m_gear) ? engine.gearUpRpmRate : engine.gearDownRpmRate;

            if (m_gear != m_lastGear)
            {
                m_engineRpmDamp = (m_lastGear < m_gear) ? engine.gearUpRpmRate : engine.gearDownRpmRate;

                // Each shift makes the clutch jump to 100, and RampClutchOverTime then moves it
                // along ShiftClutchCurve.
                clutch = 100;

                // Only one ramp may write clutch at a time, so a new shift cancels the previous
                // ramp.
                if (ClutchRoutine != null)
                {
                    StopCoroutine(ClutchRoutine);
                }
                ClutchRoutine = StartCoroutine(RampClutchOverTime(ShiftClutchCurve, ClutchShiftTime));
               
            }
        }

        // The lerp factor depends on the frame time, so RPM approaches the target exponentially
        // instead of jumping.
        m_engineRpm = Mathf.Lerp(m_engineRpm, targetRpm, m_engineRpmDamp * Time.deltaTime);

        var tempRPM = rpm;
        rpm = m_engineRpm;
        // Keeps the previous value if the simulation produced NaN, so NaN never reaches the FMOD
        // parameter.
        if(float.IsNaN(rpm)) rpm = tempRPM;
        // 0 when the truck faces the same way as the camera and 1 when it faces the opposite way.
        filter = Mathf.Clamp01(Vector3.Angle(transform.forward, Camera.transform.forward) / 180f);
    }

    /// <summary>
    /// i goes from 0 to 1 over time seconds, and each frame pulls clutch toward the curve value by
    /// the fraction i. On the last step i is at least 1, so clutch lands exactly on the curve's
    /// value there.
    /// </summary>
    IEnumerator RampClutchOverTime(AnimationCurve curve, float time)
    {
        float i = 0;
        float rate = 1 / time;
        while(i<1)
        {
            i += Time.deltaTime * rate;
            clutch = Mathf.Lerp(clutch, curve.Evaluate(i), i);
            yield return null;
        }
    }

    void UpdateParameters()
    {
        m_lastGear = m_gear;
        // Scales RPM by the current gear and normalises to 0–100. For example, rpm 3000 in gear 2
        // with maxRpm 6000 and 5 gears gives 6000/30000*100 = 20. Gear 0 gives 0 and reverse gives
        // a negative value.
        float rpmValue = (rpm * m_lastGear) / (engine.maxRpm * engine.gears) * 100f;

        // While moving forward at a speed of at least 0.05, RPM is raised to at least 5, so a
        // rolling truck never sends the lowest value.
        if (rpmValue < MinDrivingRPM && speed >= MinVelocityMagnitudeMovement)
        {
            rpmValue = MinDrivingRPM;
        }

        engineInstance.setParameterByName("RPM", rpmValue);
        engineInstance.setParameterByName("Clutch", clutch);
        engineInstance.setParameterByName("Car Filter", filter);
        surfaceInstance.setParameterByName("Surface", (float)surface);
        // Speed as a fraction of the vehicle's maximum forward speed.
        surfaceInstance.setParameterByName("surface_speed", speed / Vehicle.maxSpeedForward);
    }

    void HandleEngineAudioInput()
    {
        // Prevent audio loops caused by the parameter being 0.
        engineInstance.getPlaybackState(out PLAYBACK_STATE playbackState);
        surfaceInstance.getPlaybackState(out PLAYBACK_STATE surfacePlaybackState);

        // Both instances are restarted only when neither the engine nor the surface instance is
        // starting or playing.
        switch (playbackState)
        {
            case PLAYBACK_STATE.STARTING:
            case PLAYBACK_STATE.PLAYING:
                break;
            default:
                switch (surfacePlaybackState)
                {
                    case PLAYBACK_STATE.STARTING:
                    case PLAYBACK_STATE.PLAYING:
                        break;
                    default:
                        {
                            engineInstance.start();
                            surfaceInstance.start();
                            // Released right after starting, so FMOD frees each instance once it
                            // stops.
                            engineInstance.release();
                            surfaceInstance.release();
                        }
                        break;
                }
                break;
        }
    }

    public void GetSurface()
    {
        RaycastHit hit;
        // Casts 5 units straight down from the truck. If nothing is hit, the last surface is kept.
        if (Physics.Raycast(transform.position, -transform.up, out hit, 5f))
        {
            // Road is checked before wood, and any other hit layer counts as dirt.
            if (hit.collider.gameObject.layer.IsLayerInMask(roadLayer))
            {
                surface = SurfaceType.Road;
            }
            else if (hit.collider.gameObject.layer.IsLayerInMask(woodLayer))
            {
                surface = SurfaceType.Wood;
            }
            else
            {
                surface = SurfaceType.Dirt;
            }
        }
    }
}
