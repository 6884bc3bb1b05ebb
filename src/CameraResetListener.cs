using Cinemachine;
using UnityEngine;

/// <summary>
/// This script will allow us to force all camera priority of ourselves to 0 (or some other
/// priority we define here). This helps us with our cutscenes because we want our cutscene
/// cameras to become active but we want that priority to reset when done. This is also
/// probably better than cache priority values and reassigning them when done as it is possible
/// for some camera priorities to be duplicates.
/// </summary>
public class CameraResetListener : MonoBehaviour
{
    [SerializeField] private bool debugging = false;

    CinemachineVirtualCamera _camera;

    CinemachineVirtualCamera Camera
    {
        get
        {
            if (_camera == null)
            {
                _camera = GetComponent<CinemachineVirtualCamera>();
            }
            return _camera;
        }
    }

    CinemachineClearShot _clearshot;

    CinemachineClearShot Clearshot
    {
        get
        {
            if (_clearshot == null)
            {
                _clearshot = GetComponentInParent<CinemachineClearShot>();
            }
            return _clearshot;
        }
    }

    private void Awake()
    {
        _clearshot = GetComponentInParent<CinemachineClearShot>();
        _camera = GetComponent<CinemachineVirtualCamera>();
    }

    private void OnEnable()
    {
        CameraManager.OnActiveCameraChanged += OnActiveCameraChanged;
    }

    private void OnDisable()
    {
        CameraManager.OnActiveCameraChanged -= OnActiveCameraChanged;
    }


    private void OnActiveCameraChanged(ICinemachineCamera camera)
    {
        // We only want to reset this camera when another camera becomes active.

        if (camera == null || camera.VirtualCameraGameObject == null)
        {
            return;
        }

        if (camera.VirtualCameraGameObject != gameObject)
        {
            // Only acts when something here still holds priority above zero.
            if (Camera != null && Camera.Priority > 0 || (Clearshot != null && Clearshot.Priority > 0))
            {
                // The ClearShot is kept when the newly live camera is the ClearShot itself or one
                // of its direct children.
                if (Clearshot != null && Clearshot.transform != camera.VirtualCameraGameObject.transform && Clearshot.transform != camera.VirtualCameraGameObject.transform.parent)
                {
                    if (debugging)
                    {
                        Debug.Log("reset clearshot " + Clearshot.gameObject.name, Clearshot.gameObject);
                    }
                    Clearshot.Priority = 0;
                }
                if (Camera != null)
                {
                    if (debugging)
                    {
                        Debug.Log("reset camera " + Camera.VirtualCameraGameObject.name, Camera.VirtualCameraGameObject);
                    }
                    Camera.Priority = 0;
                }
            }
        }

        if (debugging && Clearshot)
        {
            Debug.Log("Clearshot Priority: " + Clearshot.Priority);
        }
    }
}
