/*
 * Each frame, eases this object's rotation toward its parent's, scaled by RotationDamping times
 * deltaTime.
 */
using UnityEngine;

public class FollowParentRotation : MonoBehaviour
{
	public float RotationDamping = 1f;

	void Update()
	{
		transform.rotation = Quaternion.Slerp(transform.rotation, transform.parent.rotation, RotationDamping * Time.deltaTime);
	}
}
