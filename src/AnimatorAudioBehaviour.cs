/*
 * Animator state behaviour that starts or stops an FMOD event on the animated character's
 * CharacterAudioControllerFMOD. The state field decides whether entering or exiting the animator
 * state acts; the other callback does nothing. The behaviour field picks start or stop. The
 * controller is looked up from the animator's GameObject on first need and cached. While none is
 * found, both callbacks do nothing and the lookup repeats on each call.
 */
using UnityEngine;

public class AnimatorAudioBehaviour : StateMachineBehaviour
{
    public enum Behaviour
    {
        Start,
        Stop
    }

    public enum State
    {
        Enter,
        Exit
    }

    private CharacterAudioControllerFMOD AudioController;

    /// <summary>
    /// The legacy string path is marked to migrate into eventReference; only eventReference is
    /// passed to the controller here.
    /// </summary>
    [FMODUnity.EventRef(MigrateTo = nameof(eventReference))]
    public string eventPath;

    public FMODUnity.EventReference eventReference;
    public Behaviour behaviour;
    public State state;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateEnter(animator, stateInfo, layerIndex);
        if (AudioController == null)
            AudioController = animator.GetComponent<CharacterAudioControllerFMOD>();

        if (AudioController != null && state == State.Enter)
        {
            if (behaviour == Behaviour.Start)
                AudioController.StartEvent(eventReference);
            if (behaviour == Behaviour.Stop)
                AudioController.StopEvent(eventReference);
        }
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateExit(animator, stateInfo, layerIndex);
        if (AudioController == null)
            AudioController = animator.GetComponent<CharacterAudioControllerFMOD>();

        if (AudioController != null && state == State.Exit)
        {
            if (behaviour == Behaviour.Start)
                AudioController.StartEvent(eventReference);
            if (behaviour == Behaviour.Stop)
                AudioController.StopEvent(eventReference);
        }
    }
}
