/*
 * Chases a target from behind. Each Update estimates the target's horizontal travel direction from
 * its frame-to-frame movement and eases a yaw angle and a height toward it. It then moves the
 * camera toward a point Distance from a pivot above the target and turns the camera to face that
 * pivot. Reset must run before Update to seed the last position, angle and height, and the
 * controller calls it whenever this mode becomes active.
 */
using Lanmevia;
using UnityEngine;

[System.Serializable]
public class CameraSmoothFollow : CameraMode
{
	[Space(5)]
	public float HeightDamping = 2.0f;

	public float FollowDamping = 3.0f;

	public float RotationDamping = 3.0f;

	public float VelocityDamping = 5.0f;

	public float MaxDegreesDelta = 10.0f;

	public Rigidbody targetRigidbody;

	private Vector3 smoothLastPosition = Vector3.zero;

	private Vector3 smoothVelocity = Vector3.zero;

	private float smoothTargetAngle;

	private float rotationAngle;

	private float selfHeight;

	[HideInInspector]
	public bool FollowVelocity = true;

	[HideInInspector]
	public bool IgnoreBackwards = false;

	[Tooltip("Velocity (magnitude) after which we would assume the vehicle driving backwards, and toggle follow velocity off to prevent the camera from rotating")]
	public float IgnoreBackwardsVelocity = 1f;

	public override void Reset(Transform self, Transform target, Vector3 targetOffset)
	{
		if (target == null)
			return;

		smoothLastPosition = target.position + targetOffset;
		smoothVelocity = Vector3.zero;
		smoothTargetAngle = target.eulerAngles.y;
		rotationAngle = self.eulerAngles.y;
		selfHeight = self.position.y;
	}

	public override void Update(Transform self, Transform target, Vector3 targetOffset)
	{
		if (target == null || GameManager.IsGamePaused)
            return;

        if (targetRigidbody == null)
        {
            targetRigidbody = Singleton<GameManager>.Instance.VehicleController.cachedRigidbody;
        }

		// The ForwardOnly preference sets IgnoreBackwards, so the camera always uses the target's
		// heading. Otherwise the heading is used only while the rigidbody moves backwards, along
		// its -forward axis, faster than IgnoreBackwardsVelocity.
		if (IgnoreBackwards)
        {
            FollowVelocity = false;
        }
        else if (Vector3.Dot(targetRigidbody.velocity, -targetRigidbody.transform.forward) > IgnoreBackwardsVelocity)
        {
            FollowVelocity = false;
        }
        else
        {
            FollowVelocity = true;
        }


        // Velocity comes from the position change per frame. It is flattened to the horizontal
        // plane so that climbing or falling does not tilt the heading.
        Vector3 smoothMoveVelocity = (target.position + targetOffset - smoothLastPosition) / Time.deltaTime;
		smoothLastPosition = target.position + targetOffset;
		smoothMoveVelocity.y = 0;
		// Below 1 unit per second the smoothed velocity and angle keep their last values, so a
		// nearly still target leaves the previous heading in place.
		if (smoothMoveVelocity.magnitude > 1)
		{
			smoothVelocity = Vector3.Lerp(smoothVelocity, smoothMoveVelocity, VelocityDamping * Time.deltaTime);
			// Atan2(x, z) measures yaw from +Z, so a velocity of (1, 0, 0) gives 90 degrees.
			smoothTargetAngle = Mathf.Atan2(smoothVelocity.x, smoothVelocity.z) * Mathf.Rad2Deg;
		}

		if (!FollowVelocity)
			smoothTargetAngle = target.eulerAngles.y;

		float wantedHeight = target.position.y + targetOffset.y + Height;

        if (float.IsNaN(smoothTargetAngle))
            smoothTargetAngle = target.eulerAngles.y;

        if (float.IsNaN(rotationAngle))
        {
            rotationAngle = smoothTargetAngle;
        }

        // LerpAngle takes the short way around, so easing from 350 to 10 passes through 0 rather
        // than through 180.
        rotationAngle = Mathf.LerpAngle(rotationAngle, smoothTargetAngle, RotationDamping * Time.deltaTime);
		selfHeight = Mathf.Lerp(selfHeight, wantedHeight, HeightDamping * Time.deltaTime);

		Quaternion rotation = Quaternion.Euler(0f, rotationAngle, 0f);
		Vector3 p = target.position + targetOffset;
		// The desired spot is Distance behind the target along the smoothed yaw, at the smoothed
		// height.
		Vector3 to = p - (rotation * Vector3.forward * Distance);
		to.y = selfHeight;

		Vector3 p2 = target.position + targetOffset + Vector3.up * Height * ViewHeightRatio;
		Vector3 pivot = p2;
		// Re-projects that spot onto a sphere of radius Distance around the raised pivot, so a
		// change in height swings the camera up or down instead of changing how far away it is.
		Vector3 pivotToCamera = to - p2;
		Vector3 normalized = pivotToCamera.normalized;
		to = (pivot + normalized * Distance);

		if (to != Vector3.zero && !to.IsNan())
		{
			// MoveTowards caps travel at FollowDamping units per second, for example 3 * 0.016 =
			// 0.048 units in a 16 ms frame.
			self.position = Vector3.MoveTowards(self.position, to, FollowDamping * Time.deltaTime);
		}

		if (p2 != Vector3.zero && !p2.IsNan())
		{
			// Faces the pivot with roll removed, turning at most MaxDegreesDelta degrees per
			// second.
			var lookatRotation = Quaternion.LookRotation(p2 - self.position, Vector3.up);
			lookatRotation = Quaternion.Euler(lookatRotation.eulerAngles.x, lookatRotation.eulerAngles.y, 0);
			self.rotation = Quaternion.RotateTowards(self.rotation, lookatRotation, MaxDegreesDelta * Time.deltaTime);
		}
	}
}
