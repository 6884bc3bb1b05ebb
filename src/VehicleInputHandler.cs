using UnityEngine;
using UnityEngine.AI;

[RequireComponent(typeof(EVP.VehicleController))]

/// <summary>
/// Translates our PlayerInput into inputs that the EVP.VehicleController can use, so that we can steer our mailtruck.
/// </summary>
public class VehicleInputHandler : MonoBehaviour
{
    public EVP.VehicleController target;//The controller that we apply our inputs to 

    public float SpeedInUnityMeters //Current speed in unity meters, used to evaluate speed
    {
        get
        {
            // Reports 0 until the controller has cached its rigidbody.
            if (target.cachedRigidbody == null)
                return 0;

            return target.cachedRigidbody.velocity.magnitude;
        }
    }

    /// <summary>
    /// 1 m/s is 3.6 km/h and about 2.237 mph; 10 m/s gives 36 km/h or about 22.4 mph.
    /// </summary>
    private const float UNITY_TO_KMPH_RATIO = 3.6f;
    private const float UNITY_TO_MPH_RATIO = 2.237f;

    public float KilometersPerHour => SpeedInUnityMeters * UNITY_TO_KMPH_RATIO;//Our current speed in Km/h 
    public float MilesPerHour => SpeedInUnityMeters * UNITY_TO_MPH_RATIO;//Our current speed in Mi/h 

    private float minSpeed = 0.1f;
    private float minInput = 0.1f;

    bool m_doReset;

    private float forwardInput;
    private float reverseInput;

    private float steerInput;
    public AnimationCurve SteerInputCurve;//Adds a curve to evaluate the steering input, atm used to make it more 'sensitive' when doing slight movements
    /// <summary>
    /// Speed for returning the wheel to default position after making a turn.
    /// </summary>
    public float SteerChangeRate = 5;

    private float handbrakeInput;
    private float throttleInput;
    private float brakeInput;

    
    private UnityEngine.AI.NavMeshObstacle _obstacle;
    [UnityEngine.Serialization.FormerlySerializedAs("layerMask")]
    public LayerMask autoBrakeLayerMask;

    //if we are approaching objects with more then a certain dot(forward difference), we will auto-brake to prevent collision
    public float forcedBrakingDistanceMultiplier = 1;

    private bool isHittingSomething;
    private bool isStuck;

    [Tooltip("Delay before showing reset option when throttling to no effect")]
    [SerializeField]
    private float showResetDelay = 3;
    public LayerMask resetVehicleLayerMask;
    private float timeStampBeforeInput;

    public static bool AllowInput = true;

    private void OnEnable()
    {
        if (target == null)
            target = GameManager.Instance.VehicleController;
        // The truck stood switched off while the player was on foot, so the stuck timer starts
        // again here rather than counting that time as throttling to no effect.
        timeStampBeforeInput = Time.realtimeSinceStartup;
    }

    private void OnDisable()
    {
        if (UserInterfaceManager.HasInstance && !GameManager.applicationIsQuitting)
        {
            UserInterfaceManager.Instance.Hide(UserInterfaceManager.Instance.OptionNegative);
        }
    }

    private void Update()
    {
        if (target == null || InputManager.Instance.PlayerInput == null)
            return;

        // Order matters: stuck detection runs before CacheInput, so it sees last frame's
        // throttleInput. CacheInput then rebuilds the inputs, PreventRoadkill overrides them, and
        // only then are they written to the controller.
        DetectStuckTruck();

        CacheInput();

        PreventRoadkill();

        ApplyInputToTarget();
    }

    private void ApplyInputToTarget()
    {
        // Steering eases toward the curve-mapped input by at most SteerChangeRate per second. At
        // rate 5, a full swing from -1 to 1 takes 0.4 s.
        target.steerInput = Mathf.MoveTowards(target.steerInput, SteerInputCurve.Evaluate(steerInput), SteerChangeRate * Time.deltaTime);
        target.throttleInput = throttleInput;
        target.brakeInput = brakeInput;
        target.handbrakeInput = handbrakeInput;
        if (m_doReset)
        {
            target.ResetVehicle();
            m_doReset = false;
        }
    }

