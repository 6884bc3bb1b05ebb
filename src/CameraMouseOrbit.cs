/*
 * Orbits the camera around a target at a fixed Distance, steered by yaw and pitch angles (OrbitX,
 * OrbitY) that the caller writes each frame. Initialize reads the angles from the current
 * rotation, and OnEnable makes the yaw relative to the target's heading. Update then eases the
 * rotation toward those angles in the target's yaw frame and places the camera behind a pivot
 * above the target.
 */
using Lanmevia;
using UnityEngine;

[System.Serializable]
public class CameraMouseOrbit : CameraMode
{
	[Space(5)]
	public float MinVerticalAngle = -10.0f;
	public float MaxVerticalAngle = 80.0f;
	[Space(5)]
	public float HorizontalSpeedController = 5.0f;
	public float HorizontalSpeedMouse = 5.0f;
	[Space(5)]
	public float VerticalSpeedController = 2.5f;
	public float VerticalSpeedMouse = 2.5f;

	[Space(5)]
    [SerializeField]
	float orbitDamping = 4.0f;
    [SerializeField]
    float maxDelta = 0.0f;

	[Space(5)]
	public float OrbitX = 0.0f;
	public float OrbitY = 0.0f;

	public override void Initialize(Transform self)
	{
		UpdateOrbitAngles(self);
	}

	void UpdateOrbitAngles(Transform self)
	{
		var angles = self.rotation.eulerAngles;

		OrbitX = Extensions.WrapAngle(angles.y);
		OrbitY = Extensions.ClampAngle(Extensions.WrapAngle(angles.x), MinVerticalAngle, MaxVerticalAngle);
	}

	public override void Reset(Transform self, Transform target, Vector3 targetOffset)
	{
		if (target == null)
            return;
	}

	public override void OnEnable(Transform self, Transform target, Vector3 targetOffset)
	{
		// Stores the yaw relative to the target, because Update adds the target's yaw back when it
		// builds the final rotation.
		if (target != null)
			OrbitX -= target.rotation.eulerAngles.y;
	}
    
	public override void Update(Transform self, Transform target, Vector3 targetOffset)
	{
		if (target == null)
			return;

		float clampedOrbitY = Mathf.Clamp(OrbitY, MinVerticalAngle, MaxVerticalAngle);

        // Removes the target's yaw from the current rotation so the blending below works in the
        // target-relative frame. The final assignment adds that yaw back and drops roll.
        self.rotation = Quaternion.Euler(self.rotation.eulerAngles.x, self.eulerAngles.y - target.eulerAngles.y, self.eulerAngles.z);
        Quaternion orbitRotation = Quaternion.Lerp(self.rotation, Quaternion.Euler(clampedOrbitY, OrbitX, 0f), orbitDamping * Time.deltaTime);
        // The Slerp factor is maxDelta * deltaTime, so with maxDelta at its default of 0 the
        // result equals the current rotation and the orbit angles have no effect until maxDelta is
        // raised.
        Quaternion rotatedOrbitRotation = Quaternion.Slerp(self.rotation, orbitRotation, maxDelta * Time.deltaTime);		
        self.rotation = Quaternion.Euler(rotatedOrbitRotation.eulerAngles.x, rotatedOrbitRotation.eulerAngles.y + target.rotation.eulerAngles.y, 0f);

		Vector3 pos = self.position;
		Vector3 pivot = target.position + targetOffset + Vector3.up * Height * ViewHeightRatio;
        // Rotating -forward by the camera rotation gives the direction from the pivot back to the
        // camera. With Distance 10 the camera sits 10 units behind the pivot along its view axis.
        Vector3 pivotToCamera = self.rotation * -Vector3.forward;
		pos = pivot + pivotToCamera * Distance;
        // Skips the move when the result is the zero vector or when IsNan reports it as invalid.
        if (pos != Vector3.zero && !pos.IsNan())
            self.position = pos;
    }

	public Vector3 GetAdjustedPosition(Transform self, Transform target)
	{
		Vector3 forward = self.position;
		Vector3 pivot = target.position + Vector3.up * Height * ViewHeightRatio;
		Vector3 pivotToCamera = target.rotation * -Vector3.forward;
		return pivot + pivotToCamera * Distance;
	}
}
