/*
 * Turns a world velocity into local forward and turn parameters for the Animator, and applies the
 * animator's root motion to the parent object.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
[RequireComponent(typeof(Animator))]
public class AnimalAnimationController : MonoBehaviour
{
    private Animator animator;

    private void Awake()
    {
        animator = GetComponent<Animator>();
    }

    public void Move(Vector3 move, bool fleeing)
    {
        move = transform.InverseTransformDirection(move);

        if (fleeing)
        {
            // When fleeing, forward is raised to at least the full speed, so sideways or backward
            // velocity still plays a forward run.
            move.z = Mathf.Max(move.z, move.magnitude);
        }

        float turnAmount = Mathf.Atan2(move.x, move.z);
        UpdateAnimator(move.z, turnAmount);
    }

    void UpdateAnimator(float forwardAmount, float turnAmount)
    {
        animator.SetFloat("Vertical", forwardAmount, 0.1f, Time.deltaTime);
        animator.SetFloat("Horizontal", turnAmount, 0.5f, Time.deltaTime);
    }

    public void OnAnimatorMove()
    {
        if (animator)
        {
            transform.parent.position += animator.deltaPosition;
            // Keeps only the parent's yaw and adds the animator's rotation delta, which drops any
            // pitch or roll.
            transform.parent.rotation = animator.deltaRotation * Quaternion.Euler(0f, transform.parent.rotation.eulerAngles.y, 0f);
        }
    }
}