    /// <summary>
    /// Fetched lazily. PreventRoadkill needs its center and size, so this object must have a
    /// NavMeshObstacle.
    /// </summary>
    public NavMeshObstacle Obstacle
    {
        get 
        { 

            if (_obstacle== null)
            {
                _obstacle = GetComponent<NavMeshObstacle>();
            }
                
            return _obstacle; 
        }
    }

    /// <summary>
    /// In order to prevent running over something with the mailtruck, we use a box overlap cast to detect whether we are about to collide
    /// with another object. If an object does come within reach of the truck when moving forward, we will force-slow down the mailtruck 
    /// in order to prevent collision.
    /// </summary>
    private void PreventRoadkill()
    {
        RaycastHit hit;
        // Casts forward when moving forward, or when standing still with throttle over reverse. In
        // every other case it casts backward.
        if (target.Speed > 0 || (target.Speed == 0 && (throttleInput > reverseInput)))
        {
            // The box has the obstacle's size and is aimed half the steer angle off forward. Its
            // length grows with speed: at speed 10 and multiplier 1 it reaches 10.5 units, and it
            // never drops below 0.5.
            if (Physics.BoxCast(transform.position + Obstacle.center, Obstacle.size / 2, Quaternion.AngleAxis(target.SteerAngle / 2, transform.up) * transform.forward, out hit, transform.rotation, Mathf.Abs(target.Speed) * forcedBrakingDistanceMultiplier + 0.5f, (int)autoBrakeLayerMask))
            {
                // Brakes only while actually rolling forward. At a standstill it only cuts forward
                // throttle, and reversing stays possible.
                if (target.Speed > 0)
                    brakeInput = 1;

                throttleInput = Mathf.Min(throttleInput, 0);
                return;
            }
        }
        else
        {
            // Mirror of the forward cast, aimed behind the truck with the steer angle negated.
            if (Physics.BoxCast(transform.position + Obstacle.center, Obstacle.size / 2, Quaternion.AngleAxis(-target.SteerAngle / 2, transform.up) * -transform.forward, out hit, transform.rotation, Mathf.Abs(target.Speed) * forcedBrakingDistanceMultiplier + 0.5f, (int)autoBrakeLayerMask))
            {
                if (target.Speed < 0)
                    brakeInput = 1;

                reverseInput = Mathf.Min(reverseInput, 0);
                // CacheInput may already have set a negative throttle for reversing; this removes
                // it.
                throttleInput = Mathf.Max(throttleInput, 0);
                return;
            }
        }
    }

    private void FixedUpdate()
    {
        // Runs before the physics step's collision callbacks, so the flag only reflects contacts
        // from the latest step.
        isHittingSomething = false;
    }

    private void OnCollisionStay(Collision other)
    {
        isHittingSomething = false;
        ContactPoint[] contactPoints = new ContactPoint[other.contactCount];
        other.GetContacts(contactPoints);

        for (int i = 0; i < other.contactCount; i++)
        {
			

			float dot = Vector3.Dot(transform.forward, other.GetContact(i).normal);
			// A dot beyond ±0.5 means the contact normal lies within 60° of the truck's forward or
			// backward axis. That makes it a front or rear hit; side scrapes don't count.
			if (dot > 0.5f || dot < -0.5f)
			{
				isHittingSomething = true;
				return;
			}


		}
    }

