/*
 * Turns the character rig around Y while a named layer-0 transition is running, and copies the
 * result into the animator's root rotation.
 */
using UnityEngine;
using UnityEngine.Animations;

public class PlayerResetAnimTransform : StateMachineBehaviour
{
    public float yRotation;
    public bool reverseRotation;
    public string transitionName;

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        GameObject characterRig = animator.gameObject;

        if (animator.GetAnimatorTransitionInfo(0).IsName(transitionName))
        {
            // Spreads yRotation across the transition: with 90 degrees, a 0.5 s duration and a
            // 0.02 s frame, each frame turns 3.6 degrees, which adds up to roughly 90 over the
            // transition.
            float _yRotation = yRotation * (Time.deltaTime / animator.GetAnimatorTransitionInfo(0).duration);

            if (reverseRotation)
            {
                _yRotation *= -1.0f;
            }

            characterRig.transform.Rotate(0, _yRotation, 0);
            // Copied back so the animator's root rotation matches the rotated transform.
            animator.rootRotation = characterRig.transform.rotation;
        }

        base.OnStateUpdate(animator, stateInfo, layerIndex);
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex, UnityEngine.Animations.AnimatorControllerPlayable controller)
    {
        GameObject characterRig = animator.gameObject;

        // On exit the full yRotation is applied once more, and reverseRotation is not taken into
        // account here.
        characterRig.transform.Rotate(0, yRotation, 0);
        animator.rootRotation = characterRig.transform.rotation;
    }
}
