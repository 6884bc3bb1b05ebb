/*
 * Base for camera behaviours: each virtual hook takes the camera transform, and all but Initialize
 * take a target; none does anything unless a subclass overrides it.
 */
using UnityEngine;

public class PlayerCameraMode
{
    public float Height;
    public float Distance = 10f;
    public float ViewHeightRatio = 0.5f;

    public virtual void Initialize(Transform self)
    {
    }

    public virtual void OnEnable(Transform self, Transform target)
    {
    }

    public virtual void Reset(Transform self, Transform target)
    {
    }

    public virtual void Update(Transform self, Transform target)
    {
    }

    public virtual void OnDisable(Transform self, Transform target)
    {
    }
}
