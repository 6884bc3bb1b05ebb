/*
 * Base for camera behaviours: virtual hooks that take the camera's own transform, a target and an
 * offset, each empty until a subclass overrides it.
 */
using UnityEngine;

public class CameraMode
{
	public float Distance = 10.0f;
	public float Height = 5.0f;
    [Tooltip("Look above the target (Height * this ratio).")]
    public float ViewHeightRatio = 0.5f;

	public virtual void Initialize(Transform self) {
	}

	public virtual void OnEnable(Transform self, Transform target, Vector3 targetOffset) {
	}

	public virtual void Reset(Transform self, Transform target, Vector3 targetOffset) {
	}

	public virtual void Update(Transform self, Transform target, Vector3 targetOffset) {
	}

	public virtual void OnDisable(Transform self, Transform target, Vector3 targetOffset) {
	}
}
