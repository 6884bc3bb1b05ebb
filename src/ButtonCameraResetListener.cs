/*
 * Sets a Cinemachine virtual camera's Priority to a configured value each time the camera-reset
 * button broadcasts a click, listening only while enabled.
 */
using Cinemachine;
using Lanmevia;
using UnityEngine;

public class ButtonCameraResetListener : MonoBehaviour
{
    public CinemachineVirtualCamera cinemachineCamera;
    public int Priority;

    private void OnEnable()
    {
        // Subscribes on enable and unsubscribes on disable.
        ButtonCameraResetBroadcaster.OnClicked += SetPriority;
    }

    private void OnDisable()
    {
        ButtonCameraResetBroadcaster.OnClicked -= SetPriority;
    }

    private void OnDestroy()
    {
        // Unsubscribing again here is harmless, because removing a handler that is not attached
        // leaves the event unchanged.
        ButtonCameraResetBroadcaster.OnClicked -= SetPriority;
    }

    private void SetPriority()
    {
        // Logs the camera and the value when PlayerManager's debugging flag is on.
        if (Singleton<PlayerManager>.Instance.Debugging)
        {
            Debug.Log("Set Priority: " + cinemachineCamera.Name + "(" + Priority + ")", cinemachineCamera.VirtualCameraGameObject);
        }
        cinemachineCamera.Priority = Priority;
    }
}
