/*
 * Orbits the camera around a target using the angles OrbitX and OrbitY, which this class sets only
 * in Initialize, from the camera's current rotation. Each Update turns toward the orbit rotation
 * with damping, then slides the camera toward a point Distance away along its own backward
 * direction. That point is measured from a spot above the target at Height times ViewHeightRatio.
 */
using System;
using UnityEngine;
using InControl;
using Lanmevia;

[Serializable]
public class PlayerCameraMouseOrbit : PlayerCameraMode
{

    [Space(5f)]
    public float Damping;
    public float MaxDelta;

    [Space(5f)]
    public float OrbitX;
    public float OrbitY;

    [Space(5f)]
    public float MinVerticalAngle = -10f;
    public float MaxVerticalAngle = 80f;

    [Space(5f)]
    public float HorizontalSpeedController = 80f;
    public float HorizontalSpeedMouse = 40f;

    [Space(5f)]
    public float VerticalSpeedController = 80f;
    public float VerticalSpeedMouse = 20f;

    public override void Initialize(Transform self)
    {
        UpdateOrbitAngles(self);
    }

    void UpdateOrbitAngles(Transform self)
    {
        var euler = self.eulerAngles;

        OrbitX = Extensions.ClampAngle(euler.y, -360, 360);

        float evalue = euler.x;

        // Euler x runs 0..360; values above 180 become negative, so 350 reads as -10, inside the
        // default -10..80 range.
        if (evalue > 180)
            evalue -= 360;

        if (evalue < MinVerticalAngle)
        {
            evalue = MinVerticalAngle;
        }
        else if (evalue > 0 && evalue > MaxVerticalAngle)
        {
            evalue = MaxVerticalAngle;
        }

        OrbitY = evalue;
    }

    public override void Reset(Transform self, Transform target)
    {
        if (target == null)
            return;
    }

    public override void Update(Transform self, Transform target)
    {
        if (target == null)
            return;

        var rotationOrbitY = Quaternion.AngleAxis(Mathf.Clamp(OrbitY, MinVerticalAngle, MaxVerticalAngle), Vector3.right);
        var rotationOrbitX = Quaternion.AngleAxis(OrbitX, Vector3.up);
        var rotationRoll = Quaternion.AngleAxis(0, Vector3.forward);
        var rotation = rotationOrbitX * rotationOrbitY * rotationRoll;

        // The lerp factor uses the smaller of frame and fixed delta; roll is then dropped by
        // rebuilding the rotation from x and y only.
        var fixedRot = Quaternion.LerpUnclamped(self.rotation, rotation, Damping * Mathf.Min(Time.deltaTime, Time.fixedDeltaTime));

        self.rotation = Quaternion.Euler(fixedRot.eulerAngles.x, fixedRot.eulerAngles.y, 0);


        // distance
        Vector3 camPosition = self.position;

        Vector3 targetPosition = target.position + (Vector3.up * ((Height) * ViewHeightRatio));
        Vector3 direction = self.rotation * -Vector3.forward;

        direction.Normalize();

        camPosition = targetPosition + direction * Distance;

        // Skips moving when the computed point is zero, NaN or exactly the player's position;
        // otherwise moves at most MaxDelta units per second.
        if (camPosition != Vector3.zero && !Extensions.IsNan(camPosition))
        {
            if (camPosition != PlayerManager.Instance.PlayerController.transform.position)
                self.position = Vector3.MoveTowards(self.position, camPosition, MaxDelta * Time.deltaTime);
        }
    }
}
