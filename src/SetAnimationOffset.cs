/*
 * Gives each instance a random animation offset and playback speed, so that copies of the same
 * animation play out of step.
 */
using UnityEngine;

public class SetAnimationOffset : MonoBehaviour
{
    public Animator animator;

    void OnValidate()
    {
        if (!animator) animator = GetComponent<Animator>();
    }
    void Start()
    {
        if (!animator) return;

        animator.SetFloat("AnimationOffset", Random.value);
        // The float overload includes both ends, so the speed falls between 0.9 and 1.1.
        animator.speed = 1f + Random.Range(-0.1f, 0.1f);
    }
}
