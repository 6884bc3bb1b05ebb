/*
 * Toggles a GameObject's active state for the span of a timeline clip and can temporarily point
 * PlayerManager's IntroPlayerReference at it. The start state is applied either in OnBehaviourPlay
 * or, when UseFirstFrame is set, in the first ProcessFrame call that sees a non-null object. That
 * first ProcessFrame also records the object's prior activeSelf and sets _firstFrame.
 * OnBehaviourPause applies the end state only once _firstFrame is set, then clears the flag so the
 * next play repeats the sequence.
 */
using Lanmevia;
using UnityEngine;
using UnityEngine.Playables;

public class GameObjectPlayableBehaviour : PlayableBehaviour
{
    private GameObject _object;
    
    private bool _startState;
    private bool _endState;
    private bool _originalState;
    
    private bool        _replaceStreamerTrackingObject;
    private GameObject  _originalStreamerTrackingObject;
    
    /// <summary>
    /// Set by the first ProcessFrame that has an object and cleared in OnBehaviourPause, so a pause
    /// that comes before any processed frame changes nothing.
    /// </summary>
    private bool _firstFrame = false;

    public bool UseFirstFrame;
    
    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        if (_firstFrame == false && _object != null)
        {
            _originalState = _object.gameObject.activeSelf;
            
            _firstFrame = true;
            if (UseFirstFrame == true)
            {
                if (_object == null || !Application.isPlaying)
                {
                    return;
                }
            
                // This is the behaviour when we skip an intro. 
                if (_firstFrame)
                {
                    _originalState = _object.gameObject.activeSelf;
                }
            
                _object.gameObject.SetActive(_startState);
            
                // The reference is replaced only when it already holds a value, so the previous
                // value can be kept in _originalStreamerTrackingObject.
                if (_replaceStreamerTrackingObject && PlayerManager.Instance.IntroPlayerReference.GetValue() != null)
                {
                    _originalStreamerTrackingObject = PlayerManager.Instance.IntroPlayerReference.GetValue();
                    PlayerManager.Instance.IntroPlayerReference.SetValue(_object);
                }
            }
        }
    }

    public void Initialize(GameObject gameObject, bool startEnabled, bool endEnabled, bool streamerObjectReplace, bool useFirstFrame)
    {
        _object                        = gameObject;
        _startState                    = startEnabled;
        _endState                      = endEnabled;
        _replaceStreamerTrackingObject = streamerObjectReplace;
        UseFirstFrame                  = useFirstFrame;
    }

    public override void OnBehaviourPlay(Playable playable, FrameData info)
    {
        // With UseFirstFrame, the start state is applied in ProcessFrame instead, so play does
        // nothing here.
        if (_object == null || !Application.isPlaying || UseFirstFrame == true)
        {
            return;
        }
        
        // This is the behaviour when we skip an intro. 
        if (_firstFrame)
        {
            _originalState = _object.gameObject.activeSelf;
        }
        
        _object.gameObject.SetActive(_startState);
        
        if (_replaceStreamerTrackingObject && PlayerManager.Instance.IntroPlayerReference.GetValue() != null)
        {
            _originalStreamerTrackingObject = PlayerManager.Instance.IntroPlayerReference.GetValue();
            PlayerManager.Instance.IntroPlayerReference.SetValue(_object);
        }
    }

    public override void OnBehaviourPause(Playable playable, FrameData info)
    {
        if (_object == null || _firstFrame == false) // We have to do soft toggle for game saving.
        {
            return;
        }
        
        _object.gameObject.SetActive(_endState);

        // Outside play mode, the object is put back to the state recorded on its first frame, so
        // scrubbing in the editor does not leave it changed.
        if (!Application.isPlaying)
        {
            _object.gameObject.SetActive(_originalState);
        }

        _firstFrame = false;
    }
}
