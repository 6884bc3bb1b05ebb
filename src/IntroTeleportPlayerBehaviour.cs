/*
 * Timeline behaviour that, on a clip's first frame with a player present, moves the player
 * controller to the target transform and the static mail truck to the truck target. It also shows
 * the truck and both doors, allows AI car spawning and disposes the intro directors. With
 * ReplaceStreamerTrackingObject set, OnBehaviourPlay also points the intro streaming reference at
 * the player. In edit mode, pausing puts the player back at the position recorded on the first
 * frame.
 */
using Lanmevia;
using UnityEngine;
using UnityEngine.Playables;

public class IntroTeleportPlayerBehaviour : PlayableBehaviour {
    /// <summary>
    /// This is null whenever no PlayerManager exists, which turns ProcessFrame, OnBehaviourPlay and
    /// OnBehaviourPause into no-ops.
    /// </summary>
    GameObject _object { 
        get => Singleton<PlayerManager>.HasInstance ? Singleton<PlayerManager>.Instance.PlayerController.gameObject : null; 
    }

    Transform _target;
    Transform _truckTarget;

    GameObject _doorLeft;
    GameObject _doorRight;

    Vector3 _originalPosition;
    bool _replaceStreamerTrackingObject;
    GameObject _originalStreamerTrackingObject;

    bool _firstFrame=false;
    public bool UseFirstFrame = false;
    public override void ProcessFrame(Playable playable, FrameData info, object playerData) {
        // _firstFrame limits this block to the first processed frame after play or a pause, since
        // OnBehaviourPause clears the flag. The start position is recorded here for the edit-mode
        // restore.
        if (!_firstFrame && _object != null) {
            _originalPosition = _object.gameObject.transform.position;
            _firstFrame = true;
			if(UseFirstFrame)
			{
			// _firstFrame is already true at this point, so OnBehaviourPlay performs the teleport
			// itself. The block below then repeats it, sets the player camera priority to 18 and
			// disables the vehicle camera controller.
			OnBehaviourPlay(playable, info);
            if (Application.isPlaying && !Singleton<PlayerManager>.applicationIsQuitting &&
                    PlayerManager.Instance.PlayerController!=null) {
                    if (_target)
                    {
                    PlayerManager.Instance.PlayerController.transform.position = _target.transform.position;
                    PlayerManager.Instance.PlayerController.transform.rotation = _target.transform.rotation;
                    }
                    PlayerManager.Instance.MailTruckStatic.transform.position = _truckTarget.position;
                    PlayerManager.Instance.MailTruckStatic.transform.rotation = _truckTarget.rotation;
                    PlayerManager.Instance.MailTruckStatic.SetActive(true);
                    AICarManager.AllowSpawningCars = true;
                    _doorLeft.gameObject.SetActive(true);
                    _doorRight.gameObject.SetActive(true);
                    GameManager.Instance.DisposeIntroDirectors();

                    GameManager.Instance.PlayerCamera.Priority = 18;
                    GameManager.Instance.VehicleCameraController.enabled = false;
                }
           }
        }
    }

    public void Initialize(Transform targetPosition, Transform truckTarget, GameObject doorLeft, GameObject doorRight, bool streamerObjectReplace, bool useFirstFrame) {
        _target = targetPosition;
        _truckTarget = truckTarget;
        _doorLeft = doorLeft;
        _doorRight = doorRight;
        _replaceStreamerTrackingObject = streamerObjectReplace;
        UseFirstFrame = useFirstFrame;
    }

    public override void OnBehaviourPlay(Playable playable, FrameData info) {
        if (_object == null || !Application.isPlaying)
            return;

        // When _firstFrame is false, as after a pause, only the streaming swap below runs. The
        // teleport happens when ProcessFrame calls in with the flag set.
        if (_firstFrame) {
            _originalPosition = _object.gameObject.transform.position;
            if (!Singleton<PlayerManager>.applicationIsQuitting &&
                PlayerManager.Instance.PlayerController!=null) {
                    if (_target) {
                        PlayerManager.Instance.PlayerController.transform.position = _target.transform.position;
                        PlayerManager.Instance.PlayerController.transform.rotation = _target.transform.rotation;
                    }
                    PlayerManager.Instance.MailTruckStatic.transform.position = _truckTarget.position;
                    PlayerManager.Instance.MailTruckStatic.transform.rotation = _truckTarget.rotation;
                    PlayerManager.Instance.MailTruckStatic.SetActive(true);
                    AICarManager.AllowSpawningCars = true;
                    _doorLeft.gameObject.SetActive(true);
                    _doorRight.gameObject.SetActive(true);
                    GameManager.Instance.DisposeIntroDirectors();
                }
            }
        if (_replaceStreamerTrackingObject) {
            // The swap happens only when the reference already holds an object, and the previous
            // object is kept in _originalStreamerTrackingObject.
            if (PlayerManager.Instance.IntroPlayerReference.GetValue() != null) {
                _originalStreamerTrackingObject = PlayerManager.Instance.IntroPlayerReference.GetValue();
                PlayerManager.Instance.IntroPlayerReference.SetValue(_object);
            }
        }
    }

    public override void OnBehaviourPause(Playable playable, FrameData info) {
        if (_object == null)
            return;

        if (!_firstFrame)
            return;

        // In edit mode the player returns to the position recorded on the first frame. In play
        // mode it stays where the clip left it.
        if (!Application.isPlaying) {
            _object.gameObject.transform.position = _originalPosition;
        }

        _firstFrame = false;
    }
}
