/*
 * Eases this transform's position and rotation toward Target once per tick of the Unity loop
 * chosen by Type. The other two loop methods do nothing.
 */
using UnityEngine;

public class SimpleFollow : MonoBehaviour
    {
    public enum UpdateMethod
    {
        Update,
        FixedUpdate,
        LateUpdate
    }
    public UpdateMethod Type;

    public Transform Target;
    public float Speed = 1;
    public float RotationSpeed = 1;

    void Update()
    {
        if (Type == UpdateMethod.Update)
        {
            Follow();
        }
    }

    void FixedUpdate()
    {
        if (Type == UpdateMethod.FixedUpdate)
        {
            Follow();
        }
    }

    void LateUpdate()
    {
        if (Type == UpdateMethod.LateUpdate)
        {
            Follow();
        }
    }

    public void Follow()
    {
        // The blend factor is Speed times the frame time. At Speed 1 and 60 fps, each frame covers
        // about 1/60 of the remaining gap, and a factor of 1 or more snaps to the target because
        // Lerp clamps.
        transform.position = Vector3.Lerp(transform.position, Target.position, Speed * Time.deltaTime);
        transform.rotation = Quaternion.Lerp(transform.rotation, Target.rotation, RotationSpeed * Time.deltaTime);
    }
}
