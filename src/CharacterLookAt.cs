/*
 * Each frame turns the object about its vertical axis toward the main camera, then spins it 180
 * degrees so its forward axis points away from the camera.
 */
using UnityEngine;

public class CharacterLookAt : MonoBehaviour
{

    Transform MainCamera;


    void Update()
    {

        if(MainCamera == null)
        {
            MainCamera = Camera.main.transform;
        }

        Vector3 cameraLookAtPos = MainCamera.position;
        cameraLookAtPos.y = transform.position.y;

        transform.LookAt(cameraLookAtPos);

        transform.Rotate(new Vector3(0, 180, 0));
    }
}
