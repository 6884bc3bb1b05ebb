/*
 * Copies a WheelCollider's world pose onto this transform so a visible wheel tracks the physics
 * wheel. Only the update callback matching mode does any work.
 */
using UnityEngine;

public class FollowWheelCollider : MonoBehaviour
{
	public WheelCollider PhysicsWheel;
	public UpdateMode mode = UpdateMode.FixedUpdate;

	void FixedUpdate()
	{
		if (mode == UpdateMode.FixedUpdate)
		{
			UpdateWheelTransform();
		}
	}

	void LateUpdate()
	{
		if (mode == UpdateMode.LateUpdate)
		{
			UpdateWheelTransform();
		}
	}

	void Update()
	{
		if (mode == UpdateMode.Update)
		{
			UpdateWheelTransform();
		}
	}

	void UpdateWheelTransform()
	{
		Vector3 worldPosition;
		Quaternion worldRotation;

		// Unity returns the pose with suspension travel and wheel spin already applied.
		PhysicsWheel.GetWorldPose(out worldPosition, out worldRotation);

		transform.position = worldPosition;
		transform.rotation = worldRotation;
	}
}
