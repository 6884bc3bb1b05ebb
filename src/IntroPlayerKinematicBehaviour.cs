/*
 * Timeline behaviour that sets the player controller's enabled flag to the value from Initialize.
 * Without UseFirstFrame this happens in OnBehaviourPlay. With UseFirstFrame, ProcessFrame applies
 * it instead, and also puts the player camera on top of its priority subqueue when enabling, or
 * sets its priority to 0 when disabling.
 */
using Lanmevia;
using UnityEngine;
using UnityEngine.Playables;

public class IntroPlayerKinematicBehaviour : PlayableBehaviour {
    bool _enabled;
    bool _original = false;
    bool _firstFrame = false;
    public bool UseFirstFrame = false;

    public override void ProcessFrame(Playable playable, FrameData info, object playerData) {
        if (!_firstFrame) {
            _firstFrame = true;
            _original = PlayerManager.Instance.PlayerController.enabled;
			
			if (UseFirstFrame) {
				// In play mode, OnBehaviourPlay clears _firstFrame again, so while UseFirstFrame
				// is set this block repeats on every processed frame.
				OnBehaviourPlay(playable, info);
				
				// Make sure the player is able to move for when they clicked skip
				PlayerManager.Instance.PlayerController.enabled = _enabled;
				if (_enabled == true) {
                    GameManager.Instance.PlayerCamera.MoveToTopOfPrioritySubqueue();
				}
				else {
					GameManager.Instance.PlayerCamera.Priority = 0;
				}
			}
            
        }
    }

    public void Initialize(bool setKinematic, bool useFirstFrame) {
        _enabled = setKinematic;
        UseFirstFrame = useFirstFrame;
    }

    public override void OnBehaviourPlay(Playable playable, FrameData info) {
        if (!Application.isPlaying)
            return;

        if (_firstFrame || !UseFirstFrame) {
            PlayerManager.Instance.PlayerController.enabled = _enabled;
        }

        _firstFrame = false;
    }

    public override void OnBehaviourPause(Playable playable, FrameData info) {
        _firstFrame = false;
    }
}
