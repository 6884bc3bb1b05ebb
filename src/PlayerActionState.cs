/*
 * Sets the static PlayerMovementController.isDoingAction flag while this animator state is active
 * and clears it on exit.
 */
using UnityEngine;

public class PlayerActionState : StateMachineBehaviour
{
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // The flag is static, so it is shared by every animator that uses this behaviour.
        PlayerMovementController.isDoingAction = true;
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        PlayerMovementController.isDoingAction = false;
    }
}
