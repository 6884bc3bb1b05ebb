/*
 * Plays an FMOD event for a timeline clip in play mode. One-shot clips fire the event at clip
 * start, either attached to the object or unattached. Otherwise an event instance is created,
 * attached if asked, started and released, then stopped on pause or graph stop, with fade-out or
 * immediately.
 */
using FMODUnity;
using FMOD.Studio;
using UnityEngine;
using UnityEngine.Playables;

[SerializeField]
public class TimelineAudioControllerBehaviour : PlayableBehaviour {
    EventReference FMODEventReference;

    EventInstance audioInstance;
    bool _oneShot;
    bool _playAttachedToVehicle;

    GameObject _object;
    Rigidbody _rigidbody;
    bool _fadeOut;
    STOP_MODE stopMode;

    public void Initialize(GameObject gameObject, EventReference eventReference, bool fadeOut, bool oneShot, bool attached, Rigidbody rigidbody) {
        _object = gameObject;
        _fadeOut = fadeOut;
        _playAttachedToVehicle = attached;
        FMODEventReference = eventReference;
        _oneShot = oneShot;
        _rigidbody = rigidbody;
        // Must be set before CreateAudioInstance below, which stops the new instance with this
        // mode.
        stopMode = _fadeOut ? STOP_MODE.ALLOWFADEOUT : STOP_MODE.IMMEDIATE;

        if (!_oneShot)
            CreateAudioInstance();
    }

    /// <summary>
    /// Does nothing in edit mode, so the handle stays invalid and the later isValid checks skip it.
    /// </summary>
    void CreateAudioInstance() {
        if (Application.isPlaying) {
            audioInstance = RuntimeManager.CreateInstance(FMODEventReference);
            audioInstance.stop(stopMode);

            if (_playAttachedToVehicle)
                RuntimeManager.AttachInstanceToGameObject(audioInstance, _object.transform, _rigidbody);
        }
    }

    public override void OnBehaviourPlay(Playable playable, FrameData info) {
        // A clip with no event assigned, or one in edit mode, plays nothing.
        if (FMODEventReference.IsNull || !Application.isPlaying)
            return;

        if (!_oneShot)
            CreateAudioInstance();

        PlayAudio();
    }

    public override void OnBehaviourPause(Playable playable, FrameData info) {
        // Stopping, releasing and clearing the handle ends the sound when the clip ends or the
        // timeline pauses. Clearing makes isValid false, so a later OnGraphStop skips it.
        if (audioInstance.isValid()) {
            audioInstance.stop(stopMode);
            audioInstance.release();
        }

        audioInstance.clearHandle();
    }

    public override void OnGraphStop(Playable playable) {
        base.OnGraphStop(playable);
        if (audioInstance.isValid()) {
            audioInstance.stop(stopMode);
            audioInstance.clearHandle();
        }
    }

    public void PlayAudio() {
        if (_oneShot) {
            PlayOneShot();
            return;
        }

        PlayInstanced();
    }

    void PlayOneShot() {
        if (_playAttachedToVehicle) {
            RuntimeManager.PlayOneShotAttached(FMODEventReference, _object.gameObject);
            return;
        }

        RuntimeManager.PlayOneShot(FMODEventReference);
    }

    void PlayInstanced() {
        if (audioInstance.isValid()) {
            audioInstance.start();
            // Release right after start lets FMOD free the instance once it finishes. The handle is
            // kept, so a pause or graph stop can still stop this sound.
            audioInstance.release();
        }
    }
}
