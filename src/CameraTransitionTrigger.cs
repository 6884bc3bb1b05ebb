using Cinemachine;
using Lanmevia;
using UnityEngine;

/// <summary>
/// This is used to switch cinemachine cameras when players enter and exit triggers. This can be used to easily decoupling
/// cameras with colliders that handle switching them.
/// 
/// Here are the modes we currently support for this script.
///     - EnterExit means there should be triggers that are on the _outside_ of collections, not the inside.
///       When a player enters, the camera swaps over to the assigned camera; when the player leaves, the previous
///       camera is restored.
///       
///       Basically, you're just entering and exiting zones. This is ideal for fight areas. You'd put this on the triggers
///       that represent both fights.
///     
///     - Enter is a single switch. The player enters a collider and the camera swaps immediately to whatever
///       is assigned. Great to use for dialogues.
///     
///     - Exit is a single switch that happens when the player leaves the collider.
/// </summary>
[RequireComponent(typeof(Collider))]
public class CameraTransitionTrigger : MonoBehaviour
{
    [Tooltip("Camera to switch to when entering triggers attached to this object.")]
    public CinemachineVirtualCamera Camera;

    CinemachineVirtualCamera previousCamera;
    int previousPriority;
    CinemachineBrain brain;

    [Tooltip("Type of behaviour this trigger should display. See script summary for more information.")]
    public TriggerBehaviour Behaviour;

    void OnEnable()
    {
        brain = GameObject.FindObjectOfType<CinemachineBrain>();
    }

    void SwitchCamera(bool cachePrevious = false)
    {
        //We need to switch the cameras
        var currentCam = brain.ActiveVirtualCamera.VirtualCameraGameObject.GetComponent<CinemachineVirtualCamera>();
        // A live camera without a CinemachineVirtualCamera component counts as priority 0.
        var current = currentCam != null ? currentCam.Priority : 0;

        // Cached before the null checks, so a failed switch can still store a null previous
        // camera.
        if (cachePrevious)
        {
            previousCamera = currentCam;
            previousPriority = current;
        }

        if (currentCam == null || Camera == null)
        {
            Debug.LogError("Camera object was null: " + (currentCam?.ToString()) + ", " + (Camera?.ToString()), gameObject);
        }
        if (currentCam != null && Camera != null)
        {
            if (currentCam.GetCinemachineComponent(CinemachineCore.Stage.Body) == null)
            {
                Debug.LogError("Object of type CinemachineComponentBase is null: " + (currentCam.GetCinemachineComponent(CinemachineCore.Stage.Body)?.ToString()), gameObject);
            }
            // When the outgoing camera runs on a tracked dolly, the target camera gets
            // SetCinemachineTarget, or has its targets refreshed if already present.
            if (currentCam.GetCinemachineComponent(CinemachineCore.Stage.Body) != null && currentCam.GetCinemachineComponent(CinemachineCore.Stage.Body).GetType() == typeof(CinemachineTrackedDolly))
            {
                if (Camera.GetComponent<SetCinemachineTarget>() == null)
                {
                    Camera.gameObject.AddComponent<SetCinemachineTarget>();
                }
                else
                {
                    Camera.GetComponent<SetCinemachineTarget>().SetTargets();
                }
            }

            // Swaps the two priorities, so the assigned camera takes the live one's rank and the
            // old camera drops to the assigned one's.
            currentCam.Priority = Camera.Priority;
            if (PlayerManager.Instance.Debugging)
            {
                Debug.Log("Transition to camera: " + currentCam.Name, currentCam.VirtualCameraGameObject);
            }
            Camera.Priority = current;
            if (PlayerManager.Instance.Debugging)
            {
                Debug.Log("Reset camera: " + Camera.Name, Camera.VirtualCameraGameObject);
            }
        }
    }

    void SwitchPreviousCamera()
    {
        if (previousCamera != null)
        {
            // Undoes the swap: the assigned camera takes the previous camera's current priority,
            // and the previous camera gets its cached value back.
            Camera.Priority = previousCamera.Priority;
            previousCamera.Priority = previousPriority;
            previousCamera = null;
        }
    }

    public void OnTriggerEnter(Collider other)
    {
        // First time entering
        if (previousCamera == null && Behaviour == TriggerBehaviour.EnterExit)
        {
            SwitchCamera(true);
        }
        if (Behaviour == TriggerBehaviour.Enter)
        {
            SwitchCamera();
        }
    }

    private void OnTriggerExit(Collider other)
    {
        // Any collider leaving restores; the colliders are not filtered.
        if (Behaviour == TriggerBehaviour.EnterExit)
        {
            SwitchPreviousCamera();
        }
        if (Behaviour == TriggerBehaviour.Exit)
        {
            SwitchCamera();
        }
    }
}
