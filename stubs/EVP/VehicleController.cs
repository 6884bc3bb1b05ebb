// Stand-in for Edy's Vehicle Physics (namespace EVP): VehicleController with its inputs, wheels and
// wheel data, plus the members the game added to it. A plain motion model replaces the tire/physics
// solver: throttle speeds the vehicle toward its top speed, brakes slow it, steering turns the
// heading in proportion to speed, and the transform follows.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EVP
{
    [Serializable]
    public class Wheel
    {
        public WheelCollider wheelCollider;
        public Transform wheelTransform;
        public bool steer;
        public bool drive;
    }

    public class WheelData
    {
        public Wheel wheel;
        public WheelCollider collider;
        public Transform transform;
        public float downforce;
        public float angularVelocity;   // rad/s
    }

    public class VehicleController : MonoBehaviour
    {
        // Rates of the motion model (m/s per second at full input).
        const float DriveAcceleration = 5f;
        const float BrakeDeceleration = 10f;
        const float CoastDeceleration = 0.5f;
        // Distance between front and rear axles used to turn the heading.
        const float Wheelbase = 3.5f;
        // Below this speed (m/s) the vehicle counts as stopped.
        const float StoppedSpeed = 0.1f;

        public Wheel[] wheels = new Wheel[0];

        public float maxSpeedForward = 27.78f;
        public float maxSpeedReverse = 12f;
        public float maxSteerAngle = 35f;

        public float centerOfMassPosition = 0.5f;
        public float centerOfMassHeightOffset = -0.4f;
        public float tireFriction = 1f;
        public float tireFrictionBalance = 0.5f;
        public float antiRoll = 0.2f;
        public float rollingResistance = 0.05f;

        public bool processContacts;
        public bool computeExtendedTireData;

        public float steerInput;       // -1..1
        public float throttleInput;    // -1..1 (negative drives in reverse)
        public float brakeInput;       // 0..1
        public float handbrakeInput;   // 0..1

        public Action onImpact;
        public Vector3 localImpactVelocity;

        public Rigidbody cachedRigidbody { get; private set; }
        public WheelData[] wheelData { get; private set; } = new WheelData[0];

        // Enabled controllers; the last one enabled is the vehicle being driven.
        static readonly List<VehicleController> enabledControllers = new List<VehicleController>();

        float speed;

        /// <summary>True when the vehicle being driven (the last enabled) is at rest, or none is enabled.</summary>
        public static bool IsStopped =>
            enabledControllers.Count == 0 || Mathf.Abs(enabledControllers[enabledControllers.Count - 1].speed) < StoppedSpeed;

        /// <summary>Signed forward speed in m/s (negative when reversing).</summary>
        public float Speed => speed;
        public float SpeedKMPH => speed * 3.6f;
        /// <summary>Speed as a percentage of maxSpeedForward (negative when reversing).</summary>
        public float SpeedAsPercentage => maxSpeedForward > 0f ? speed / maxSpeedForward * 100f : 0f;
        public float MaxSpeedForward => maxSpeedForward;
        /// <summary>Current steering angle of the steered wheels in degrees.</summary>
        public float SteerAngle => steerInput * maxSteerAngle;

        // The game's VehicleAudioControllerFMOD lives in the game assembly, which this one cannot
        // name, so the reference is dynamic. Assign it, or the component of that name on this object
        // or its children is used.
        Component audioController;
        public dynamic AudioController
        {
            get
            {
                if (audioController == null)
                {
                    foreach (MonoBehaviour mb in GetComponentsInChildren<MonoBehaviour>(true))
                    {
                        if (mb.GetType().Name == "VehicleAudioControllerFMOD")
                        {
                            audioController = mb;
                            break;
                        }
                    }
                }
                return audioController;
            }
            set { audioController = (Component)value; }
        }

        void OnEnable()
        {
            cachedRigidbody = GetComponent<Rigidbody>();
            wheelData = new WheelData[wheels.Length];
            for (int i = 0; i < wheels.Length; i++)
            {
                wheelData[i] = new WheelData
                {
                    wheel = wheels[i],
                    collider = wheels[i].wheelCollider,
                    transform = wheels[i].wheelTransform,
                };
            }
            enabledControllers.Remove(this);
            enabledControllers.Add(this);
        }

        void OnDisable()
        {
            enabledControllers.Remove(this);
        }

        void FixedUpdate()
        {
            steerInput = Mathf.Clamp(steerInput, -1f, 1f);
            throttleInput = Mathf.Clamp(throttleInput, -1f, 1f);
            brakeInput = Mathf.Clamp01(brakeInput);
            handbrakeInput = Mathf.Clamp01(handbrakeInput);

            float dt = Time.fixedDeltaTime;

            // A kinematic body is held in place by the game.
            if (cachedRigidbody != null && cachedRigidbody.isKinematic)
            {
                speed = 0f;
            }
            else
            {
                // The speed is the body's: whatever sets its velocity (a teleport stopping it) sets the speed.
                if (cachedRigidbody != null)
                    speed = Vector3.Dot(cachedRigidbody.velocity, transform.forward);
                if (throttleInput > 0f)
                    speed = Mathf.MoveTowards(speed, maxSpeedForward, DriveAcceleration * throttleInput * dt);
                else if (throttleInput < 0f)
                    speed = Mathf.MoveTowards(speed, -maxSpeedReverse, DriveAcceleration * -throttleInput * dt);
                else
                    speed = Mathf.MoveTowards(speed, 0f, CoastDeceleration * dt);

                float braking = Mathf.Max(brakeInput, handbrakeInput);
                if (braking > 0f)
                    speed = Mathf.MoveTowards(speed, 0f, BrakeDeceleration * braking * dt);

                // Bicycle model: yaw rate = speed * tan(steer angle) / wheelbase (rad/s).
                float yawRate = speed * Mathf.Tan(SteerAngle * Mathf.Deg2Rad) / Wheelbase;
                Vector3 velocity = transform.forward * speed;
                if (cachedRigidbody != null)
                {
                    // The body's own fixed step moves the transform. The wheels carry the weight, so
                    // what gravity adds in that step is taken out here.
                    cachedRigidbody.velocity = cachedRigidbody.useGravity ? velocity - Physics.gravity * dt : velocity;
                    cachedRigidbody.angularVelocity = Vector3.up * yawRate;
                }
                else
                {
                    transform.rotation = Quaternion.AngleAxis(yawRate * dt * Mathf.Rad2Deg, Vector3.up) * transform.rotation;
                    transform.position += velocity * dt;
                }
            }

            float weightShare = wheelData.Length > 0 && cachedRigidbody != null ? cachedRigidbody.mass * Physics.gravity.magnitude / wheelData.Length : 0f;
            foreach (WheelData wd in wheelData)
            {
                float radius = wd.collider != null && wd.collider.radius > 0f ? wd.collider.radius : 0.5f;
                wd.angularVelocity = speed / radius;
                wd.downforce = weightShare;
            }
        }

        void OnCollisionEnter(Collision collision)
        {
            if (!processContacts)
                return;
            localImpactVelocity = transform.InverseTransformDirection(collision.relativeVelocity);
            onImpact?.Invoke();
        }

        /// <summary>Slope of the vehicle's heading in degrees (positive uphill).</summary>
        public float GetSurfaceGradient()
        {
            return Mathf.Asin(Mathf.Clamp(transform.forward.y, -1f, 1f)) * Mathf.Rad2Deg;
        }

        /// <summary>Brings the vehicle to rest, upright on its current heading.</summary>
        public void ResetVehicle()
        {
            speed = 0f;
            transform.rotation = Quaternion.Euler(0f, transform.eulerAngles.y, 0f);
            if (cachedRigidbody != null && !cachedRigidbody.isKinematic)
            {
                cachedRigidbody.velocity = Vector3.zero;
                cachedRigidbody.angularVelocity = Vector3.zero;
            }
        }
    }

    public class VehicleTelemetry : MonoBehaviour
    {
    }
}
