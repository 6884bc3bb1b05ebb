using Cinemachine;
using Lanmevia;
using UnityEngine;

/// <summary>
/// After the updates to how we handle cameras, I noticed that some were failing
/// to activate on their triggers. Instead of fighting this, I decided on adding this
/// script onto the trigger volumes when I switch cameras so they
/// will not fail to switch to the trigger camera.
/// </summary>
public class CinemachineTransitionTrigger : MonoBehaviour
{
    [Tooltip("Camera to use first")]
    public CinemachineVirtualCamera FirstCamera;
    [Tooltip("Camera to switch to first")]
    public CinemachineVirtualCamera SecondCamera;

    int previousPriority;

    void OnTriggerExit(Collider other)
    {
        // Both branches perform the same swap; equal priorities stay unchanged.
        if(FirstCamera.Priority > SecondCamera.Priority)
        {
            previousPriority = SecondCamera.Priority;
            SecondCamera.Priority = FirstCamera.Priority;
            FirstCamera.Priority = previousPriority;
            LogCameraSwitch(FirstCamera, SecondCamera);
        }
        else
        {
            previousPriority = FirstCamera.Priority;
            FirstCamera.Priority = SecondCamera.Priority;
            SecondCamera.Priority = previousPriority;
            LogCameraSwitch(FirstCamera, SecondCamera);
        }
    }

    void LogCameraSwitch(CinemachineVirtualCamera firstCamera, CinemachineVirtualCamera secondCamera)
    {
        if (PlayerManager.Instance.Debugging)
        {
            Debug.Log("Switch cameras -> FirstCamera: " + firstCamera.Name + " (" + firstCamera.Priority + "), SecondCamera: " + secondCamera.Name + " (" + secondCamera.Priority + ")", firstCamera.VirtualCameraGameObject);
        }
    }
}
