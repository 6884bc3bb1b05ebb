/*
 * Animates an AI car's wheels while its main renderer is visible: wheels spin by the distance the
 * car drove and front wheels steer by the change in the car's rotation, both read from the parent
 * CarScript. Wheel size is cached in OnValidate from the first wheel's mesh bounds. Editor-side
 * methods find wheels by child name and create one underside transform per wheel, which they hand
 * to CarScript's four corner fields.
 */
using Lanmevia;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class AIVehicleModel : MonoBehaviour
{
    public List<AIWheelScript> Wheels = new List<AIWheelScript>();
    public List<AIWheelScript> FrontWheels = new List<AIWheelScript>();

    [Tooltip("Used to check visibilty of the car")]
    public MeshRenderer mainRenderer;
    public CarScript VehicleScript
    {
        get
        {
            if (m_vehicleScript == null)
            {
                m_vehicleScript = GetComponentInParent<CarScript>();
            }
            return m_vehicleScript;
        }
    }
    [SerializeField]
    private CarScript m_vehicleScript = null;
    public bool ModelVisible = false;
    public bool RotateWheels = true;
    public bool SteerWheels = true;

    [SerializeField] [HideInInspector]
    private float WheelDiameter = 0;
    [SerializeField] [HideInInspector]
    private float WheelRadius = 0;
    [SerializeField] [HideInInspector]
    private float WheelCircumference = 0;

    public float DegreesWheels = 0;
    public float WheelRotation = 0;
    public float TotalWheelRotation = 0;
    const float SteerVisualAmountFactor = 10f;
    const float MaxSteerDelta = 10f;

    public GameObject UndersidesObject;

    private const string UndersideTag = "Undersides";
    private const string UndersideName = "Underside";
    private const string WheelTag = "Wheel";

    void OnValidate()
    {
        if (Wheels.Count != 0)
        {
            // The first wheel's mesh height serves as the diameter of every wheel; for example,
            // 0.64 gives a circumference of about 2.01.
            WheelDiameter = Wheels[0].GetComponent<MeshRenderer>().bounds.size.y;
            WheelRadius = WheelDiameter / 2f;
            WheelCircumference = WheelRadius * Mathf.PI * 2f;
            // Spinning is turned off when no wheels exist, which also keeps CalculateWheelCycles
            // from dividing by a zero circumference.
            RotateWheels = true;
        }
        else
        {
            RotateWheels = false;
        }

        if (m_vehicleScript == null)
        {
            m_vehicleScript = GetComponentInParent<CarScript>();
        }
    }

    void Update()
    {
        if (mainRenderer)
        {
            // Without a main renderer, ModelVisible keeps whatever value it already had.
            ModelVisible = mainRenderer.isVisible;
        }

        if (ModelVisible && RotateWheels)
        {
            WheelRotation = CalculateWheelCycles();
            // Rotate wheels
            WheelRotation *= 180f; //180 degrees is half a cycle
            TotalWheelRotation += WheelRotation;
            // Steer front wheels
            if (SteerWheels)
            {
                DegreesWheels = SteerFrontWheels();
                if (VehicleScript.TotalRotation + DegreesWheels >= 180f)
                {
                    DegreesWheels -= 360f; //Make sure the wheels don't get stuck in weird rotations
                }
            }
            else
            {
                DegreesWheels = 0f;
            }

            foreach (var wheel in Wheels)
            {
                var _DegreesWheels = FrontWheels.Contains(wheel)? DegreesWheels : 0f;
                wheel.transform.localEulerAngles = new Vector3(TotalWheelRotation, _DegreesWheels, 0f);
            }
        }
    }

    private float CalculateWheelCycles()
    {
        // A parked car adds no spin, whatever its FollowSpeed is.
        var driveDistance = VehicleScript.isParked ? 0 : VehicleScript.FollowSpeed * Time.deltaTime;
        return driveDistance / WheelCircumference;
    }

    private float SteerFrontWheels()
    {
        var previousRotation = VehicleScript.PreviousTotalRotation;
        var delta = VehicleScript.TotalRotation - previousRotation;
        if (delta.IsNan())
        {
            return 0f;
        }
        // A rotation change of 1.5 degrees this frame gives a visual steer angle of 15 degrees.
        return delta * SteerVisualAmountFactor;
    }

    void OnCollisionEnter(Collision collision)
    {
        // Every contact halves the speed, so repeated collisions keep cutting it.
        VehicleScript.FollowSpeed /= 2;
    }

    public void DeleteOldSensors()
    {
        DestroyImmediate(UndersidesObject);
        FrontWheels.Clear();
        Wheels.Clear();
    }

    public void AutoGenerateAISensors()
    {
        FrontWheels.Clear();
        Wheels.Clear();
        // The car's rotation is reset first because underside points are offset straight down in
        // world space, which matches the car's own down only when it is unrotated.
        VehicleScript.transform.eulerAngles = Vector3.zero;
        SetWheels(transform);

        if (Wheels.Count == 0)
        {
            Debug.LogError($"There were no wheels found! Try to name the wheels under the model like this: Wheel{AIWheelScript.WheelTag.Front.Description()}{AIWheelScript.WheelTag.Left.Description()}");
        }

        // Undersides are created only when none exist, so DeleteOldSensors has to run first for
        // them to be regenerated.
        if (UndersidesObject == null)
        {
            GameObject _undersides = new GameObject($"{UndersideTag}");
            _undersides.transform.position = transform.position;
            _undersides.transform.SetParent(VehicleScript.transform);
            UndersidesObject = _undersides;
            CreateUndersides();
        }
    }

    void CreateUndersides()
    {
        foreach (var wheel in Wheels)
        {
            GameObject _Undersides = new GameObject($"{UndersideName}{wheel.Name}");
            if (wheel.Position == AIWheelScript.WheelTag.Front)
            {
                if (wheel.Direction == AIWheelScript.WheelTag.Left)
                {
                    VehicleScript.FrontLeftUnderSide = _Undersides.transform;
                }
                else
                {
                    VehicleScript.FrontRightUnderSide = _Undersides.transform;
                }
            }
            else
            {
                if (wheel.Direction == AIWheelScript.WheelTag.Left)
                {
                    VehicleScript.BackLeftUnderSide = _Undersides.transform;
                }
                else
                {
                    VehicleScript.BackRightUnderSide = _Undersides.transform;
                }
            }

            // Each point sits at the bottom of its wheel, half the wheel mesh's height below its
            // centre. If two wheels map to the same corner, the later one overwrites the corner
            // field.
            _Undersides.transform.position = wheel.transform.position - new Vector3(0, wheel.GetComponentInChildren<MeshRenderer>().bounds.size.y/2f, 0);
            _Undersides.transform.SetParent(UndersidesObject.transform);
        }
    }

    private void SetWheels(Transform WheelLocation)
    {
        // Only direct children are checked at this level. If none is a wheel, each child is
        // searched in turn, and because Wheels is shared across these calls, a deeper level stops
        // descending once any wheel has been collected.
        foreach (Transform child in WheelLocation)
        {
            if (child.name.Contains(WheelTag))
            {
                var _wheelScript = child.GetOrAddComponent<AIWheelScript>();
                _wheelScript.GenerateTag();
                Wheels.Add(_wheelScript);
                if (_wheelScript.Position == AIWheelScript.WheelTag.Front)
                {
                    FrontWheels.Add(_wheelScript);
                }
                Debug.Log($"Wheel found: Wheel{_wheelScript.Name}");
            }
        }
        if (Wheels.Count == 0)
        {
            foreach (Transform child in WheelLocation)
            {
                SetWheels(child);
            }
            return;
        }
        return;
    }
}
