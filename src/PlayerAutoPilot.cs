/*
 * CarScript subclass that moves the player's truck along a node path and turns its visible front
 * wheels toward the current node. On enable it places and turns the truck using the first path
 * node's incoming direction. Each Update runs the base ManualUpdate, then works out the curve
 * angle and the side to steer to, then slerps the steerable wheel transforms. SetStartNode keeps
 * each node's count of bound cars balanced when the start moves.
 */
using Lanmevia;
using UnityEngine;

public class PlayerAutoPilot : CarScript
{
    private readonly float DistanceTillStopSteering = 5;
    private float CurveAngle;
    private float SteeringSide;
    private float PrevSteering;
    private float TotalDistanceBetweenNodes;

    protected override void OnEnable()
    {
        if(Path.Path != null)
        {
            // The truck steps back by one direction vector and faces along it.
            CurrentDirectionVector = Path.Path.Peek().DirectionVectorIn;

            transform.position -= CurrentDirectionVector;

            // Atan returns only -90° to 90°, so 180 is added when z is negative; the direction (0,
            // 0, -1) gives 0 + 180 = 180.
            TotalRotation = (Mathf.Atan(CurrentDirectionVector.x / CurrentDirectionVector.z)) * Mathf.Rad2Deg;

            float start = 0;

            if (CurrentDirectionVector.z < 0)
                start += 180;

            // A zero direction gives 0/0 = NaN, and then the rotation is left as it was.
            if (!(TotalRotation + start).IsNan())
                transform.rotation = Quaternion.Euler(0, TotalRotation + start, 0);
        }
    }

    protected override void Start ()
    {
        base.Start();
    }

    /// <summary>
    /// Sets a new path Path
    /// </summary>
    public void SetPath(VehiclePath path)
    {
        Path = path;
    }

    /// <summary>
    /// Sets a starting AiNode for this vehicle, following this node all nodes will be calculated.
    /// </summary>
    public void SetStartNode(AINode FirstNode)
    {
        // Releases the old start node's count before binding the new one.
        if (StartNode != null)
        {
            StartNode.AmountOfCarsBoundToThisNode--;
        }

        StartNode = FirstNode;
        CurrentNode = StartNode;
        PreviousNode = null;

        transform.position = CurrentNode.transform.position;

        CurrentNode.AmountOfCarsBoundToThisNode++;
    }

    public void SetSteering()
    {
        if(CurrentNode != null && PreviousNode != null)
        {
            TotalDistanceBetweenNodes = Vector3.Distance(CurrentNode.transform.position, PreviousNode.transform.position);
        }

        Vector3 NodeDirectionVector = Vector3.zero;
        if(CurrentNode != null)
        {
            NodeDirectionVector = CurrentNode.DirectionVectorIn;
        }

        if(NodeDirectionVector == Vector3.zero)
        {
            NodeDirectionVector = (CurrentNode.transform.position - transform.position).normalized;
        }

        // For unit vectors, |a - b|² = 2 - 2cos θ, so this gives cos θ; perpendicular vectors give
        // a distance² of 2, a value of 0 and an angle of 90°.
        float CurveValue = (Mathf.Pow(Vector3.Distance(transform.forward, NodeDirectionVector), 2.0f) - 2) / -2;
        CurveAngle = Mathf.Acos(CurveValue) * Mathf.Rad2Deg;

        CalculateSteeringSide();
    }

    public void CalculateSteeringSide()
    {
        Vector3 dirToMovePosition = transform.InverseTransformPoint(CurrentNode.transform.position);
        // Positive local x means the node is to the right, which gives +1.
        SteeringSide = dirToMovePosition.x > 0 ? 1 : -1;
    }

    public void SteerFrontWheels()
    {
        float distFromNodePos = Vector3.Distance(transform.position, CurrentNode.transform.position);

        // Turns the curve angle into degrees per second over the node gap: 90° over 20 units at
        // speed 10 gives 45, clamped later to 35.
        float time = TotalDistanceBetweenNodes / RoadMaxSpeed;
        float distPerSecond = CurveAngle / time;
        float angle = distPerSecond * SteeringSide;

        // At junction nodes the angle shrinks after 40% of the curve; elsewhere it tapers linearly
        // inside 5 units, so 2.5 units halves it.
        if (CurrentNode.ConnectedToJunction && TimeAlongCurve > .4f)
        {
            angle *= (1 - TimeAlongCurve);
        }
        else if (distFromNodePos < DistanceTillStopSteering && DistanceTillStopSteering != 0)
        {
            angle *= distFromNodePos / DistanceTillStopSteering;
        }

        angle = Mathf.Clamp(angle, -35f, 35f);

        if (angle.IsNan())
            angle = 0;

        if (angle != float.NaN && !angle.IsNan() && !float.IsNaN(angle))
        {
            foreach (EVP.WheelData w in Lanmevia.Singleton<GameManager>.Instance.VehicleController.wheelData)
            {
                if (w.wheel.steer)
                {
                    Quaternion previousRot = w.wheel.wheelTransform.localRotation;

                    if (previousRot.eulerAngles.y.IsNan())
                        previousRot = Quaternion.identity;

                    // Moves 20% of the way to the target angle each frame, which smooths the wheel
                    // turn.
                    Quaternion q = Quaternion.Slerp(previousRot, Quaternion.Euler(0, (angle), 0), 0.2f);
                    w.wheel.wheelTransform.localRotation = q;
                }
            }
        }
    }

    public override void ManualUpdate()
    {
        base.ManualUpdate();
        
        // Calculate the gas and the brakes.
        SetSteering();
        // Set the Wheel steering rotation to the specified amount.
        SteerFrontWheels();
    }

    private void Update()
    {
        if (!this.isActiveAndEnabled)
            return;

        ManualUpdate();
    }

    public override void DisableObject()
    {
        // Skipped while quitting, so the manager is not reached during shutdown.
        if (Singleton<AutoPilotManager>.HasInstance && !Singleton<AutoPilotManager>.applicationIsQuitting)
        {
            Singleton<AutoPilotManager>.Instance.DisableAutoPilot();
        }
    }
}
