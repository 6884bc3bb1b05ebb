/*
 * Sets every listed virtual camera's priority to zero whenever the game manager raises its
 * conversation-end event, which is subscribed once in Start.
 */
using Cinemachine;
using Lanmevia;
using System.Collections.Generic;
using UnityEngine;

public class TestCameraReset : MonoBehaviour
{
    public List<CinemachineVirtualCamera> Cameras;
    // Start is called before the first frame update
    void Start()
    {
        Singleton<GameManager>.Instance.OnConversationEnd.AddListener(ResetCameras);
    }

    public void ResetCameras()
    {
        foreach (var cam in Cameras)
        {
            cam.Priority = 0;
        }
    }
}