    CustomCameraController m_cameraController;
    private CustomCameraController CameraController
    {
        get
        {
            if (m_cameraController == null)
            {
                m_cameraController = GameManager.Instance.VehicleCameraController;
            }

            return m_cameraController;
        }
    }
    /// <summary>
    /// Checks if the wheels on the mail truck are in contact with the ground, if the player has triggered an input, and the velocity of the
    /// mail truck is roughly 0. If the player is pressing the accellerator, but all other conditions are met except being in contact with the ground,
    /// the wheels will be reported as being stuck. After a while longer of this being the case, the player will be given the option to reset into a safe
    /// position.
    /// </summary>
    private void DetectStuckTruck()
    {
        // While the map is open or opening, the stuck state and the timer are left as they are.
        if (MapBehaviour.IsOpen || MapBehaviour.Instance.IsOpening)
        {
            return;
        }

        // Outside a workday, or whenever the vehicle is not stopped, the stuck state is cleared
        // and the timer restarts.
        if (!(GameManager.Instance.FlowHandler.CurrentState == FlowHandler.State.Workday && EVP.VehicleController.IsStopped))
        {
            isStuck = false;
            UserInterfaceManager.Instance.Hide(UserInterfaceManager.Instance.OptionNegative);
            timeStampBeforeInput = Time.realtimeSinceStartup;
            return;
        }

        // Only driven wheels count. With one or none of them grounded, for example when rolled
        // over, the truck is stuck at once.
        int grounded = 0;
        foreach(var wheel in target.wheels)
        {
            if (wheel.wheelCollider.isGrounded && wheel.drive)
                grounded++;
        }

        if (grounded <= 1)
        {
            isStuck = true;
        }

        //Only apply if wheels are grounded - since rolled-over trucks are considered stuck if not applied
        if (!isStuck)
        {
            // The timer restarts on every frame with zero throttle, so the prompt needs
            // showResetDelay seconds of unbroken throttle (3 by default), or a front or rear hit.
            // Realtime is used, so time scale does not affect it.
            if ((Time.realtimeSinceStartup - timeStampBeforeInput) > showResetDelay || isHittingSomething)
            {
                isStuck = true;
            }
            else if (throttleInput == 0)
            {
                timeStampBeforeInput = Time.realtimeSinceStartup;
            }
        }

        if (isStuck)
        {
            UserInterfaceManager.Instance.ShowUIElementNegative("Reset", ControllerImageLibrary.Instance.FindKeyForInput(InputManager.Instance.PlayerInput.VehiclePlayerActions.ResetVehicle));
            // Fires on release of the reset button, not on press.
            if (InputManager.Instance.PlayerInput.VehiclePlayerActions.ResetVehicle.WasReleased)
            {
                ResetVehicle();
            }
        }
        else
        {
            UserInterfaceManager.Instance.Hide(UserInterfaceManager.Instance.OptionNegative);
        }
    }

    /// <summary>
    /// Resets the truck into an appropriate position and fades to black during teleport.
    /// </summary>
    private void ResetVehicle()
    {
        // The relocation runs inside the fade callback.
        CameraManager.Instance.CameraFadeToBlack(() =>
        {
            AINode foundNode;
            // Needs at least one free node or reset position, otherwise safeTransform is null.
            Transform safeTransform = GetClosestSafeSpace(out foundNode);

            if (foundNode != null)
            {
                Vector3 aiDirection = Vector3.zero;
                // Heads toward the next node, or else toward the first previous node. With
                // neither, the rotation is left unchanged.
                if (foundNode.NextNode != null)
                {
                    aiDirection = foundNode.NextNode.transform.position - foundNode.transform.position;
                }
                else if (foundNode.PreviousNodes.Count > 0)
                {
                    aiDirection = foundNode.PreviousNodes[0].transform.position - foundNode.transform.position;
                }
                if (aiDirection != Vector3.zero)
                {
                    // Keeps the truck's current sense of direction along the lane. If it faced
                    // against the lane, the rotation is turned 180° so the reset does not flip it.
                    if (Vector3.Dot(transform.forward, aiDirection.normalized) >= 0)
                    {
                        transform.rotation = Quaternion.LookRotation(aiDirection, Vector3.up);
                    }
                    else
                    {
                        transform.rotation = Quaternion.LookRotation(aiDirection, Vector3.up) * Quaternion.AngleAxis(180, Vector3.up);
                    }

                }
            }
            else
            {
                if (Vector3.Dot(transform.forward, safeTransform.forward) >= 0)
                {
                    transform.rotation = safeTransform.rotation;
                }
                else
                {
                    transform.rotation = safeTransform.rotation * Quaternion.AngleAxis(180, Vector3.up);
                }
            }

            RaycastHit hit;
            // Searches for ground from 2.5 units above the spot down to 5.5 below it. On a miss,
            // the raw spot is used.
            Ray ray = new Ray(safeTransform.position + Vector3.up * 2.5f, Vector3.down);
            if (Physics.Raycast(ray, out hit, 8, (int)resetVehicleLayerMask))
            {
                transform.position = hit.point;
            }
            else
            {
                transform.position = safeTransform.position;
            }

            // Done after moving the truck so the camera snaps to the new position.
            CameraController.ResetCameraPosition();

            CameraManager.Instance.CameraFadeToBlack(() =>
            {
                CameraManager.Instance.CameraFadeFromBlack(0.6f, null);
            }, 0.1f);
        }, 0.6f);
    }

