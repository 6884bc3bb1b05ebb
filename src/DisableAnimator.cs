/*
 * Turns off and then removes an Animator, either when Disable is called or automatically on enable
 * when destroyOnEnable is set.
 */
using Lanmevia;
using PixelCrushers;
using UnityEngine;

public class DisableAnimator : MonoBehaviour
{
    public Animator Animator;
    public bool destroyOnEnable;

    private void OnEnable()
    {
        if (destroyOnEnable)
        {
            Disable();
        }
    }

    public void Disable()
    {
        if (!GameManager.IsGameLoading)
        {
            CameraManager.Instance.CameraFade.alpha = 0f;
        }
        
        if (Animator)
        {
            Animator.StopPlayback();
            Animator.enabled = false;
            // The Animator is removed 0.2 seconds later, and it is already disabled in the
            // meantime.
            Destroy(Animator, 0.2f);
        }
    }
}
