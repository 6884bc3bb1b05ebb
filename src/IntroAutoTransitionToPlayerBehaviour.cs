/*
 * When its timeline clip starts in play mode, this moves control from the intro truck to the
 * on-foot player. ExitVehicle sets the on-foot flags, disables the player camera and fades to
 * black. Inside the fade callback it swaps the scene objects given to Initialize, plays the
 * door-close event on the truck, gives the player camera priority, quiets the other cameras and
 * places the player. It then fades back to clear and turns the player camera on again. All shared
 * state lives on the GameManager, PlayerManager and CameraManager singletons.
 */
using Cinemachine;
using FMODUnity;
using Lanmevia;
using System;
using UnityEngine;
using UnityEngine.Playables;

public class IntroAutoTransitionToPlayerBehaviour : PlayableBehaviour {
    /// <summary>
    /// Set from Initialize's firstTutorial argument. It is the attachment point for the door sound
    /// and the last-choice look target.
    /// </summary>
    GameObject _truckObject;

    public Transform _playerExit;

    public GameObject _enable;

    public GameObject _boundary;

    public GameObject _disable;

    public EventReference DoorCloseEventReference;

    /// <summary>
    /// Must run before the clip plays, because ExitVehicle uses _enable, _boundary, _disable and
    /// _truckObject without null checks, and UpdatePlayer reads _playerExit.
    /// </summary>
    public void Initialize(GameObject firstTutorial, Transform exit, GameObject enable
        , GameObject boundary, GameObject disable, EventReference eventReference)
    {
        _truckObject = firstTutorial;
        _playerExit = exit;
        _enable = enable;
        _boundary = boundary;
        _disable = disable;
        DoorCloseEventReference = eventReference;
    }

    public override void OnBehaviourPlay(Playable playable, FrameData info) {
        if (!Application.isPlaying)
            return;

        ExitVehicle();
    }

    public override void OnBehaviourPause(Playable playable, FrameData info) {
        if (!Application.isPlaying)
            return;
    }

    /// <summary>
    /// Switches the camera controller and the player camera together, plus the camera's
    /// CinemachineCollider when one is attached.
    /// </summary>
    void SetPlayerCamera(bool active) {
        GameManager.Instance.PlayerCameraController.enabled =
            GameManager.Instance.PlayerCamera.enabled = active;

        var collider = GameManager.Instance.PlayerCamera.GetComponent<CinemachineCollider>();
        if (collider != null)
            collider.enabled = active;
    }

    void DisablePlayerCamera() => SetPlayerCamera(false); 
    void EnablePlayerCamera() => SetPlayerCamera(true);

    void ResetTransitionToPlayer() {
        GameManager.Instance.playerIsOnFoot = false;
        PlayerManager.Instance.IsInVehicle = true;
        PlayerManager.TrackIntroPlayer = true;
        DisablePlayerCamera();

        GameManager.Instance.PlayerCamera.Priority = 0;
        PlayerManager.Instance.PlayerController.gameObject.SetActive(false);
        GameManager.Instance.PlayerCameraController.enabled = GameManager.Instance.PlayerCamera.enabled = false;
    }

    public void ExitVehicle() {
        GameManager.Instance.playerIsOnFoot = true;
        DisablePlayerCamera();
        GameManager.Instance.hasDoneFirstTransition = true;
        CameraManager.Instance.CameraFade.gameObject.SetActive(true);
        PlayerManager.Instance.IsInVehicle = false;

        // Everything in this callback happens while the screen is black, so the object swap and
        // the player teleport are hidden. The player camera stays disabled until the fade to clear
        // finishes.
        CameraManager.Instance.CameraFadeToBlack(() => {
            Resources.UnloadUnusedAssets();

            _enable.SetActive(true);
            _boundary.SetActive(true);
            _disable.SetActive(false);
            RuntimeManager.PlayOneShotAttached(DoorCloseEventReference, _truckObject.gameObject);

            Resources.UnloadUnusedAssets();
            // Drops whichever Cinemachine camera is live to priority 0, so the player camera,
            // raised to 20 just after, takes over.
            var brain = UnityEngine.Object.FindObjectOfType<CinemachineBrain>();
            if (brain != null) {
                // Any Cinemachine camera type is accepted here; anything else gives null.
                var camera = brain.ActiveVirtualCamera as CinemachineVirtualCameraBase;
                if (camera != null)
                    camera.Priority = 0;
            }

            GameManager.Instance.PlayerCamera.Priority = 20;
            // Among cameras of equal priority, this puts the player camera first.
            GameManager.Instance.PlayerCamera.MoveToTopOfPrioritySubqueue();
            DisableExtraCameras();
            UpdatePlayer();
            CameraManager.Instance.CameraWaitAndFadeToClear(() => {
                PlayerManager.Instance.MailTruckStatic.GetComponent<Rigidbody>().isKinematic = true;
                EnablePlayerCamera();
            }, null);
        }, 1f);
    }

    void DisableExtraCameras() {
        if (PlayerManager.Instance.PlayerController != null) {
            foreach (var camera in PlayerManager.Instance.PlayerController.ConversationCameras)
                camera.Priority = 0;
        }

        GameManager.Instance.VehicleCamera.enabled = false;
    }

    /// <summary>
    /// Teleports the player to _playerExit, then picks a look target: whatever LookAtDestination
    /// sets, otherwise the current interactable, otherwise the truck.
    /// </summary>
    void UpdatePlayer() {
        PlayerManager.Instance.PlayerController.transform.position = _playerExit.transform.position;
        PlayerManager.Instance.OverrideItemAnimations = true;
        PlayerManager.Instance.UpdatePackageVisuals();

        PlayerManager.Instance.PlayerController.LookAtDestination();
        if (PlayerManager.Instance.PlayerController.LookAt == null) {
            if (PlayerManager.Instance.PlayerController.CurrentInteractable != null)
                PlayerManager.Instance.PlayerController.LookAt = PlayerManager.Instance.PlayerController.CurrentInteractable.transform;
            else
                PlayerManager.Instance.PlayerController.LookAt = _truckObject.transform;
        }

        // The direction is not normalised, so the camera's distance grows with how far away the
        // target is. With the player at (0,0,0), the target at (0,0,2) and an orbit Distance of 3,
        // the camera lands at (0,0,-6), facing +z.
        var lookDirection = PlayerManager.Instance.PlayerController.LookAt.position -
            PlayerManager.Instance.PlayerController.transform.position;

        GameManager.Instance.PlayerCamera.transform.position =
            PlayerManager.Instance.PlayerController.transform.position -
            lookDirection * GameManager.Instance.PlayerCameraController.mouseOrbit.Distance;

        GameManager.Instance.PlayerCamera.transform.rotation = Quaternion.LookRotation(lookDirection, Vector3.up);

        // The player object is shown, and intro tracking is turned off, only after its position
        // and the camera are set.
        PlayerManager.Instance.PlayerController.gameObject.SetActive(true);
        PlayerManager.TrackIntroPlayer = false;
        PlayerManager.Instance.IsInVehicle = false;
    }
}
