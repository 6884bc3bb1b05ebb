/*
 * Rotates this transform in world space from the camera input actions, but only while the last
 * input came from a device binding or the right mouse button is held.
 */
using InControl;
using UnityEngine;

[DisallowMultipleComponent]
public class RotateObject: MonoBehaviour
{
    public Transform Pivot;
    public float RotationSpeed = 100f;
    public bool RotateAroundPivot = true;

    void OnEnable()
    {
        if (Pivot == null)
        {
            Pivot = transform.parent;
        }
    }

    private void Update()
    {
        if (gameObject.activeInHierarchy)
        {
            if (InputManager.Instance.PlayerInput.RebindingActions.LastInputType == BindingSourceType.DeviceBindingSource || Input.GetMouseButton(1))
            {
                float x = (InputManager.Instance.PlayerInput.CameraPlayerActions.CameraVertical).Value * RotationSpeed * Time.deltaTime;
                // Horizontal input is negated here and again in UpdateRotation, so the world Y
                // turn keeps the input's sign; vertical input turns the object about world X.
                float y = -((InputManager.Instance.PlayerInput.CameraPlayerActions.CameraHorizontal).Value * RotationSpeed * Time.deltaTime);
                UpdateRotation(x, y);
            }
        }
    }

    public void UpdateRotation(float x, float y)
    {
        // Apply rotation
        transform.Rotate(x, -y, 0, Space.World);
    }
}
