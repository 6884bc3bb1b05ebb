/*
 * Freezes an Animator on enable, including in the editor, so it shows a single still frame of
 * layer 0.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PreviewAnimation : MonoBehaviour
{
    private Animator animatorController;

    void OnEnable()
    {
        // Skipped while LakeExtensions.IsSplittingScene is true.
        if (LakeExtensions.IsSplittingScene) return;
        animatorController = gameObject.GetComponent<Animator>();
        if (animatorController != null)
        {
            animatorController.speed = 0;
            animatorController.Play(0, 0);
            // With speed at 0, this single Update evaluates the pose without moving it forward.
            animatorController.Update(Time.deltaTime);
        }
    }
}