    /// <summary>
    /// Gets the location of the closet transform that is considered a safe space as well as the node available as a backup.
    /// </summary>
    /// <param name="aiNode"></param>
    /// <returns></returns>
    private Transform GetClosestSafeSpace(out AINode aiNode)
    {
        // Squared distances keep the same ordering without a square root.
        float closestDistance = float.MaxValue;
        Transform closestTransform = null;
        aiNode = null;
        foreach (var node in NodeManager.Instance.AllNodes)
        {
            // Nodes with cars bound to them are never chosen.
            if (node.AmountOfCarsBoundToThisNode > 0)
            {
                continue;
            }

            float sqrMagnitudeDistance = (node.transform.position - this.transform.position).sqrMagnitude;
            if (sqrMagnitudeDistance < closestDistance)
            {
                aiNode = node;
                closestTransform = node.transform;
                closestDistance = sqrMagnitudeDistance;
            }
        }
        // Checked after the nodes with a strict comparison, so a node wins ties. Choosing a reset
        // position clears aiNode, and the rotation then comes from that transform.
        foreach (var postion in AutoPilotManager.Instance.MailtruckResetPositions)
        {
            float sqrMagnitudeDistance = (postion.position - this.transform.position).sqrMagnitude;
            if (sqrMagnitudeDistance < closestDistance)
            {
                aiNode = null;
                closestTransform = postion;
                closestDistance = sqrMagnitudeDistance;
            }
        }
        return closestTransform;
    }

    /// <summary>
    /// Caches the input from the PlayerInput.VehiclePlayerActions component, and converts it into a format
    /// which EVP.VehicleController understands and can use
    /// </summary>
    private void CacheInput()
    {
        throttleInput = 0;
        brakeInput = 0;

        minSpeed = 0.1f;
        minInput = 0.1f;

        // Right minus left; holding both gives 0.
        steerInput = Mathf.Clamp(-InputManager.Instance.PlayerInput.VehiclePlayerActions.SteerAxisLeft.Value + InputManager.Instance.PlayerInput.VehiclePlayerActions.SteerAxisRight.Value, -1.0f, 1.0f);
        handbrakeInput = Mathf.Clamp01(InputManager.Instance.PlayerInput.VehiclePlayerActions.HandbrakeAxis.Value);
        forwardInput = Mathf.Clamp01(InputManager.Instance.PlayerInput.VehiclePlayerActions.ThrottleAxis.Value);
        reverseInput = Mathf.Clamp01(InputManager.Instance.PlayerInput.VehiclePlayerActions.BrakeAxis.Value);

        // Above 0.1 forward speed, the pedals act as throttle and brake. Otherwise the brake pedal
        // above 0.1 reverses with negative throttle. Throttle above 0.1 then brakes while
        // reversing faster than 0.1, and drives forward otherwise. With both pedals under 0.1,
        // there is no throttle or brake.
        if (target.Speed > minSpeed)
        {
            throttleInput = forwardInput;
            brakeInput = reverseInput;
        }
        else
        {
            if (reverseInput > minInput)
            {
                throttleInput = -reverseInput;
                brakeInput = 0;
            }
            else
            {
                if (forwardInput > minInput)
                {
                    if (target.Speed < -minSpeed)
                    {
                        throttleInput = 0;
                        brakeInput = forwardInput;
                    }
                    else
                    {
                        throttleInput = forwardInput;
                        brakeInput = 0;
                    }
                }
            }
        }
    }
}
