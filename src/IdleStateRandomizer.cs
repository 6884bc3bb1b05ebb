/*
 * On entering the state, writes a random "IdleIndex" for the animator to choose between idle
 * variants.
 */
using UnityEngine;

public class IdleStateRandomizer : StateMachineBehaviour
{
	[SerializeField]
	private int IdleStateTransitionsAmount = 1;
	
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
		// The integer overload excludes the upper bound: an amount of 3 yields 0, 1 or 2, and an
		// amount of 1 always yields 0.
		animator.SetInteger("IdleIndex", Random.Range(0, IdleStateTransitionsAmount));
	}
}
