/*
 * Makes a trailer swing after its truck: each frame its rotation moves toward the truck base's
 * rotation at a rate scaled by the car's speed and by how far apart the two rotations are. The new
 * rotation is computed in Update and written in LateUpdate.
 */
using UnityEngine;

public class AITrailerScript : MonoBehaviour
{
    public GameObject truckBase;
    public CarScript carScript;

    [SerializeField]
    private float rotationSpeed = 0.05f;

    [SerializeField]
    private float angleDifModifier = 2f;
    private Quaternion rotation;

    [SerializeField]
    private Transform HingeTransform;

    [SerializeField]
    private Transform PivotTransform;

    private void OnValidate()
    {
        if (!truckBase)
        {
            truckBase = transform.parent.gameObject;
        }
    }

    private void Awake()
    {
        rotation = transform.rotation;
    }

    private void Update()
    {
        // The step grows with the gap: at FollowSpeed 10, a delta time of 0.02, rotationSpeed
        // 0.05, a 20 degree gap and a modifier of 2, the trailer turns 0.4 degrees this frame.
        rotation = Quaternion.RotateTowards(rotation, truckBase.transform.rotation, carScript.FollowSpeed * Time.deltaTime * rotationSpeed * (Quaternion.Angle(rotation, truckBase.transform.rotation) * angleDifModifier)); 
    }

    private void LateUpdate()
    {
        // Writing the stored rotation after all Update calls replaces any rotation the truck's
        // movement gave the trailer this frame.
        transform.rotation = rotation;
    }
}
