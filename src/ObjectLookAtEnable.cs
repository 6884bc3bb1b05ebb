/*
 * On enable, turns Object, or this transform when Object is unset, to face Target. Nothing happens
 * when Target is unset.
 */
using UnityEngine;

public class ObjectLookAtEnable : MonoBehaviour
{

	public Transform Target;
	public Transform Object;

	void OnEnable()
	{
		if (Target != null)
		{
			if (Object != null)
				Object.LookAt(Target, Vector3.up);
			else
				transform.LookAt(Target);
		}
	}
}
