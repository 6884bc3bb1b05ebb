/*
 * Starts the Animator after a random delay on each enable, and lets SetNewRandomChoice write a
 * random Behaviour integer to it.
 */
using System.Collections;
using UnityEngine;

public class KittyAnimationController : MonoBehaviour
{
    Animator mAnimator;

    private Animator Animator
    {
        get 
        {
            if (mAnimator == null)
                mAnimator = GetComponent<Animator>();
            return mAnimator;
        }
    }

    public void OnEnable()
    {
        Animator.enabled = false;
        // Integer Random.Range excludes its maximum, so the delay is a whole number from 0 to 5
        // seconds.
        StartCoroutine(StartAnimationAfterSeconds(UnityEngine.Random.Range(0, 6)));
    }

    IEnumerator StartAnimationAfterSeconds(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        Animator.enabled = true;
    }

    public void SetNewRandomChoice()
    {
        Animator.SetInteger("Behaviour", MakeChoice());
    }

    private int MakeChoice()
    {
        // The upper bound 2 is excluded, so the choice is 0 or 1.
        return UnityEngine.Random.Range(0, 2);
    }
}
