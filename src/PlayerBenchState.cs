/*
 * Holds the static action and sitting flags on for every frame of the state, and clears them on
 * exit only when resetOnExit is set.
 */
using UnityEngine;

public class PlayerBenchState : StateMachineBehaviour
{
    public bool resetOnExit = false;
    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex, UnityEngine.Animations.AnimatorControllerPlayable controller)
    {
        // Set again on every update, so a state that follows keeps the flags on unless it also has
        // resetOnExit set.
        PlayerMovementController.isDoingAction = true;
        BenchHandler.IsSitting = true;
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (resetOnExit)
        {
            PlayerMovementController.isDoingAction = false;
            BenchHandler.IsSitting = false;
        }
    }
}
