/*
 * Timeline behaviour that, in play mode, activates the first-tutorial object when its clip starts
 * playing and deactivates it when the clip pauses or ends. A null object is skipped in both cases.
 */
using UnityEngine;
using UnityEngine.Playables;

public class IntroTransitionToPlayerBehaviour : PlayableBehaviour {
    GameObject _firstTutorialObject;

    public void Initialize(GameObject firstTutorial) {
        _firstTutorialObject = firstTutorial;
    }

    public override void OnBehaviourPlay(Playable playable, FrameData info) {
        if (!Application.isPlaying)
            return;

        StartFirstTutorial();
    }

    public override void OnBehaviourPause(Playable playable, FrameData info) {
        if (!Application.isPlaying)
            return;

        DisableFirstTutorial();
    }

    void StartFirstTutorial() {
        if (_firstTutorialObject != null)
            _firstTutorialObject.SetActive(true);
    }

    void DisableFirstTutorial() {
        if (_firstTutorialObject != null)
            _firstTutorialObject.SetActive(false);
    }
}
