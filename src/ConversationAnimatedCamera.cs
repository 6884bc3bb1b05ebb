/*
 * Forwards an animation-end event so the conversation controller refreshes its active camera.
 */
using UnityEngine;

public class ConversationAnimatedCamera : MonoBehaviour
{
    public ConversationCameraController ConversationCameraController;

    public void OnAnimationFinished()
    {
        ConversationCameraController.RefreshActiveCamera();
    }
}
