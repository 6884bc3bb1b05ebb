/*
 * Stops the attached timeline as soon as the camera manager reports a new active virtual camera
 * that is not one of this object's descendants. On enable it walks the child hierarchy recursively
 * and records each descendant carrying a CinemachineVirtualCamera; on disable it unsubscribes and
 * clears that list, so enabling again rebuilds it. Cameras that are not CinemachineVirtualCamera
 * are ignored.
 */
using Cinemachine;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;

[RequireComponent(typeof(PlayableDirector))]
public class StopTimelineListener : MonoBehaviour
{
    private PlayableDirector _timeline;
    private PlayableDirector Timeline
    {
        get
        {
            if (_timeline == null)
            {
                _timeline = GetComponent<PlayableDirector>();
            }
            return _timeline;
        }
    }


    List<GameObject> timelineCameras = new List<GameObject>();
    private void OnEnable()
    {
        CameraManager.OnActiveCameraChanged += OnActiveCameraChanged;
        GetChildrenCameras(gameObject);
    }

    /// <summary>
    /// Depth-first over descendants only; a camera on this object itself is never added, so
    /// activating it would stop the timeline.
    /// </summary>
    private void GetChildrenCameras(GameObject obj)
    {
        if(obj == null)
        {
            return;
        }
        
        foreach (Transform transform in obj.transform)
        {
            if (transform == null)
                continue;

            if (transform.GetComponent<CinemachineVirtualCamera>() != null)
            {
                timelineCameras.Add(transform.gameObject);
            }
            GetChildrenCameras(transform.gameObject);
        }
    }

    private void OnDisable()
    {
        CameraManager.OnActiveCameraChanged -= OnActiveCameraChanged;
        timelineCameras.Clear();
    }

    private void OnActiveCameraChanged(ICinemachineCamera camera)
    {
        CinemachineVirtualCamera changedCamera = camera as CinemachineVirtualCamera;
        if (changedCamera == null || changedCamera.VirtualCameraGameObject == null)
            return;

        // A linear search of the list; any other virtual camera becoming active stops playback.
        if (!timelineCameras.Contains(changedCamera.VirtualCameraGameObject))
        {
            Timeline.Stop();
        }
    }
}
