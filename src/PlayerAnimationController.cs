/*
 * Gives the player's animation side access to cameras, camera targets and held props, and forwards
 * each animation step to the PlayerManager singleton. The manager is looked up on enable and
 * cached, so every forwarding call depends on that lookup having found an instance. TakeOutCamera
 * and PutAwayCamera toggle the photo camera object and play an FMOD one-shot event attached to it.
 */
using UnityEngine;
using Cinemachine;
using UnityEngine.Serialization;
using FMODUnity;

public class PlayerAnimationController : MonoBehaviour 
{
    [Tooltip("Object used as camera aim target.")]
    public GameObject CameraLookTarget;
    /// <summary>
    /// FormerlySerializedAs lets values stored under the older field name load into this field.
    /// </summary>
    [FormerlySerializedAs("CameraMeredithOTS")]
    public CinemachineVirtualCamera CameraPlayerOTS;
    [FormerlySerializedAs("CameraMeredithCloseup")]
    public CinemachineVirtualCamera CameraPlayerCloseup;
    
    public Transform CameraTargetEyes;
    public Transform CameraTargetHead;
    public Transform CameraTargetShoulders;

    [Tooltip("Object to visualize that we're holding something.")]
    public GameObject MailBag;
    [Tooltip("Object used to hold a letter.")]
    public GameObject LetterParent;
    [Tooltip("Object used to hold the package.")]
    public GameObject PackageParent;

    [Tooltip("Object used to hold the moviebox package")]
    public GameObject MovieboxParent;

    private PlayerManager manager;
    [SerializeField]
    GameObject photoCamera;

    [SerializeField]
    EventReference pickUpCameraEventReference;

    [SerializeField]
    EventReference putCameraAwayEventReference;

    private void OnEnable()
    {
        // The lookup is retried on each enable until an instance is found, and it is kept after
        // that.
        if(manager == null)
        {
            manager = PlayerManager.Instance;
        }
    }

    public void AnimateTakeLetter()
    {
        manager.AnimateTakeLetter();
    }

    public void AnimateMailbox()
    {
        manager.AnimateMailbox();
    }

    public void AnimateCargoOpen()
    {
        manager.AnimateCargoOpen();
    }

    public void AnimateCargoClose()
    {
        manager.AnimateCargoClose();
    }

    public void AnimateDeliver()
    {
        manager.AnimateDeliver();
    }

    public void AnimateDeliverParcel()
    {
        manager.AnimateDeliverParcel();
    }

    public void AnimatePickup()
    {
        manager.AnimatePickup();
    }

    public void AnimateCargoOpenDone()
    {
        manager.AnimateCargoOpenDone();
    }

    /// <summary>
    /// This forwards to InvokeRingDoorbell on the manager.
    /// </summary>
    public void AnimateRingDoorbellDone()
    {
        manager.InvokeRingDoorbell();
    }

    public void TakeOutCamera()
    {
        photoCamera.SetActive(true);
        // The event is attached to photoCamera, so the sound follows that object's position.
        RuntimeManager.PlayOneShotAttached(pickUpCameraEventReference, photoCamera);
    }
    public void PutAwayCamera()
    {
        photoCamera.SetActive(false);
        RuntimeManager.PlayOneShotAttached(putCameraAwayEventReference, photoCamera);

    }
}
